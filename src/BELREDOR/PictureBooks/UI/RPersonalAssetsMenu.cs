/*
 * Keeps one CategoryThreeItem tile per material in the user's category-4 list from AssetsManager,
 * in the list's order. OpenCollectionAssets starts LoadCollection at page 1, which keeps asking
 * for pages until the list is whole and then rebuilds every tile from it. AddItem and UnCollect
 * keep the items list and the tiles' sibling order in step after that. isCollectionInit turns true
 * only after a full build; it gates later loads and decides whether UserCollectCallBack adds a
 * tile at once.
 */
using System.Collections.Generic;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using BELREDOR.Service;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// The user's collected materials in the personal asset panel, as tiles whose long press
    /// offers to un-collect them. OpenCollectionAssets loads every page of them once (again when
    /// forced); UserCollectCallBack puts a material collected elsewhere in front. PersonalState
    /// is the personal tab last shown.
    /// </summary>
    public class RPersonalAssetsMenu : MonoBehaviour
    {
        private const string prefabName = "Prefabs/Theme/Asset_ThirdContent";
        /// <summary>
        /// A load of page p that leaves at least p × 30 items, but fewer than the total, is taken
        /// to mean more pages follow.
        /// </summary>
        private const int PerPage = 30;

        public static RPersonalAssetsMenu Instance;
        public static AssetsMenu.LoadAssetsType PersonalState = AssetsMenu.LoadAssetsType.CollectAssets;

        public bool isCollectionInit;
        [SerializeField]
        private ScrollRect scrollRect;
        [SerializeField]
        private RectTransform content;
        private readonly List<CategoryThreeItem> items = new List<CategoryThreeItem>();

        private void Awake()
        {
            Instance = this;
        }

        public void OpenCollectionAssets(bool isForce)
        {
            // The tab is recorded even when no one is logged in and nothing loads.
            PersonalState = AssetsMenu.LoadAssetsType.CollectAssets;
            AssetsMenu.loadAssetsType = PersonalState;
            if (UserServices.IsLogin && (isForce || !isCollectionInit))
            {
                LoadCollection(1);
            }
        }

        public void UserCollectCallBack(CategoryAssetModel model)
        {
            Result<CategoryAssetModel> collected = AssetsManager.GetCategory(EnumAssetType.User, 4);
            // Nothing is added when the list isn't loaded yet or already holds this category_id,
            // so a repeated callback makes no duplicate.
            if (collected == null || collected.data.Exists(m => m.category_id == model.category_id))
            {
                return;
            }
            collected.data.Insert(0, model);
            // Before the first build only the list changes; after it, index 0 puts the new tile
            // first, matching its place in the list.
            if (isCollectionInit)
            {
                AddItem(model, 0);
            }
        }

        private void LoadCollection(int page)
        {
            AssetsManager.LoadUserCollectMaterial(UserServices.UserId, (state, total) =>
            {
                if ((int)state < 0)
                {
                    return;
                }
                List<CategoryAssetModel> collected = AssetsManager.GetCategory(EnumAssetType.User, 4).data;
                // Example: with a total of 65, page 1 leaves 30 items and asks for page 2, and
                // page 2 leaves 60 and asks for page 3. Page 3 leaves 65, fails the first test,
                // and the tiles are built.
                if (collected.Count < total && collected.Count >= page * PerPage)
                {
                    LoadCollection(page + 1);
                    return;
                }
                // Old tiles go first, so a forced reload doesn't leave two tiles per material.
                foreach (CategoryThreeItem item in items)
                {
                    Destroy(item.gameObject);
                }
                items.Clear();
                foreach (CategoryAssetModel model in collected)
                {
                    AddItem(model, items.Count);
                }
                isCollectionInit = true;
            }, page);
        }

        private void AddItem(CategoryAssetModel model, int index)
        {
            CategoryThreeItem item = OMUtil.CreateGameObject<CategoryThreeItem>(prefabName, Vector3.zero, Quaternion.identity, content);
            item.Intialize(scrollRect, model, EnumAssetType.User, UnCollect);
            // The same index sets the sibling position and the list position, so the tiles and
            // items keep one order.
            item.transform.SetSiblingIndex(index);
            items.Insert(index, item);
        }

        private void UnCollect(CategoryThreeItem item)
        {
            item.asset_Collect.HideUI();
            AssetsManager.DeleteUserMaterial(item.model.category_id, isSuccess =>
            {
                // The tile goes only on success; on failure it stays, with its collect button
                // already hidden.
                if (isSuccess)
                {
                    items.Remove(item);
                    Destroy(item.gameObject);
                }
            }, 0);
        }
    }
}
