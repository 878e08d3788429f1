/*
 * Second level of the category browser. It loads the level-2 categories under
 * ConstValues.SelectedFirstCategoryId into a four-column GridAndLoop, and it publishes the choice
 * as ConstValues.SelectedSecondCategoryId for YCategoryThirdContent. Collapsing and expanding
 * follow the first level's rules, but they also place thirdParent below sedParent and size it to
 * fill what is left of categoryPanel. Each load and each tile click reloads the third level.
 * Several steps run through Invoke after 0.2 s or 0.4 s, so that they follow the 0.2 s tweens the
 * first level starts on sedParent.
 */
using BELREDOR.Dialogue;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using BELREDOR.Misc;

namespace BELREDOR.PictureBooks.UI
{
    public class YCategorySedContent : MonoBehaviour
    {
        private const string prefabName = "Prefabs/Theme/Asset_Type";
        public ScrollRect scrollRect;
        public RectTransform content;
        public GridAndLoop m_grid;
        List<YBgSedTypeItem> themeList;
        [SerializeField] RectTransform categoryPanel;
        [SerializeField] RectTransform firstParent;
        [SerializeField] RectTransform sedParent;
        [SerializeField] RectTransform thirdParent;        
        [SerializeField] YCategoryFirstContent firstContent;
        [SerializeField] public YCategoryThirdContent thirdContent;

        /// <summary>
        /// Holds the paging state for this level. Each load resets it, and OnInitializeItem raises
        /// it.
        /// </summary>
        int LoadPageID = 1;

        YBgSedTypeItem current;
        int currentindex;
        /// <summary>
        /// A load schedules this through Invoke after 0.2 s. By then the first level's tween of
        /// sedParent has ended, so MoveUP places thirdParent from sedParent's final position.
        /// </summary>
        void DelayMoveUp()
        {
            MoveUP(current);
        }
        public void MoveUP(YBgSedTypeItem item = null)
        {
            if (item == null)
            {
                item = current;
            }
            if (item == null)
            {
                return;
            }
            // The level collapses to a single cell height, showing only the row of the selected
            // tile.
            sedParent.sizeDelta = new Vector2(sedParent.rect.width, m_grid.cell_y);
            // The row uses the same four-per-row math as the first level. For example, sibling
            // index 3 gives ceil(4 / 4) = 1, so the content scrolls to 0.5 * cell_y.
            float row = Mathf.CeilToInt((item.transform.GetSiblingIndex() + 1) / 4f);
            content.DOAnchorPosY((row - 0.5f) * m_grid.cell_y, 0.2f);
            if (scrollRect.vertical)
            {
                scrollRect.vertical = false;
            }
            // thirdParent moves one 30 * ZoomRatio gap below the collapsed second level.
            thirdParent.DOLocalMoveY(sedParent.localPosition.y - sedParent.rect.height - 30 * ConstValues.ZoomRatio, 0.2f);
            // thirdParent gets the height that remains. For example, categoryPanel 1200,
            // firstParent 119, sedParent 119 and ZoomRatio 1 give 1200 - 119 - 119 - 60 = 902. The
            // 60 covers the two 30 gaps.
            thirdParent.sizeDelta = new Vector2(thirdParent.rect.width, categoryPanel.rect.height-firstParent.rect.height-sedParent.rect.height-60* ConstValues.ZoomRatio);
        }

        public void MoveDown()
        {
            if (!scrollRect.vertical)
            {
                scrollRect.vertical = true;
            }
            // The row rule is the same as the first level's: up to three rows show in full plus
            // half a row, and more rows are capped at three.
            float rows = Mathf.CeilToInt(m_grid.maxIndex / 4f);
            Vector2 size = new Vector2();
            if (rows <= 3)
            {
                size = new Vector2(sedParent.rect.width, m_grid.cell_y * (rows + 0.5f));
            }
            else
            {
                size = new Vector2(sedParent.rect.width, m_grid.cell_y * 3f);
            }
            // Unlike the first level, the size here is set at once instead of being tweened. The
            // two lines below therefore read the new height.
            sedParent.sizeDelta = size;
            
            thirdParent.DOLocalMoveY(sedParent.localPosition.y -sedParent.rect.height -30 * ConstValues.ZoomRatio, 0.2f);
            thirdParent.sizeDelta = new Vector2(thirdParent.rect.width, categoryPanel.rect.height - firstParent.rect.height - sedParent.rect.height - 60 * ConstValues.ZoomRatio);
        }

