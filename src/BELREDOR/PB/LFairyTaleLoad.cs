/*
 * Drives a four-level theme picker. Start selects the level-1 theme whose theme_type is 1, which
 * loads level-2 themes into firstlayout. Picking one loads level-3 themes into Secondlayout, and
 * picking one of those loads level-4 materials into a recycled grid paged through
 * LoadThemeMaterial. The chosen ids are kept in ConstValues, so callbacks and OnInitializeItem
 * read the data they requested. LongClick offers a collect action and sets the pressed item active
 * again when the overlay closes.
 */
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PictureBooks.UI;
using System;
using System.Collections;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BELREDOR.Service;

namespace BELREDOR.PB
{
    public class LFairyTaleLoad : LThreeLevelMenu
    {
        /// <summary>
        /// On sets ThemeAssets and then activates the object, but only when it is not active in the
        /// hierarchy; off hides the object.
        /// </summary>
        [Header("FirstStye")]
        [SerializeField]
        private Toggle themeStyleToggle;

        /// <summary>
        /// Shows the name of the chosen level-1 theme.
        /// </summary>
        [SerializeField]
        private Text themeStyleText;

        private bool themeStyleIsOpen;

        /// <summary>
        /// Positions from firstlayout.ResetChildPosition; element 0, converted to int, is compared
        /// with a selected rect's local y to set firstIsLast.
        /// </summary>
        private ArrayList FirstCategorylocaly;

        /// <summary>
        /// Same role for Secondlayout and secondIsLast.
        /// </summary>
        private ArrayList SecondCategorylocaly;

        private void Awake()
        {
            themeStyleToggle.OnValueChangedAsObservable().Subscribe(delegate (bool ison)
            {
                if (ison)
                {
                    if (!this.gameObject.activeInHierarchy)
                    {
                        AssetsMenu.loadAssetsType = AssetsMenu.LoadAssetsType.ThemeAssets;
                        this.gameObject.SetActive(true);
                    }
                }
                else
                {
                    this.gameObject.SetActive(false);
                }
            });

            // These buttons only toggle expansion; neither list has a scroll mode here.
            firstButton.OnClickAsObservable().Subscribe(delegate (Unit _)
            {
                if (isFirstShowAll)
                {
                    HideFirstAll();
                }
                else
                {
                    ShowFirstAll();
                }
            });



            SecondButton.OnClickAsObservable().Subscribe(delegate (Unit _)
            {
                if (isSecondShowAll)
                {
                    HideSecondAll();
                }
                else
                {
                    ShowSecondAll();
                }
            });
        }

        void Start()
        {
            // Level-1 theme data under id 0 is read from AssetsManager, with no LoadCategory call
            // before it in this method.
            var dataList = AssetsManager.GetCategory(EnumAssetType.Theme, 1, 0).data; ;

            foreach (var item in dataList)
            {
                // Each item with theme_type 1 is selected in turn. Every call clears the lists and
                // starts a load, and the last match's name is the one left in themeStyleText.
                if (item.theme_type == 1)
                {
                    SelectFirstStyleCategory(item);
                    themeStyleText.text = item.name;
                }
            }

            var tmp = firstButtonSprite.localScale;
            firstButtonSprite.localScale = tmp;

        }

        /// <summary>
        /// basemode must be a CategoryAssetModel, or reading category_id throws. All three lists
        /// are cleared before the request, so stale entries vanish even when the load fails.
        /// </summary>
        public void SelectFirstStyleCategory(AssetModel basemode)
        {
            CategoryAssetModel molde = basemode as CategoryAssetModel;
            ConstValues.SelectedFirstThemeId = molde.category_id;
            firstlayout.Clear();
            Secondlayout.Clear();
            loopCreatGameObject.Clear();
            themeStyleText.text = molde.name;

            // Level-2 themes under the chosen level-1 id; the callback reads them back using the
            // molde captured here.
            AssetsManager.LoadCategory(EnumAssetType.Theme, 2, delegate (EnumLoadState state, int count)
           {
               switch (state)
               {
                   case EnumLoadState.OK:
                   case EnumLoadState.More:
                       {
                           var datalist = AssetsManager.GetCategory(EnumAssetType.Theme, 2, molde.category_id).data;

                           foreach (var item in datalist)
                           {
                               var runModel = new RunCategoryAssetModel();
                               runModel.Model = item;
                               // Selecting a level-2 theme loads its level-3 children and keeps
                               // its rect as firstRect.
                               runModel.OnselectAction = delegate (AssetModel model, RectTransform rect)
                               {                               
                                   SelectFirstCategory(model, rect);

                                   // This is assigned after SelectFirstCategory, which also writes
                                   // it, so the id the callback ends up with is model.GetAssetId().
                                   ConstValues.SelectedSecThemeId = model.GetAssetId();

                                   firstRect = rect;


                                   if (isFirstShowAll)
                                   {
                                       // Until a successful load has stored positions, the handler
                                       // returns here and the expanded list stays open.
                                       if (FirstCategorylocaly == null)
                                       {
                                           return;
                                       }

                                       // Example: a rect at local y -120.0 equals a stored first
                                       // position of -120, so firstIsLast becomes true.
                                       if (firstRect.localPosition.y == Convert.ToInt32(FirstCategorylocaly[0]))
                                       {
                                           firstIsLast = true;
                                       }
                                       else
                                       {
                                           firstIsLast = false;
                                       }


                                       HideFirstAll();
                                   }
                               };

                               firstlayout.Add(runModel);
                           }

                           FirstCategorylocaly = firstlayout.ResetChildPosition();

                           // Activates the entry matching SelectedSecThemeId, not simply the first
                           // entry, so a previously stored level-2 choice can be shown again.
                           firstlayout.ActiveItem(ConstValues.SelectedSecThemeId);

                           // firstRect is whichever rect a selection handler last stored; the
                           // firstIsLast test is repeated against the new list.
                           if (firstRect.localPosition.y == Convert.ToInt32(FirstCategorylocaly[0]))
                           {
                               firstIsLast = true;
                           }
                           else
                           {
                               firstIsLast = false;
                           }

                           HideFirstAll();

                           break;
                       }
                   case EnumLoadState.Fail:
                   case EnumLoadState.Error:
                       {
                           // On failure the content is given zero height, keeping its width,
                           // before the list is hidden.
                           conentFirstRectTransform.sizeDelta = new Vector2(conentFirstRectTransform.rect.width, 0);
                           HideFirstAll();

                           break;
                       }
                   default:
                       break;
               }


           }, molde.category_id, 1);

        }


