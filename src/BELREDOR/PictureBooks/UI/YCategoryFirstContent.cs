/*
 * Builds and lays out the first level of a three-level category browser, in a four-column
 * GridAndLoop with one tile per loaded level-1 model. The chosen category is passed on to
 * YCategorySedContent through ConstValues.SelectedFirstCategoryId. MoveUP collapses the panel to
 * one row showing the selected tile, and MoveDown expands it to at most three rows. Each of them
 * moves the second level (sedParent) to sit 30 * ZoomRatio below the panel. Clicking a tile stores
 * its id, expands this level and reloads the second level, which then reloads the third. Later
 * pages arrive through the grid's onInitializeItem callback, attached 0.4 s after a load.
 */
using BELREDOR.Dialogue;
using BELREDOR.PB;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using BELREDOR.Net.Json;
using BELREDOR.Misc;
namespace BELREDOR.PictureBooks.UI
{
    public class YCategoryFirstContent : MonoBehaviour
    {
        private const string prefabName = "Prefabs/Theme/Asset_Type";
        public ScrollRect scrollRect;
        public RectTransform content;
        public GridAndLoop m_grid;
        List<YBgSedTypeItem> themeList;
        [SerializeField] RectTransform sedParent;
        [SerializeField] RectTransform parentPanel;

        [SerializeField] YCategorySedContent sedContent;

        /// <summary>
        /// This is the next page number that scrolling may request. Each load resets it to 1, and
        /// OnInitializeItem raises it.
        /// </summary>
        int LoadPageID = 1;

        YBgSedTypeItem current;
        /// <summary>
        /// Sibling index of the selected tile. Each recycled tile receives it so it can mark itself
        /// as selected.
        /// </summary>
        int currentindex;

        private void Start()
        {
            LoadCategoryFirst();
        }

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
            if (item==null)
            {
                return;
            }
            // The panel shrinks to one cell height, so only the row holding the selected tile
            // stays visible.
            parentPanel.sizeDelta = new Vector2(parentPanel.rect.width, m_grid.cell_y);
            // Rows hold four tiles. For example, sibling index 5 gives ceil(6 / 4) = 2, so the
            // content scrolls to 1.5 * cell_y, the middle of row two.
            float row = Mathf.CeilToInt((item.transform.GetSiblingIndex() + 1) / 4f);
            content.DOAnchorPosY((row - 0.5f) * m_grid.cell_y, 0.2f);
            if (scrollRect.vertical)
            {
                // Scrolling is turned off while the panel is collapsed, so the one visible row
                // stays in place. MoveDown and LoadCategoryFirst turn it back on.
                scrollRect.vertical = false;
            }
            // rect.height still holds the previous size, because sizeDelta was set earlier in this
            // frame. That offset is then tweened over 0.2 s.
            sedParent.DOLocalMoveY(parentPanel.localPosition.y - parentPanel.rect.height - 30 * ConstValues.ZoomRatio,0.2f);
        }

        public void MoveDown()
        {
            if (!scrollRect.vertical)
            {
                scrollRect.vertical = true;
            }
            // The height depends on the row count. For example, maxIndex 10 gives 3 rows and a
            // height of 3.5 * cell_y. maxIndex 20 gives 5 rows, capped at 3 * cell_y, and the
            // remaining rows are reached by scrolling.
            float rows = Mathf.CeilToInt(m_grid.maxIndex / 4f);
            Vector2 size = new Vector2();
            if (rows<=3)
            {
                size= new Vector2(parentPanel.rect.width, m_grid.cell_y * (rows + 0.5f));
            }
            else
            {
                size = new Vector2(parentPanel.rect.width, m_grid.cell_y * 3f);
            }
            parentPanel.DOSizeDelta(size, 0.2f);
            // Uses the target height size.y and not rect.height, because the resize tween has not
            // finished yet.
            sedParent.DOLocalMoveY(parentPanel.localPosition.y - size.y -30*ConstValues.ZoomRatio, 0.2f);
        }