        /// <summary>
        /// 二级分类
        /// </summary>
        /// <param name="firstContent"></param>
        internal void LoadCategroySed(YCategoryFirstContent firstContent)
        {
            if (!scrollRect.vertical)
            {
                scrollRect.vertical = true;
            }
            // The previous tiles and grid are destroyed before the list is rebuilt for the new
            // parent.
            if (content.transform.childCount > 0)
            {
                DestroyItem();
            }

            themeList = new List<YBgSedTypeItem>();
            AssetsManager.LoadCategory(EnumAssetType.Category, 2, (state, count) =>
            {
                switch (state)
                {
                    case EnumLoadState.More:
                    case EnumLoadState.OK:
                        LoadPageID = 1;
                        // Only the level-2 models under the selected first-level id are read.
                        List<CategoryAssetModel> models = AssetsManager.GetCategory(EnumAssetType.Category, 2, ConstValues.SelectedFirstCategoryId, 0).data;
                        content.anchoredPosition = new Vector2(-sedParent.rect.width / 2, sedParent.rect.height / 2);
                        int width = (int)(sedParent.rect.width / 4) - 36;
                        int height = 100 * width / 237;
                        for (int i = 0; i < count; i++)
                        {
                            if (i >= models.Count)
                                break;
                            YBgSedTypeItem item = OMUtil.CreateGameObject<YBgSedTypeItem>(prefabName, content.position, Quaternion.identity, content.transform);
                            RectTransform rt = item.GetComponent<RectTransform>();
                            rt.sizeDelta = new Vector2(width, height);
                            item.Initialize(models[i], PrefabType.Asset);
                            item.InitItem(models[i].thum_url,
                                (mode) =>
                                {
                                    // Clicking the second-level category that is already selected
                                    // does nothing.
                                    if (ConstValues.SelectedSecondCategoryId == item.themeModel.category_id)
                                    {
                                        return;
                                    }
                                    ConstValues.SelectedSecondCategoryId = item.themeModel.category_id;
                                    current = item;
                                    currentindex = current.transform.GetSiblingIndex();
                                    // The first level collapses onto its current tile, and its
                                    // tween moves sedParent for 0.2 s.
                                    firstContent.MoveUP();
                                    // MoveDown reads sedParent.localPosition to place thirdParent,
                                    // so it waits for that same 0.2 s.
                                    Invoke("MoveDown", 0.2f);
                                    thirdContent.LoadCategoryThird(firstContent,this);
                               }, false);
                            themeList.Add(item);
                        }
                        // This covers the first load and any later reload. Destroyed tiles compare
                        // equal to null in Unity, so the first category is then selected and
                        // stored.
                        if (current == null)
                        {
                            ConstValues.SelectedSecondCategoryId = models[0].category_id;
                            current = content.transform.GetChild(0).GetComponent<YBgSedTypeItem>();
                        }
                        currentindex = current.transform.GetSiblingIndex();
                        if (null == m_grid)
                        {
                            m_grid = content.gameObject.AddComponent<GridAndLoop>();
                        }
                        m_grid.cell_x = (int)(sedParent.rect.width / 4f);
                        m_grid.cell_y = height + 29;
                        m_grid.ConstraintCount = 4;
                        m_grid.arrangeType = GridAndLoop.ArrangeType.Vertical;
                        m_grid.maxIndex = count;
                        // The third level loads at once with the SelectedSecondCategoryId stored
                        // above, while the collapse waits for the first level's 0.2 s tween.
                        thirdContent.LoadCategoryThird(firstContent, this);
                        Invoke("DelayMoveUp", 0.2f);
                        Invoke("DelayUpdate", 0.4f);
                        break;
                    // Failure clears only the third level before the error dialog opens. This
                    // level's own tiles stay as they were.
                    case EnumLoadState.Fail:
                        if (thirdContent.content.childCount > 0)
                        {
                            thirdContent.DestroyItem();
                        }
                        DialogueManager.Instance.OpenDialogue(EnumDialogue.ShowError, null);
                        DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, -1, "数据为空！");
                        DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, 0, "返回");
                        break;
                }
            }, ConstValues.SelectedFirstCategoryId, 1, 0);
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

        /// <summary>
        /// 滑动时更新item 【30为每组请求数目】
        /// </summary>
        /// <param name="item"></param>
        /// <param name="wrapIndex"></param>
        /// <param name="realIndex"></param>
        public void OnInitializeItem(GameObject item, int wrapIndex, int realIndex)
        {
            // Paging follows the first level's rule of 30 per page with a prefetch at index 25.
            // The requests use SelectedFirstCategoryId, so prefetched pages belong to the parent
            // that is shown.
            int page = realIndex / 30 + 1;
            if (realIndex % 30 == 25 && page >= LoadPageID)
            {
                AssetsManager.LoadCategory(EnumAssetType.Category, 2, (state, count) =>
                {
                }, ConstValues.SelectedFirstCategoryId, page + 1, 0);
                LoadPageID = page + 1;
            }
            // An index beyond the models held so far leaves the recycled tile unchanged.
            List<CategoryAssetModel> models = AssetsManager.GetCategory(EnumAssetType.Category, 2, ConstValues.SelectedFirstCategoryId, 0).data;
            if (realIndex < models.Count)
            {
                item.GetComponent<YBgSedTypeItem>().InitDate(models[realIndex], realIndex, PrefabType.Asset);
                item.GetComponent<YBgSedTypeItem>().Select(currentindex, PrefabType.Asset);
            }

        }

        public void DestroyItem()
        {
            // The grid goes with the tiles, and the next load or DelayUpdate adds a new one.
            DestroyImmediate(m_grid);
            for (int i = 0; i < themeList.Count; i++)
            {
                DestroyImmediate(themeList[i].gameObject);
            }
            Resources.UnloadUnusedAssets();
        }
    }
}
