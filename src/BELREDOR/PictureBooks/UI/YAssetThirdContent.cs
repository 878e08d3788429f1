/*
 * Repeats the tile grid one step down: it lists the theme categories under
 * ConstValues.SelectedSecThemeId and keeps ConstValues.SelectedThirdThemeId matched to the
 * selected tile. YAssetSedContent calls LoadThemeThird with itself. The callback builds tiles,
 * configures GridAndLoop and starts fourthContent.LoadThemeFourth, then collapses around the
 * selected row after 0.2 s and enables recycling after 0.4 s. MoveUP and MoveDown resize the
 * thirdContent rect directly and also give fourthParent the height the theme panel has left. A tap
 * collapses the sed panel, expands this one 0.2 s later and reloads the fourth panel.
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
    public class YAssetThirdContent : MonoBehaviour
    {
        const string prefabName = "Prefabs/Theme/Asset_Type";

        public ScrollRect scrollRect;
        public RectTransform content;
        public GridAndLoop m_grid;
        private List<YBgSedTypeItem> themeList;

        [SerializeField]
        private RectTransform themePanel;
        [SerializeField]
        private RectTransform typeRect;
        [SerializeField]
        private RectTransform sedContent;

        [SerializeField]
        private RectTransform thirdContent;

        [SerializeField]
        private RectTransform fourthParent;
        [SerializeField]
        public YAssetFourthContent fourthContent;

        [SerializeField]
        private YAssetSedContent sed;

        YBgSedTypeItem current;
        int currentindex;
        void DelayMoveUp()
        {
            MoveUP(current);
        }
        /// <summary>
        /// Collapses thirdContent to one row around the given tile (or current when none is given),
        /// locks scrolling and places fourthParent 30 × ZoomRatio below it. Sibling index 9 gives
        /// row ceil(10 / 4) = 3 and a scroll target of 2.5 × cell_y.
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
            thirdContent.sizeDelta = new Vector2(thirdContent.rect.width, m_grid.cell_y);
            int row = Mathf.CeilToInt((item.transform.GetSiblingIndex() + 1) / 4f);
            content.DOAnchorPosY((row - 0.5f) * m_grid.cell_y, 0.2f);
            if (scrollRect.vertical)
            {
                scrollRect.vertical = false;
            }
            fourthParent.DOLocalMoveY(thirdContent.localPosition.y - thirdContent.rect.height - 30f * ConstValues.ZoomRatio, 0.2f);
            // fourthParent gets what remains of themePanel after the type row, the sed panel, this
            // panel and 60 scaled units. Example with ZoomRatio 1: 1500 − 100 − 119 − 119 − 60 =
            // 1102.
            fourthParent.sizeDelta = new Vector2(fourthParent.rect.width, themePanel.rect.height - typeRect.rect.height - sedContent.rect.height - thirdContent.rect.height - 60 * ConstValues.ZoomRatio);
        }
        /// <summary>
        /// Expands this panel to at most three rows, as in YAssetSedContent, but sets the size at
        /// once instead of tweening it, so the reads of thirdContent.rect below see the new height.
        /// </summary>
        public void MoveDown()
        {
            if (!scrollRect.vertical)
            {
                scrollRect.vertical = true;
            }
            Vector2 size = new Vector2();
            int rows = Mathf.CeilToInt(m_grid.maxIndex / 4f);
            if (rows <= 3)
            {
                size = new Vector2(thirdContent.rect.width, m_grid.cell_y * (rows + 0.5f));
            }
            else
            {
                size = new Vector2(thirdContent.rect.width, m_grid.cell_y * 3);
            }
            thirdContent.sizeDelta = size;
            fourthParent.DOLocalMoveY(thirdContent.localPosition.y - thirdContent.rect.height - 30f * ConstValues.ZoomRatio, 0.2f);
            // Counts the sed panel as one cell_y high, the height its MoveUP sets; the tap handler
            // calls that 0.2 s before this runs.
            fourthParent.sizeDelta = new Vector2(fourthParent.rect.width, themePanel.rect.height - typeRect.rect.height - sed.m_grid.cell_y - thirdContent.rect.height - 60 * ConstValues.ZoomRatio);
        }
        /// <summary>
        /// Inside this method the sedContent parameter hides the RectTransform field of the same
        /// name; the parameter is only passed on to LoadThemeFourth and to the retry. Requests page
        /// 1 under ConstValues.SelectedSecThemeId.
        /// </summary>
        internal void LoadThemeThird(YAssetSedContent sedContent)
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
            AssetsManager.LoadCategory(EnumAssetType.Theme, 3, (state, count) =>
            {
                switch (state)
                {
                    case EnumLoadState.OK:
                    case EnumLoadState.More:
                        // Resets the field declared above OnInitializeItem, which restarts paging
                        // for the new parent.
                        LoadPageID = 1;
                        List<CategoryAssetModel> list = AssetsManager.GetCategory(EnumAssetType.Theme, 3, ConstValues.SelectedSecThemeId).data;
                        content.anchoredPosition = new Vector2(-thirdContent.rect.width / 2, thirdContent.rect.height / 2);
                        // Same tile sizing as YAssetSedContent: a 1000-wide rect gives tiles of
                        // 214 × 90 and cells of 250 × 119.
                        int width = (int)(thirdContent.rect.width / 4f) - 36;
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
                            if (item.themeModel.category_id == ConstValues.SelectedThirdThemeId)
                            {
                                current = item;
                            }

                            // Ignores the selected tile. Otherwise it stores the id, collapses the
                            // sed panel, runs MoveDown 0.2 s later through Invoke by name, and
                            // reloads the fourth panel.
                            item.InitItem(list[i].thum_url, mode =>
                            {
                                if (ConstValues.SelectedThirdThemeId == item.themeModel.category_id)
                                {
                                    return;
                                }
                                ConstValues.SelectedThirdThemeId = item.themeModel.category_id;
                                current = item;
                                currentindex = current.transform.GetSiblingIndex();
                                sed.MoveUP();
                                Invoke("MoveDown", 0.2f);
                                fourthContent.LoadThemeFourth(this, sedContent);
                            });
                            themeList.Add(item);

                        }

                        // No tile matched, so the first entry and the first child become the
                        // selection.
                        if (null == current)
                        {
                            ConstValues.SelectedThirdThemeId = list[0].category_id;
                            current = content.GetChild(0).GetComponent<YBgSedTypeItem>();
                        }
                        currentindex = current.transform.GetSiblingIndex();



                        if (null == m_grid)
                        {
                            m_grid = content.gameObject.AddComponent<GridAndLoop>();
                        }
                        m_grid.cell_x = (int)(thirdContent.rect.width / 4f);
                        m_grid.cell_y = height + 29;
                        m_grid.ConstraintCount = 4;
                        m_grid.arrangeType = GridAndLoop.ArrangeType.Vertical;
                        m_grid.maxIndex = count;
                        // The fourth panel starts loading before this panel collapses; DelayMoveUp
                        // runs MoveUP after the 0.2 s delay.
                        fourthContent.LoadThemeFourth(this, sedContent);

                        Invoke("DelayMoveUp", 0.2f);
                        Invoke("DelayUpdate", 0.4f);
                        break;
                    // Only the fourth panel is cleared here; this panel's own tiles were removed
                    // at the start of the load.
                    case EnumLoadState.Error:
                        if (fourthContent.content.childCount > 0)
                        {
                            fourthContent.DestroyItem();
                        }
                        DialogueManager.Instance.OpenDialogue(EnumDialogue.ShowError, result =>
                        {
                            if (result == EnumDialogueResult.Close)
                            {
                                // The error dialog's one button (重试) closes it, which retries
                                // with the same second-level panel.
                                LoadThemeThird(sedContent);
                            }
                        });
                        DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, -1, "获取数据失败，请重试！");
                        DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, 0, "重试");
                        break;
                    // This dialog has no callback, so closing it does not retry.
                    case EnumLoadState.Fail:
                        if (fourthContent.content.childCount > 0)
                        {
                            fourthContent.DestroyItem();
                        }
                        DialogueManager.Instance.OpenDialogue(EnumDialogue.ShowError);
                        DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, -1, "数据为空！");
                        DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, 0, "返回");
                        break;
                }
            }, ConstValues.SelectedSecThemeId, 1);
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

        private int LoadPageID = 1;
        /// <summary>
        /// Rebinds recycled tiles and pages in blocks of 30, as in YAssetSedContent. Binding index
        /// 25 with LoadPageID 1 requests page 2 under SelectedSecThemeId and sets LoadPageID to 2,
        /// so the same index does not request again. Because the callback is empty, new data
        /// appears only on later binds.
        /// </summary>
        public void OnInitializeItem(GameObject item, int wrapIndex, int realIndex)
        {
            int page = realIndex / 30 + 1;
            if ((realIndex % 30) == 25 && page >= LoadPageID)
            {
                AssetsManager.LoadCategory(EnumAssetType.Theme, 3, delegate (EnumLoadState state, int count)
                {
                    return;
                }, ConstValues.SelectedSecThemeId, page + 1);
                LoadPageID = page + 1;
            }
            List<CategoryAssetModel> models = AssetsManager.GetCategory(EnumAssetType.Theme, 3, ConstValues.SelectedSecThemeId).data;
            // Indices beyond the cached data leave the tile unchanged.
            if (realIndex < models.Count)
            {
                item.GetComponent<YBgSedTypeItem>().InitDate(models[realIndex], realIndex, PrefabType.Asset);
                item.GetComponent<YBgSedTypeItem>().Select(currentindex, PrefabType.Asset);
            }
        }

        /// <summary>
        /// Clears the grid and every tile in themeList, so the next load starts from sibling index
        /// 0.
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