        /// <summary>
        /// 一级分类
        /// </summary>
        internal void LoadCategoryFirst()
        {
            if (!scrollRect.vertical)
            {
                scrollRect.vertical = true;
            }
            // Tiles from an earlier load are destroyed before the list is replaced. DestroyItem
            // walks themeList, so it depends on an earlier load having filled it.
            if (content.transform.childCount > 0)
            {
                DestroyItem();
            }
            themeList = new List<YBgSedTypeItem>();
            AssetsManager.LoadCategory(EnumAssetType.Category, 1, (state, count) =>
              {
                  switch (state)
                  {
                      case EnumLoadState.More:
                      case EnumLoadState.OK:
                          // More and OK are handled the same way. Only the items held so far are
                          // created here, and later pages come through OnInitializeItem.
                          LoadPageID = 1;
                          List<CategoryAssetModel> models = AssetsManager.GetCategory(EnumAssetType.Category, 1, 0, 0).data;
                          content.anchoredPosition = new Vector2( -parentPanel.rect.width/2, parentPanel.rect.height/2);
                          // Tiles keep a 237:100 ratio. For example, a 1000-wide panel gives width
                          // 250 - 36 = 214 and height 100 * 214 / 237 = 90 in integer math, and
                          // cell_y below becomes 119.
                          int width = (int)( parentPanel.rect.width / 4) - 36;
                          int height = 100 * width / 237;
                          for (int i = 0; i < count; i++)
                          {
                              // count can exceed the number of models held so far, so the loop
                              // stops at whichever is smaller.
                              if (i >= models.Count)
                                  break;
                              YBgSedTypeItem item = OMUtil.CreateGameObject<YBgSedTypeItem>(prefabName, content.position, Quaternion.identity, content.transform);
                              RectTransform rt=item.GetComponent<RectTransform>();
                              rt.sizeDelta =new Vector2(width,height);
                              item.Initialize(models[i], PrefabType.Asset);
                              // A tile that matches the stored id becomes current, so the
                              // selection survives a reload.
                              if (item.themeModel.category_id == ConstValues.SelectedFirstCategoryId)
                              {
                                  this.current = item;
                              }
                              item.InitItem(models[i].thum_url,
                                  (mode) =>
                                  {
                                      // Clicking the category that is already selected does
                                      // nothing.
                                      if (ConstValues.SelectedFirstCategoryId == item.themeModel.category_id)
                                      {
                                          return;
                                      }
                                      ConstValues.SelectedFirstCategoryId = item.themeModel.category_id;
                                      current = item;
                                      currentindex = (current).transform.GetSiblingIndex();
                                      // This level expands before the second level is rebuilt for
                                      // the newly stored id.
                                      MoveDown();
                                      sedContent.LoadCategroySed(this);
                                  }, false);
                              themeList.Add(item);
                          }
                          // When no tile matches the stored id, the first category is selected and
                          // stored, which gives the second level a parent id to load.
                          if (current==null)
                          {
                              ConstValues.SelectedFirstCategoryId = models[0].category_id;
                              current = content.transform.GetChild(0).GetComponent<YBgSedTypeItem>();
                          }
                          currentindex = current.transform.GetSiblingIndex();
                          if (null == m_grid)
                          {
                              m_grid = content.gameObject.AddComponent<GridAndLoop>();
                             
                          }
                         m_grid.cell_x = (int)(parentPanel.rect.width / 4f);
                          m_grid.cell_y = height+29;
                          m_grid.ConstraintCount = 4;
                          m_grid.arrangeType = GridAndLoop.ArrangeType.Vertical;
                          m_grid.maxIndex = count;
                          // The panel collapses onto the selected row, and then the second level
                          // loads under SelectedFirstCategoryId.
                          MoveUP(current);
                          sedContent.LoadCategroySed(this);

                          // Invoke calls the method by its name string, so DelayUpdate must keep
                          // that name. The grid's item callback is attached only once this delay
                          // ends.
                          Invoke("DelayUpdate", 0.4f);
                          break;
                      // On failure the stale second and third levels are emptied. An error dialog
                      // then opens, with its message and button label set through ShowDetail.
                      case EnumLoadState.Fail:
                          //destory  second thrid
                          if (sedContent.content.childCount > 0)
                          {
                              sedContent.DestroyItem();
                          }
                          if (sedContent.thirdContent.content.childCount > 0)
                          {
                              sedContent.thirdContent.DestroyItem();
                          }

                          DialogueManager.Instance.OpenDialogue(EnumDialogue.ShowError, null);
                          DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, -1, "数据为空！");
                          DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, 0, "返回");
                          break;
                  }
              }, 0, 1, 0);
        }

        void DelayUpdate()
        {
            if (null == m_grid)
            {
                m_grid = content.gameObject.AddComponent<GridAndLoop>();
                
            }
            // This enables the grid and routes its item callback to OnInitializeItem, which is
            // what drives paging while scrolling.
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
            // Items arrive in pages of 30, and reaching index 25 of a page requests the next one.
            // For example, realIndex 25 is page 1, so page 2 is requested and LoadPageID becomes
            // 2. realIndex 55 then requests page 3. Scrolling back to 25 requests nothing, because
            // page 1 is below LoadPageID.
            int page = realIndex / 30 + 1;
            if (realIndex % 30 == 25 && page >= LoadPageID)
            {
                AssetsManager.LoadCategory(EnumAssetType.Category, 1, (state, count) =>
                {
                }, 0, page + 1, 0);
                LoadPageID = page + 1;
            }
            // The models are read again on each call, so pages that arrived in between are used. A
            // tile whose index is beyond them keeps its current content.
            List<CategoryAssetModel> models = AssetsManager.GetCategory(EnumAssetType.Category, 1, 0, 0).data;
            if (realIndex < models.Count)
            {
                item.GetComponent<YBgSedTypeItem>().InitDate(models[realIndex], realIndex, PrefabType.Asset);
                item.GetComponent<YBgSedTypeItem>().Select(currentindex, PrefabType.Asset);
            }

        }

        public void DestroyItem()
        {
            // The grid is destroyed along with the tiles. A destroyed component compares equal to
            // null in Unity, so the next load or DelayUpdate adds a new one.
            DestroyImmediate(m_grid);
            for (int i = 0; i < themeList.Count; i++)
            {
                DestroyImmediate(themeList[i].gameObject);
            }
            // Releases assets that the destroyed tiles no longer reference.
            Resources.UnloadUnusedAssets();
        }
    }
}