        public void SelectFirstCategory(AssetModel baseMolde, RectTransform rectTransform)
        {
            var molde = (baseMolde as CategoryAssetModel);
            // Written here and written again by the caller's handler, which then also stores the
            // rect.
            ConstValues.SelectedSecThemeId = molde.category_id;
            // Captured so the callback reads back the same parent id that it requested.
            int categoryId = molde.category_id;
            // Cleared before the request, so old level-3 entries are gone even on failure.
            Secondlayout.Clear();

            AssetsManager.LoadCategory(EnumAssetType.Theme, 3, delegate (EnumLoadState state, int count)
           {
               switch (state)
               {
                   case EnumLoadState.OK:
                   case EnumLoadState.More:
                       {
                           var datalist = AssetsManager.GetCategory(EnumAssetType.Theme, 3, categoryId).data;

                           foreach (var item in datalist)
                           {
                               var runModel = new RunCategoryAssetModel();
                               runModel.Model = item;
                               runModel.OnselectAction = delegate (AssetModel model, RectTransform rect)
                               {
                                   // Selecting a level-3 theme loads its materials and keeps its
                                   // rect as secondRect.
                                   SelectSecondCategory(model, rect);

                                   secondRect = rect;

                                   if (isSecondShowAll)
                                   {
                                       if (SecondCategorylocaly == null)
                                       {
                                           return;
                                       }

                                       if (secondRect.localPosition.y == Convert.ToInt32(SecondCategorylocaly[0]))
                                       {
                                           secondIsLast = true;
                                       }
                                       else
                                       {
                                           secondIsLast = false;
                                       }


                                       HideSecondAll();
                                   }
                               };

                               Secondlayout.Add(runModel);
                           }

                           // The returned positions feed the secondIsLast test, both below and in
                           // later selections.
                           SecondCategorylocaly = Secondlayout.ResetChildPosition();

                           Secondlayout.ActiveFirst();

                           if (secondRect.localPosition.y == Convert.ToInt32(SecondCategorylocaly[0]))
                           {
                               secondIsLast = true;
                           }
                           else
                           {
                               secondIsLast = false;
                           }

                           HideSecondAll();

                           break;
                       }
                   case EnumLoadState.Fail:
                   case EnumLoadState.Error:
                       {
                           // On failure the second list's content is given zero height before it
                           // is hidden.
                           conentSecondRectTransform.sizeDelta = new Vector2(conentSecondRectTransform.rect.width, 0); ;


                           HideSecondAll();

                           break;
                       }
                   default:
                       break;
               }


           }, categoryId, 1);
        }


