/*
 * Slides a panel of related assets up from the bottom and fills it either with items for a
 * category fetched from AssetsManager or with action textures loaded from an AInterBynamic.
 * Opening the panel closes BottomMenuBase.currentOpenMenu, and closing it reopens
 * BottomMenuBase.previousOpenMenu. The last category id and the last TaskId are cached, so asking
 * again for what is already shown keeps the existing items. Loading one kind sets the other id to
 * -1, so a later request of the other kind reloads. Items come from an ObjectPool created on first
 * open and go back to it before each reload.
 */
namespace BELREDOR.PictureBooks.UI
{
    using UnityEngine;
    using UnityEngine.UI;
    using BELREDOR.PB;
    using DG.Tweening;
    using BELREDOR.Net.Json;
    using BELREDOR.Dialogue;
    using UnityEngine.Events;
    using BELREDOR.Net;
    using System.Collections.Generic;
    using MEC;
    using UnityEngine.SceneManagement;
    

    public class RelateAssetMenu : PopMenu
    {
        private ObjectPool<AssetItem> assetPool;
        private List<AssetItem> assetItemList;
        [SerializeField] private RectTransform content;
        [SerializeField] private ScrollRect scrollRect;

        private int lastCategoryId;
        private int lastDynamicID;

        [HideInInspector]
        public AInterBynamic interDynamic;

        public static RelateAssetMenu Instance { get; private set; }

        /// <summary>
        /// Instance is set when the object is constructed, so it refers to the most recently
        /// created menu.
        /// </summary>
        private RelateAssetMenu()
        {
            RelateAssetMenu.Instance = this;
        }

        public bool active = false;

        public override void OnCloseMenu()
        {
            // The active flag stops a second close from sliding again or reopening the previous
            // menu twice.
            if (!active)
                return;
            active = false;

            // Moving the anchor down by the panel's own height hides it over 0.2 seconds.
            MRectTransform.DOAnchorPosY(-MRectTransform.rect.height,0.2f);
            interDynamic = null;
            base.OnCloseMenu();
            if (BottomMenuBase.previousOpenMenu != null)
                BottomMenuBase.previousOpenMenu.OpenMenu();
        }

        public override void OnOpenMenu()
        {
            active = true;
            
            base.OnOpenMenu();
            // The pool and list are created only on the first open, which is why both
            // ActiveRelatedAsset overloads call OnOpenMenu before using them.
            if (assetPool == null)
            {
                GameObject itemPrefab = Resources.Load<GameObject>("Prefabs/Bottom/relate_asset_item");

                assetPool = new ObjectPool<AssetItem>(itemPrefab, ResizeType.Children);
                assetItemList = new List<AssetItem>();
            }

            MRectTransform.DOAnchorPosY(0,0.2f);
            if (BottomMenuBase.currentOpenMenu != null)
                BottomMenuBase.currentOpenMenu.CloseMenu();
        }
        
        public void ActiveRelatedAsset(int categoryId)
        {
            this.OnOpenMenu();
            if (lastCategoryId != categoryId)
            {
                // Old items go back to the pool before the request, so the panel stays empty until
                // the callback fills it. On error it stays empty and the error is only logged.
                for (int i = 0; i < assetItemList.Count; i++)
                {
                    assetPool.Release(assetItemList[i]);
                }
                assetItemList.Clear();

                AssetsManager.GetReationCategory(categoryId, (List<CategoryAssetModel> modelList) =>
                {
                    for (int i = 0; i < modelList.Count; i++)
                    {
                        AssetItem item = assetPool.Get();
                        item.OnSpawn(content);
                        item.Initialize(modelList[i], scrollRect);
                        assetItemList.Add(item);
                    }
                }, (string error) =>
                {
                    Debug.Log(error);
                });

                lastCategoryId = categoryId;
                lastDynamicID = -1;
            }
        }

        public void ActiveRelatedAsset(AInterBynamic dynamic)
        {
            // A null dynamic leaves the menu closed and unchanged.
            if (dynamic == null)
                return;
            this.OnOpenMenu();
            // interDynamic is set even when the cached items are kept; OnCloseMenu clears it.
            this.interDynamic = dynamic;
            if (lastDynamicID != dynamic.TaskId)
            {
                for (int i = 0; i < assetItemList.Count; i++)
                {
                    assetPool.Release(assetItemList[i]);
                }
                assetItemList.Clear();
                
                // The textures load in a MEC coroutine, and items are added only when its callback
                // runs.
                Timing.RunCoroutine(dynamic.LoadActionTexture( (List<Texture> textures) =>
                {
                    for (int i = 0; i < textures.Count; i++)
                    {
                        AssetItem item = assetPool.Get();
                        item.OnSpawn(content);
                        item.Initialize(textures[i], scrollRect);
                        assetItemList.Add(item);
                    }
                }));

                lastDynamicID = dynamic.TaskId;
                lastCategoryId = -1;
            }
        }
    }
}
