/*
 * Each call to Initialize throws away the current tiles and rebuilds them, so OpenMenu always
 * shows the lists as the caches hold them now. The static loadAssetsType and searchKey act as the
 * menu's inputs: other code sets them and then calls Initialize through the static Instance.
 * Material tiles are recycled through an ObjectPool, while upload tiles are instantiated and
 * destroyed every time.
 */
using System.Collections.Generic;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// The bottom menu of assets. Initialize lists the assets loadAssetsType names from the caches
    /// the panels filled: the chosen material category, the chosen theme's materials, the search
    /// for searchKey or the user's collections as pooled AssetItems that place their asset, and
    /// the user's doodles or photos as uploaded-picture tiles that can be deleted. While the
    /// screen is recorded, InValid greys the menu out and stops its input, and Valid restores it.
    /// </summary>
    public class AssetsMenu : BottomMenuBase
    {
        public enum LoadAssetsType
        {
            GraffitiMaterial,
            PhotosAssets,
            CategoryAssets,
            ThemeAssets,
            SearchAssets,
            CollectAssets
        }

        /// <summary>
        /// Set in Awake, so it is null until this menu has woken; if more than one instance wakes,
        /// the last one wins.
        /// </summary>
        public static AssetsMenu Instance;
        public static string searchKey;
        /// <summary>
        /// Defaults to the theme list, so a menu opened before anything sets this shows the chosen
        /// theme's materials.
        /// </summary>
        public static LoadAssetsType loadAssetsType = LoadAssetsType.ThemeAssets;

        public bool assetsOpen;
        [SerializeField]
        private ScrollRect scrollRect;
        [SerializeField]
        private RectTransform content;
        [SerializeField]
        private GameObject assetItemPrefab;
        [SerializeField]
        private GameObject uploadItemPrefab;

        /// <summary>
        /// Built in Awake from assetItemPrefab; Initialize hands tiles back to it instead of
        /// destroying them.
        /// </summary>
        private ObjectPool<AssetItem> assetPool;
        private readonly List<AssetItem> assetItems = new List<AssetItem>();
        /// <summary>
        /// Upload tiles are not pooled; this list is what Initialize destroys and what a successful
        /// delete removes from.
        /// </summary>
        private readonly List<GameObject> uploadItems = new List<GameObject>();

        private void Awake()
        {
            Instance = this;
            assetPool = new ObjectPool<AssetItem>(assetItemPrefab, ResizeType.Children);
        }

        public override void OpenMenu()
        {
            base.OpenMenu();
            assetsOpen = true;
            Initialize();
        }

        public override void CloseMenu()
        {
            base.CloseMenu();
            assetsOpen = false;
        }

        public void Initialize()
        {
            // Tiles must go back to the pool before the list is cleared, otherwise the pool would
            // never get them back.
            foreach (AssetItem item in assetItems)
            {
                assetPool.Release(item);
            }
            assetItems.Clear();
            foreach (GameObject item in uploadItems)
            {
                Destroy(item);
            }
            uploadItems.Clear();
            switch (loadAssetsType)
            {
                case LoadAssetsType.GraffitiMaterial:
                    ShowUploads(AssetsManager.UserGraffitiMaterials, 2);
                    break;
                case LoadAssetsType.PhotosAssets:
                    ShowUploads(AssetsManager.UserUploadMaterials, 1);
                    break;
                case LoadAssetsType.CategoryAssets:
                    ShowAssets(AssetsManager.GetCategory(EnumAssetType.Category, 3, ConstValues.SelectedSecondCategoryId));
                    break;
                case LoadAssetsType.ThemeAssets:
                    ShowAssets(AssetsManager.GetCategory(EnumAssetType.Theme, 4, ConstValues.SelectedThirdThemeId));
                    break;
                case LoadAssetsType.SearchAssets:
                    // An empty or null key shows no tiles and does not query the search cache.
                    ShowAssets(string.IsNullOrEmpty(searchKey) ? null : AssetsManager.GetSearch(searchKey));
                    break;
                case LoadAssetsType.CollectAssets:
                    ShowAssets(AssetsManager.GetCategory(EnumAssetType.User, 4));
                    break;
            }
        }

        private void ShowAssets(Result<CategoryAssetModel> assets)
        {
            // Null means nothing is cached for this kind, and the menu is left empty.
            if (assets == null)
            {
                return;
            }
            foreach (CategoryAssetModel model in assets.data)
            {
                AssetItem item = assetPool.Get();
                item.OnSpawn(content);
                item.Initialize(model, scrollRect);
                assetItems.Add(item);
            }
        }

        /// <summary>
        /// Type is the kind DeleteUserMaterial removes: 1 a photo, 2 a doodle.
        /// </summary>
        private void ShowUploads(Result<UserUploadModel> uploads, int type)
        {
            if (uploads == null)
            {
                return;
            }
            foreach (UserUploadModel model in uploads.data)
            {
                GameObject item = Instantiate(uploadItemPrefab, content);
                // The callback receives the tile's GameObject, and the tile is removed only once
                // DeleteUserMaterial reports success, so a failed delete leaves it shown.
                item.GetComponent<RUserUploadAssetItem>().Initialize(model, scrollRect, deleted =>
                {
                    // model is captured fresh on each loop pass, so every tile deletes its own
                    // material_id.
                    AssetsManager.DeleteUserMaterial(model.material_id, isSuccess =>
                    {
                        if (isSuccess)
                        {
                            // Removing the tile from the list first keeps a later Initialize from
                            // calling Destroy on an object that is already destroyed.
                            uploadItems.Remove(deleted);
                            Destroy(deleted);
                        }
                    }, type);
                });
                uploadItems.Add(item);
            }
        }
    }
}
