/*
 * Shows the theme categories under ConstValues.SelectedFirstThemeId as a four-column grid of
 * YBgSedTypeItem tiles and keeps ConstValues.SelectedSecThemeId matched to the selected tile.
 * LoadThemeSed clears old tiles and requests page 1. Its callback builds the tiles, picks the
 * selection, configures GridAndLoop, collapses the panel around the selected row with MoveUP and
 * starts thirdContent.LoadThemeThird. Tapping another tile expands the panel with MoveDown and
 * reloads the third panel. Both moves resize the viewport (content's parent) and slide thirdParent
 * beneath it. DelayUpdate then enables grid recycling, and its OnInitializeItem rebinds tiles and
 * fetches later pages.
 */
using DG.Tweening;
using BELREDOR.Dialogue;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    public class YAssetSedContent : MonoBehaviour
    {
        const string prefabName = "Prefabs/Theme/Asset_Type";
        public ScrollRect scrollRect;
        public RectTransform content;
        /// <summary>
        /// Configured in the load callback and added to content if missing; DestroyItem destroys
        /// it, so every load sets it up again.
        /// </summary>
        public GridAndLoop m_grid;

        /// <summary>
        /// Page from which OnInitializeItem may still request the next one; reset to 1 whenever
        /// page 1 loads.
        /// </summary>
        private int LoadPageID = 1;

        private List<YBgSedTypeItem> themeList;

        [SerializeField]
        public RectTransform thirdParent;
        [SerializeField]
        public YAssetThirdContent thirdContent;
        /// <summary>
        /// The selected tile, whose sibling index is kept in currentindex; OnInitializeItem hands
        /// that index to each rebound tile's Select.
        /// </summary>
        YBgSedTypeItem current;
        int currentindex;
        void DelayMoveUp()
        {


            MoveUP(current);
        }
        /// <summary>
        /// Collapses the viewport to one row, scrolls the given tile's row (or current's) into it
        /// and locks scrolling; returns when no tile is selected. Sibling index 5 gives row ceil(6
        /// / 4) = 2, so content tweens to y = 1.5 × cell_y.
        /// </summary>
        public void MoveUP(YBgSedTypeItem item = null)
        {
            if (null == item)
            {
                item = current;
            }

            if (null == item)
            {
                return;

            }
            RectTransform pRect = content.parent as RectTransform;
            // Resized at once, not tweened, using m_grid.cell_y, so the grid must be configured
            // first.
            pRect.sizeDelta = new Vector2(pRect.rect.width, m_grid.cell_y);
            int row = Mathf.CeilToInt((item.transform.GetSiblingIndex() + 1) / 4f);
            content.DOAnchorPosY((row - 0.5f) * m_grid.cell_y, 0.2f);
            if (scrollRect.vertical)
            {
                scrollRect.vertical = false;
            }
            thirdParent.DOLocalMoveY(pRect.localPosition.y - pRect.rect.height - 30f * ConstValues.ZoomRatio, 0.2f);
        }
        /// <summary>
        /// Expands the viewport and unlocks scrolling: up to three rows get half a row of extra
        /// height, and more rows are capped at three. maxIndex 10 gives 3 rows and 3.5 × cell_y;
        /// maxIndex 20 gives 5 rows and 3 × cell_y.
        /// </summary>
        public void MoveDown()
        {
            if (!scrollRect.vertical)
            {
                scrollRect.vertical = true;
            }
            RectTransform pRect = content.parent as RectTransform;
            Vector2 size = new Vector2();
            int rows = Mathf.CeilToInt(m_grid.maxIndex / 4f);
            if (rows <= 3)
            {
                size = new Vector2(pRect.rect.width, m_grid.cell_y * (rows + 0.5f));
            }
            else
            {
                size = new Vector2(pRect.rect.width, m_grid.cell_y * 3);
            }
            pRect.DOSizeDelta(size, 0.2f);
            // Uses the target height in size rather than pRect.rect, because the size tween has
            // not run yet.
            thirdParent.DOLocalMoveY(pRect.localPosition.y - size.y - 30f * ConstValues.ZoomRatio, 0.2f);
        }

        /// <summary>
        /// Clears old tiles and requests page 1 (the last argument) under
        /// ConstValues.SelectedFirstThemeId; all building happens in the callback.
        /// </summary>
        internal void LoadThemeSed()
        {
            if (!scrollRect.vertical)
            {
                scrollRect.vertical = true;
            }
            if (content.childCount > 0)
            {
                DestroyItem();
            }
            themeList = new List<YBgSedTypeItem>();
            AssetsManager.LoadCategory(EnumAssetType.Theme, 2, (state, count) =>
            {
                switch (state)
                {
                    case EnumLoadState.OK:
                    case EnumLoadState.More:
                        LoadPageID = 1;
                        List<CategoryAssetModel> list = AssetsManager.GetCategory(EnumAssetType.Theme, 2, ConstValues.SelectedFirstThemeId).data;
                        RectTransform pRect = content.parent as RectTransform;
                        content.anchoredPosition = new Vector2(-pRect.rect.width / 2, pRect.rect.height / 2);
                        // Tile width is a quarter of the viewport minus 36. The height keeps a
                        // 237:100 ratio; a width of 237 gives a height of 100.
                        int width = (int)(pRect.rect.width / 4f) - 36;
                        int height = 100 * width / 237;
                        for (int i = 0; i < count; i++)
                        {
                            if (i >= list.Count)
                            {
                                break;
                            }
                            YBgSedTypeItem item = OMUtil.CreateGameObject<YBgSedTypeItem>(prefabName, content.position, Quaternion.identity, content);
                            RectTransform rect = item.GetComponent<RectTransform>();
                            rect.sizeDelta = new Vector2(width, height);
                            item.Initialize(list[i], PrefabType.Asset);
                            // Keeps an earlier selection when the panel is rebuilt for the same
                            // parent.
                            if (item.themeModel.category_id == ConstValues.SelectedSecThemeId)
                            {
                                current = item;
                            }
                            // Tapping the selected tile does nothing; otherwise the id is stored,
                            // this panel expands and the third panel reloads for it.
                            item.InitItem(list[i].thum_url, mode =>
                            {
                                if (ConstValues.SelectedSecThemeId == item.themeModel.category_id)
                                {
                                    return;
                                }
                                ConstValues.SelectedSecThemeId = item.themeModel.category_id;
                                current = item;
                                currentindex = current.transform.GetSiblingIndex();
                                MoveDown();
                                thirdContent.LoadThemeThird(this);
                            });
                            themeList.Add(item);
                        }
                        // No tile matched the stored id, so the first entry and the first child
                        // become the selection.
                        if (null == current)
                        {
                            ConstValues.SelectedSecThemeId = list[0].category_id;
                            current = content.GetChild(0).GetComponent<YBgSedTypeItem>();
                        }
                        currentindex = current.transform.GetSiblingIndex();
                        if (null == m_grid)
                        {
                            m_grid = content.gameObject.AddComponent<GridAndLoop>();
                        }
                        // A cell is a full quarter of the viewport, 36 wider than a tile and 29
                        // taller. A 1000-wide viewport gives tiles of 214 × 90 (21400 / 237
                        // truncated) and cells of 250 × 119.
                        m_grid.cell_x = (int)(pRect.rect.width / 4f);
                        m_grid.cell_y = height + 29;
                        m_grid.ConstraintCount = 4;
                        m_grid.arrangeType = GridAndLoop.ArrangeType.Vertical;
                        m_grid.maxIndex = count;
                        // Collapses before the third panel loads; the third panel's MoveDown
                        // counts this panel as one cell_y high.
                        MoveUP(current);
                        thirdContent.LoadThemeThird(this);

                        Invoke("DelayUpdate", 0.4f);
                        break;
                    case EnumLoadState.Error:
                        if (thirdContent.content.childCount > 0)
                        {
                            thirdContent.DestroyItem();
                        }
                        if (thirdContent.fourthContent.content.childCount > 0)
                        {
                            thirdContent.fourthContent.DestroyItem();
                        }
                        DialogueManager.Instance.OpenDialogue(EnumDialogue.ShowError, result =>
                        {
                            if (result == EnumDialogueResult.Close)
                            {
                                // The error dialog's one button (重试) closes it, which retries
                                // the whole second-level load.
                                LoadThemeSed();
                            }
                        });
                        DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, -1, "获取数据失败，请重试！");
                        DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, 0, "重试");
                        break;
                    // Clears the same panels, but this dialog has no callback, so closing it does
                    // not reload.
                    case EnumLoadState.Fail:
                        if (thirdContent.content.childCount > 0)
                        {
                            thirdContent.DestroyItem();
                        }
                        if (thirdContent.fourthContent.content.childCount > 0)
                        {
                            thirdContent.fourthContent.DestroyItem();
                        }
                        DialogueManager.Instance.OpenDialogue(EnumDialogue.ShowError);
                        DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, -1, "数据为空！");
                        DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, 0, "返回");
                        break;
                }
            }, ConstValues.SelectedFirstThemeId, 1);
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
        /// Rebinds a recycled tile to data index realIndex and pages in blocks of 30. realIndex 55
        /// gives page 2 and 55 % 30 = 25; with LoadPageID 2, page 3 is requested and LoadPageID
        /// becomes 3, so binding 55 again sends nothing. The request's callback is empty, so new
        /// data shows only on later binds.
        /// </summary>
        public void OnInitializeItem(GameObject item, int wrapIndex, int realIndex)
        {
            int page = realIndex / 30 + 1;
            if ((realIndex % 30) == 25 && page >= LoadPageID)
            {
                AssetsManager.LoadCategory(EnumAssetType.Theme, 2, delegate (EnumLoadState state, int count)
                {
                    return;
                }, ConstValues.SelectedFirstThemeId, page + 1);
                LoadPageID = page + 1;
            }
            List<CategoryAssetModel> models = AssetsManager.GetCategory(EnumAssetType.Theme, 2, ConstValues.SelectedFirstThemeId).data;
            if (realIndex < models.Count)
            {
                item.GetComponent<YBgSedTypeItem>().InitDate(models[realIndex], realIndex, PrefabType.Asset);
                item.GetComponent<YBgSedTypeItem>().Select(currentindex, PrefabType.Asset);
            }
        }

        /// <summary>
        /// Destroys the grid, then every tile in themeList, then unloads unused assets, so the next
        /// load starts with empty content.
        /// </summary>
        public void DestroyItem()
        {
            DestroyImmediate(m_grid);
            for (int i = 0; i < this.themeList.Count; i++)
            {
                DestroyImmediate(this.themeList[i].gameObject);
            }
            Resources.UnloadUnusedAssets();
        }
    }
}
