/*
 * LoadThemeFourth clears the old tiles and asks AssetsManager for the first page of backgrounds
 * under the selected third-level theme. On success it makes the tiles and sets up GridAndLoop,
 * whose onInitializeItem fills each recycled tile with the item at its real index.
 * OnInitializeItem also asks for later pages ahead of need, and LoadPageID keeps each page from
 * being asked for twice in one load. A failed first load shows an error dialog whose close reruns
 * the whole load.
 */
using System.Collections.Generic;
using BELREDOR.Dialogue;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// Fourth theme level, laid out like the third: the backgrounds of the selected third-level
    /// theme (ConstValues.SelectedThirdThemeId) as YBgThirdTypeItem tiles, three to a row. At
    /// most 28 tiles are made; GridAndLoop recycles them and the next page of 30 is asked for at
    /// item 25 of each page.
    /// </summary>
    public class YAssetFourthContent : MonoBehaviour
    {
        private const string prefabName = "Prefabs/Theme/Asset_Bg";
        public ScrollRect scrollRect;
        public RectTransform content;
        public GridAndLoop m_grid;
        private readonly List<YBgThirdTypeItem> themeList = new List<YBgThirdTypeItem>();
        private int LoadPageID = 1;

        internal void LoadThemeFourth(YAssetThirdContent thirdContent, YAssetSedContent sedContent)
        {
            if (content.childCount > 0)
            {
                DestroyItem();
            }
            int parentId = ConstValues.SelectedThirdThemeId;
            AssetsManager.LoadThemeBg(parentId, (state, count) =>
            {
                if ((int)state < 0)
                {
                    DialogueManager.Instance.OpenDialogue(EnumDialogue.ShowError, result =>
                    {
                        if (result == EnumDialogueResult.Close)
                        {
                            // The retry reads ConstValues.SelectedThirdThemeId again, so it loads
                            // whatever theme is selected by then.
                            LoadThemeFourth(thirdContent, sedContent);
                        }
                    });
                    DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, -1, "获取数据失败，请重试！");
                    DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, 0, "重试");
                    return;
                }
                // Paging starts again from page 1 for each successful first load.
                LoadPageID = 1;
                List<ThemeModel> list = AssetsManager.GetThemeBg(parentId).data;
                RectTransform pRect = content.parent as RectTransform;
                content.anchoredPosition = new Vector2(-pRect.rect.width / 2, pRect.rect.height / 2);
                // Capped at 28 because GridAndLoop reuses them; a shorter list makes fewer tiles.
                for (int i = 0; i < list.Count && i < 28; i++)
                {
                    themeList.Add(OMUtil.CreateGameObject<YBgThirdTypeItem>(prefabName, content.position, Quaternion.identity, content));
                }
                // DestroyItem removes the grid, so a later load adds a fresh one here.
                if (m_grid == null)
                {
                    m_grid = content.gameObject.AddComponent<GridAndLoop>();
                }
                m_grid.cell_x = (int)(pRect.rect.width / 3f);
                m_grid.ConstraintCount = 3;
                m_grid.arrangeType = GridAndLoop.ArrangeType.Vertical;
                // The grid's length is the count the callback reports, not list.Count, so it can
                // reach items still to be loaded.
                m_grid.maxIndex = count;
                m_grid.onInitializeItem = OnInitializeItem;
            });
        }

        public void OnInitializeItem(GameObject item, int wrapIndex, int realIndex)
        {
            int page = realIndex / 30 + 1;
            // Example: realIndex 25 is on page 1; with LoadPageID 1 it asks for page 2 and sets
            // LoadPageID to 2. Index 55 then asks for page 3. Scrolling back to 25 asks for
            // nothing, since 1 < 3.
            if (realIndex % 30 == 25 && page >= LoadPageID)
            {
                AssetsManager.LoadThemeBg(ConstValues.SelectedThirdThemeId, (state, count) => { }, page + 1);
                LoadPageID = page + 1;
            }
            List<ThemeModel> list = AssetsManager.GetThemeBg(ConstValues.SelectedThirdThemeId).data;
            // A tile whose item hasn't arrived yet is left as it was; the page request runs with
            // an empty callback.
            if (realIndex < list.Count)
            {
                item.GetComponent<YBgThirdTypeItem>().Initialie(list[realIndex]);
            }
        }

        public void DestroyItem()
        {
            // After DestroyImmediate, m_grid compares equal to null at once, which the next load
            // checks.
            DestroyImmediate(m_grid);
            foreach (YBgThirdTypeItem item in themeList)
            {
                item.DestroyImg();
                DestroyImmediate(item.gameObject);
            }
            themeList.Clear();
            // Frees the assets left unreferenced by the destroyed tiles.
            Resources.UnloadUnusedAssets();
        }
    }
}
