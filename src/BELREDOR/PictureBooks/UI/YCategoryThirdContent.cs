/*
 * Third level of the category browser. It shows the level-3 items under
 * ConstValues.SelectedSecondCategoryId as square cells in a four-column GridAndLoop, creates at
 * most 28 items up front and fills recycled cells from loaded pages while scrolling. It keeps the
 * first- and second-level components that each load passes in, so the CategoryDrag callbacks can
 * collapse or expand those levels. The collect button on an item sends a collect request and
 * animates the button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BELREDOR.Dialogue;
using BELREDOR.Net;
using BELREDOR.PB;
using BELREDOR.Net.Json;
using BELREDOR.Misc;
using DG.Tweening;

namespace BELREDOR.PictureBooks.UI
{

    public class YCategoryThirdContent : MonoBehaviour
    {
        private const string prefabName = "Prefabs/Theme/Asset_ThirdContent";
        public ScrollRect scrollRect;
        public RectTransform content;
        public RectTransform parent;
        public GridAndLoop m_grid;
        List<CategoryThreeItem> themeList;
        /// <summary>
        /// These references are set by LoadCategoryThird and read by the drag callbacks registered
        /// in Start.
        /// </summary>
        YCategoryFirstContent firstContent;
        YCategorySedContent sedContent;
        [SerializeField] CategoryDrag categoryDrag;

        /// <summary>
        /// Holds the paging state for this level. Each load's callback resets it, and
        /// OnInitializeItem raises it.
        /// </summary>
        int LoadPageID = 1;
        void SetContentPos()
        {
            // The content is shifted left by half of parent's width and up by half of its height.
            content.anchoredPosition = new Vector2(-parent.rect.width / 2, parent.rect.height / 2);
        }
        /// <summary>
        /// 三级分类
        /// </summary>
        /// <param name="firstContent"></param>
        /// <param name="sedContent"></param>
        internal void LoadCategoryThird(YCategoryFirstContent firstContent, YCategorySedContent sedContent)
        {
            // These are stored for the drag callbacks, which read the fields when they run.
            this.firstContent = firstContent;
            this.sedContent = sedContent;
            if (content.transform.childCount > 0)
            {
                DestroyItem();
            }
            themeList = new List<CategoryThreeItem>();
            AssetsManager.LoadCategory(EnumAssetType.Category, 3, (state, count) =>
            {
                // The reset and the models read run for every state, Fail included.
                LoadPageID = 1;
                List<CategoryAssetModel> models = AssetsManager.GetCategory(EnumAssetType.Category, 3, ConstValues.SelectedSecondCategoryId, 0).data;
                // The 0.3 s delay gives the 0.2 s tweens started by the upper levels time to end
                // before parent's size is read.
                Invoke("SetContentPos",0.3f);
                switch (state)
                {
                    case EnumLoadState.More:
                    case EnumLoadState.OK:
                        // At most 28 items are created. count still sets maxIndex, so the grid
                        // reaches the rest by recycling these items.
                        for (int i = 0; i < 28; i++)
                        {
                            if (i >= models.Count)
                                break;
                            CategoryThreeItem item = OMUtil.CreateGameObject<CategoryThreeItem>(prefabName, content.position, Quaternion.identity, content.transform);
                            // Items are scaled from a 128-unit width to a quarter of the panel
                            // less 80 * ZoomRatio. For example, width 1000 and ZoomRatio 1 give
                            // (250 - 80) / 128 ≈ 1.33.
                            float scale = (parent.rect.width / 4 - 80 * ConstValues.ZoomRatio) / 128;
                            item.transform.localScale = new Vector3(scale, scale, scale);
                            item.Intialize(scrollRect, models[i], EnumAssetType.Category, Asset_CollectOnclick, categoryDrag);
                            themeList.Add(item);
                        }
                        if (null == m_grid)
                        {
                            m_grid = content.gameObject.AddComponent<GridAndLoop>();
                            
                        }
                        m_grid.cell_x = (int)(parent.rect.width / 4f);
                        // Cells are square, with height equal to width.
                        m_grid.cell_y = m_grid.cell_x;
                        m_grid.ConstraintCount = 4;
                        m_grid.arrangeType = GridAndLoop.ArrangeType.Vertical;
                        // maxIndex comes from count, not from the number of items created.
                        m_grid.maxIndex = count;
                        Invoke("DelayUpdate", 0.4f);
                        break;
                    case EnumLoadState.Fail:
                        DialogueManager.Instance.OpenDialogue(EnumDialogue.ShowError, null);
                        DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, -1, "数据为空！");
                        DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, 0, "返回");
                        break;
                }
            }, ConstValues.SelectedSecondCategoryId, 1, 0);
        }

        void DelayUpdate()
        {
            if (null == m_grid)
            {
                m_grid = content.gameObject.AddComponent<GridAndLoop>();
              
            }
            m_grid.enabled = true;
            m_grid.onInitializeItem = OnInitializeItem;
        }
        public void OnInitializeItem(GameObject item, int wrapIndex, int realIndex)
        {
            // Paging follows the other levels' rule of 30 per page with a prefetch at index 25.
            // The requests use SelectedSecondCategoryId.
            int page = realIndex / 30 + 1;
            if (realIndex % 30 == 25 && page >= LoadPageID)
            {
                AssetsManager.LoadCategory(EnumAssetType.Category, 3, (state, count) =>
                {
                },ConstValues.SelectedSecondCategoryId, page + 1, 0);
                LoadPageID = page + 1;
            }
            List<CategoryAssetModel> models =AssetsManager.GetCategory(EnumAssetType.Category, 3, ConstValues.SelectedSecondCategoryId, 0).data;
            if (realIndex < models.Count)
            {
                // Only the item's data is refreshed here. Unlike the upper levels, there is no
                // selection to mark.
                item.GetComponent<CategoryThreeItem>().InitDate(models[realIndex]);
            }

        }

        public void DestroyItem()
        {
            // The grid and items are destroyed together, and unreferenced assets are then
            // unloaded.
            DestroyImmediate(m_grid);
            for (int i = 0; i < themeList.Count; i++)
            {
                DestroyImmediate(themeList[i].gameObject);
            }
            Resources.UnloadUnusedAssets();
        }


        void Start()
        {
            // The first callback collapses both upper levels. The second collapses the first level
            // and expands the second. Both depend on LoadCategoryThird having stored the two
            // references before they run.
            categoryDrag.Init(() => {
                sedContent.MoveUP();
                firstContent.MoveUP();
            }, () => {
                firstContent.MoveUP();
                sedContent.MoveDown();               
            }, scrollRect);
        }
        public void Asset_CollectOnclick(CategoryThreeItem categoryThree)
        {
            // The request and the animation run side by side. The menu is told only on success and
            // only when RPersonalAssetsMenu.Instance exists.
            AssetsManager.UserCollectMaterial(categoryThree.model.category_id, (isSuceess) =>
             {
                 if (isSuceess && RPersonalAssetsMenu.Instance != null)
                 {
                     RPersonalAssetsMenu.Instance.UserCollectCallBack(categoryThree.model);
                 }
             }, 0);
            // The color tween, the text change and the hiding happen whatever the request's
            // result, with the last two running once the 0.5 s tween completes.
            categoryThree.asset_Collect.rawImage.DOColor(categoryThree.Asset_Collect_Color, 0.5f).OnComplete(() =>
            {
                categoryThree.asset_Collect.titleText.text = "已经收藏";
                categoryThree.asset_Collect.HideUI();
            });
        }
    }
}