        public void SelectSecondCategory(AssetModel baseMolde, RectTransform rectTransform)
        {
            var molde = (baseMolde as CategoryAssetModel);

            ConstValues.SelectedThirdThemeId = molde.category_id;

            // The final 1 is the page, the position OnInitializeItem fills with page + 1. The
            // materials are read back as level 4 under the same id.
            AssetsManager.LoadThemeMaterial(ConstValues.SelectedThirdThemeId, delegate (EnumLoadState state, int count)
            {
                // Here the load type is set inside the callback, so it changes only once the
                // request answers.
                AssetsMenu.loadAssetsType = AssetsMenu.LoadAssetsType.ThemeAssets;
                var dataList = AssetsManager.GetCategory(EnumAssetType.Theme, 4, ConstValues.SelectedThirdThemeId).data;

                // The page counter and grid settings are reset for every state, failure included;
                // maxIndex takes the count that the callback reports.
                LoadPageID = 1;

                loopCreatGameObject.arrangeType = GridAndLoop.ArrangeType.Vertical;

                loopCreatGameObject.maxIndex = count;

                loopCreatGameObject.ConstraintCount = 4;

                switch (state)
                {
                    case EnumLoadState.OK:
                    case EnumLoadState.More:
                        {
                            // At most 28 models are seeded; with 10 materials the loop stops at i
                            // = 10.
                            for (int i = 0; i < 28; i++)
                            {
                                if (i >= dataList.Count)
                                {
                                    break;
                                }

                                var item = new RunCategoryAssetModel();
                                item.Model = dataList[i];
                                item.ShowUI = ShowUI;
                                item.EeventTriggter = this.EeventTriggter;

                                loopCreatGameObject.RunModelList.Add(item);
                            }

                            // Hooked up before ResetChildPosition, so the layout pass can call
                            // back into OnInitializeItem.
                            loopCreatGameObject.OnInitializeItem = this.OnInitializeItem;

                            loopCreatGameObject.ResetChildPosition();

                            break;
                        }
                    case EnumLoadState.Fail:
                    case EnumLoadState.Error:
                        {
                            loopCreatGameObject.ResetChildPosition();

                            break;
                        }
                    default:
                        break;
                }
            }, 1);
        }


        protected override void OnInitializeItem(GameObject item, int wrapIndex, int realIndex)
        {
            // The paging rule matches the category picker: realIndex 25 with LoadPageID 1 requests
            // page 2 and sets LoadPageID to 2, and realIndex 55 then requests page 3.
            int page = realIndex / 30 + 1;
            if ((realIndex % 30 == 25) && page >= LoadPageID)
            {
                // The callback is empty; new materials are picked up by GetCategory on later
                // calls.
                AssetsManager.LoadThemeMaterial(ConstValues.SelectedThirdThemeId, delegate (EnumLoadState state, int count)
                {
                    
                }, page + 1);
                LoadPageID = page + 1;
            }


            var dataList = AssetsManager.GetCategory(EnumAssetType.Theme, 4, ConstValues.SelectedThirdThemeId).data;
            UniRxCategoryAssetModel cell;
            loopCreatGameObject.UniRxCategoryAssetModeldDictionary.TryGetValue(item.transform as RectTransform, out cell);
            // A cell is left unchanged when its index is past the loaded data or its RectTransform
            // has no dictionary entry.
            if (dataList.Count > realIndex && cell != null)
            {
                cell.model.Value = dataList[realIndex];
            }
        }


        protected override void LongClick(AssetModel baseMolde, RectTransform rect)
        {

            var molde = baseMolde as CategoryAssetModel;
            
            base.LongClick(baseMolde, rect);

            // The overlay needs children named RawImage and Text, or GetComponent is called on
            // null and throws.
            var raw = LongImageRectTransform.Find("RawImage").GetComponent<RawImage>();
            var text = LongImageRectTransform.Find("Text").GetComponent<Text>();

            raw.color = longClickNoSelectColor;
            text.text = "点击收藏";
            text.color = longClickNoSelectColor;

            LongImageClick = LongImage.OnPointerClickAsObservable().Subscribe(delegate (PointerEventData _)
            {
                // Signed out, nothing can be collected, so the offer is left as it is.
                if (!UserServices.IsLogin)
                {
                    return;
                }
                // Without an initialized personal menu, the collection is loaded first and the
                // item is collected with the result ignored. Otherwise the menu is told after a
                // successful collect.
                if (RPersonalAssetsMenu.Instance == null || !RPersonalAssetsMenu.Instance.isCollectionInit)
                {
                    if (Service.UserServices.IsLogin)
                    {
                        AssetsManager.LoadUserCollectMaterial(UserServices.UserId, delegate (EnumLoadState state, int count)
                        {


                            AssetsManager.UserCollectMaterial(molde.category_id, delegate (bool isSuceess)
                            {

                                
                            }, 0);
                        

                        }, 1);
                    }


                }
                else
                {
                    AssetsManager.UserCollectMaterial(molde.category_id, delegate (bool isSuceess)
                    {
                        if (isSuceess && RPersonalAssetsMenu.Instance != null)
                        {
                            RPersonalAssetsMenu.Instance.UserCollectCallBack(molde);
                        }

                    }, 0);
                }
                // The overlay switches to the selected look at once, before UserCollectMaterial
                // answers.
                raw.color = longClickSelectColor;
                text.text = "已收藏";
                text.color = longClickSelectColor;

                // The long-pressed item's object is set active again when the collect click closes
                // the overlay.
                rect.gameObject.SetActive(true);

                Observable.Timer(TimeSpan.FromSeconds(0.5)).Subscribe(delegate (long timer)
                {
                    
                    LongImageRectTransform.gameObject.SetActive(false);
                });

            });

            LongImageBlankClick = LongImage.OnPointerBlankClickAsObservable().Subscribe(delegate (Unit _)
            {
                LongImageRectTransform.gameObject.SetActive(false);
                // A blank click closes the overlay without collecting and also sets the pressed
                // item active again.
                rect.gameObject.SetActive(true);
            });
        }
    }
}
