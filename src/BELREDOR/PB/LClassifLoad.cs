/*
 * Drives a three-level category picker: Start loads the level-1 categories, choosing one loads its
 * level-2 children into Secondlayout, and choosing one of those loads level-3 assets into a
 * recycled grid. The grid pulls in more pages as cells are initialized. Each level is requested
 * with AssetsManager.LoadCategory and read back with GetCategory using the same level and id. The
 * chosen ids are kept in ConstValues, so the later callbacks and OnInitializeItem read the data
 * that was requested. Awake wires the expand and collapse buttons, the style toggle and the second
 * list's scroll mode, and LongClick adds a collect action to a long-pressed asset.
 */
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Service;
using System;
using System.Collections;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BELREDOR.PB
{
    public class LClassifLoad : LThreeLevelMenu
    {
        /// <summary>
        /// Turning this toggle on shows the picker and switches AssetsMenu to category assets;
        /// turning it off hides the whole object.
        /// </summary>
        [Header("FirstStye")]
        [SerializeField]
        private Toggle classifStyleToggle;

        /// <summary>
        /// Enabled only while the expanded second list is taller than the space left under the
        /// first list; every other path turns it off.
        /// </summary>
        [SerializeField]
        private ScrollRect secondScroll;

        /// <summary>
        /// Its height minus the first list's height is the room the expanded second list may take
        /// before it switches to scrolling.
        /// </summary>
        [SerializeField]
        private RectTransform parentRect;

        /// <summary>
        /// True while the second list is in scroll mode; set when the expanded list overflows and
        /// cleared whenever it collapses or fits.
        /// </summary>
        [SerializeField]
        private bool secondIsLong;

        /// <summary>
        /// Positions returned by firstlayout.ResetChildPosition. Element 0, converted to int, is
        /// compared with a selected rect's local y to set firstIsLast. Null until the first level-1
        /// load succeeds.
        /// </summary>
        private ArrayList FirstCategorylocaly;

        /// <summary>
        /// Same role for Secondlayout and secondIsLast; replaced on every successful level-2 load.
        /// </summary>
        private ArrayList SecondCategorylocaly;

        private void Awake()
        {
            firstButton.OnClickAsObservable().Subscribe(delegate (Unit _)

            {
                if (isFirstShowAll)
                {
                    HideFirstAll();
                }
                else
                {
                    ShowFirstAll();

                    // A second list that is in scroll mode but collapsed gets its scrolling turned
                    // off and SecondButton shown again, because scroll mode may have hidden the
                    // button.
                    if (secondIsLong 
                        && !isSecondShowAll)
                    {
                        secondScroll.enabled = false;
                        SecondButton.gameObject.SetActive(true);
                    }
                }
            });

            SecondButton.OnClickAsObservable().Subscribe(delegate (Unit unit)
           {
               if (isSecondShowAll)            
                {
                   // Collapsing always leaves scroll mode, so the next expand measures the list
                   // afresh.
                   secondScroll.enabled = false;
                   secondIsLong = false;
                   HideSecondAll();
               }
               else
               {
                   ShowSecondAll();
                   
                   // Read after ShowSecondAll, so the test below uses the height that call leaves
                   // on SecondRectTransform. Example: a parent 800 high and a first list 200 high
                   // leave 600. A second list 750 high enters scroll mode, while one 500 high does
                   // not.
                   float remainingHeight=parentRect.rect.height - firstRectTransform.rect.height ;

                    if (SecondRectTransform.rect.height > remainingHeight)
                    {
                        secondScroll.enabled = true;
                        secondIsLong = true;
                        // In scroll mode the button stays hidden until the scroll listener sees
                        // the list pulled past its bottom.
                        SecondButton.gameObject.SetActive(false);

                        // The visible area is clamped to the remaining height (600 in the example)
                        // and keeps its width.
                        SecondRectTransform.sizeDelta = new Vector2(SecondRectTransform.rect.width, remainingHeight);

                        var maskSize = conentSecondRectTransform.sizeDelta;

                        // The mask takes the content's sizeDelta with 60 added to y, so a content
                        // y of 750 gives a mask y of 810.
                        maskSize.y = maskSize.y + 60;

                        maskSecondRectTransform.sizeDelta = maskSize;

                    }
                    else
                    {
                        secondScroll.enabled = false;
                        secondIsLong = false ;
                    }
               }
           });

           classifStyleToggle.OnValueChangedAsObservable().Subscribe(delegate (bool ison)
           {
                if (ison)
                {
                    // The load type is set only on the transition to active; an on event while the
                    // object is already active in the hierarchy changes nothing.
                    if (!this.gameObject.activeInHierarchy)
                    {
                        this.gameObject.SetActive(true);

                        AssetsMenu.loadAssetsType = AssetsMenu.LoadAssetsType.CategoryAssets;
                    }
                }
                else
                {
                    this.gameObject.SetActive(false);
                }
           });


            secondScroll.onValueChanged.AddListener(delegate(Vector2 pos)
            {
                if (secondIsLong
                    )
                {
                    // verticalNormalizedPosition is 0 at the bottom and drops below 0 only while
                    // the content is dragged past its bottom edge. SecondButton therefore shows
                    // during that overscroll and hides at every other position.
                    if (secondScroll.verticalNormalizedPosition < 0)
                    {
                        SecondButton.gameObject.SetActive(true);
                    }
                    else
                    {
                        SecondButton.gameObject.SetActive(false);
                    }
                }
            });


        }

        // Use this for initialization
        void Start()
        {
            // The level-1 list is requested once, when the component starts.
            LoadClassif();
        }

        private void LoadClassif()
        {

            // Level 1 under id 0. The trailing 1 sits where OnInitializeItem passes a page number.
            // In the callback, OK and More fill the list, Fail and Error empty it, and any other
            // state leaves the UI untouched.
            AssetsManager.LoadCategory(EnumAssetType.Category, 1, delegate (EnumLoadState state, int count)
            {
                switch (state)
                {
                    case EnumLoadState.OK:
                    case EnumLoadState.More:
                        {
                            var datalist = AssetsManager.GetCategory(EnumAssetType.Category, 1, 0).data;

                            for (int i = 0; i < datalist.Count; i++)
                            {
                                var item = datalist[i];

                                var runModel = new RunCategoryAssetModel();
                                runModel.Model = item;
                                // Selecting a level-1 item stores its id, loads its children
                                // through SelectFirstCategory and keeps its rect as firstRect.
                                runModel.OnselectAction = delegate (AssetModel model, RectTransform rect)
                                {
                                    ConstValues.SelectedFirstCategoryId = model.GetAssetId();
                                    SelectFirstCategory(model, rect);

                                    firstRect = rect;
                                        
                                    if (isFirstShowAll)
                                    {
                                        // Until a successful load has stored positions, the
                                        // handler returns here and the expanded list stays open.
                                        if (FirstCategorylocaly == null)
                                        {
                                            return;
                                        }

                                        // Example: a rect at local y -120.0 equals a stored first
                                        // position of -120, so firstIsLast becomes true; any other
                                        // y gives false.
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

                            // The returned positions are kept so later selections can compare
                            // against their first entry.
                            FirstCategorylocaly = firstlayout.ResetChildPosition();                           
                            firstlayout.ActiveFirst();

                            // firstRect is whichever rect a selection handler last stored; this
                            // repeats the handler's firstIsLast test against the freshly built
                            // list.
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
                            // On failure the first list's content is given zero height, keeping
                            // its width, before the list is hidden.
                            conentFirstRectTransform.sizeDelta = new Vector2(conentFirstRectTransform.rect.width, 0);

                            HideFirstAll();

                            break;
                        }
                    default:
                        break;
                }
            }, 0, 1);
        }

        /// <summary>
        /// baseMolde must be a CategoryAssetModel; the as-cast yields null for anything else, and
        /// reading category_id then throws.
        /// </summary>
        public void SelectFirstCategory(AssetModel baseMolde, RectTransform rectTransform)
        {
            var molde = (baseMolde as CategoryAssetModel);
            // Captured in a local so the callback reads back the same parent id that it requested.
            int CurrentSelectCategoryId = molde.category_id;
            // Cleared before the request, so the old level-2 entries are gone even when the load
            // fails.
            Secondlayout.Clear();

            AssetsManager.LoadCategory(EnumAssetType.Category, 2, delegate (EnumLoadState state, int count)
           {
               switch (state)
               {
                   case EnumLoadState.OK:
                   case EnumLoadState.More:
                       {
                           var datalist = AssetsManager.GetCategory(EnumAssetType.Category, 2, CurrentSelectCategoryId).data;

                           foreach (var item in datalist)
                           {
                               var runModel = new RunCategoryAssetModel();
                               runModel.Model = item;
                               // Selecting a level-2 item loads its assets and keeps its rect as
                               // secondRect.
                               runModel.OnselectAction = delegate (AssetModel model, RectTransform rect)
                               {                           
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

                                       // Leaves scroll mode the same way the SecondButton collapse
                                       // path does, then hides the list.
                                       secondScroll.enabled = false;
                                       secondIsLong = false;
                                       HideSecondAll();
                                   }
                               };

                               Secondlayout.Add(runModel);
                           }

                           // The returned positions are kept for the secondIsLast test, both below
                           // and in later selections.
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
                           // On failure the second list's content is given zero height, keeping
                           // its width, before the list is hidden.
                           conentSecondRectTransform.sizeDelta = new Vector2(conentSecondRectTransform.rect.width, 0);

                           HideSecondAll();

                           break;
                       }
                   default:
                       break;
               }
           }, CurrentSelectCategoryId, 1);
        }

        /// <summary>
        /// Sets the load type before the request and stores the id in ConstValues, so
        /// OnInitializeItem requests and reads the same level-3 set.
        /// </summary>
        public void SelectSecondCategory(AssetModel baseMolde, RectTransform rectTransform)
        {
            AssetsMenu.loadAssetsType = AssetsMenu.LoadAssetsType.CategoryAssets;
            var molde = (baseMolde as CategoryAssetModel);
            ConstValues.SelectedSecondCategoryId = molde.category_id;
            AssetsManager.LoadCategory(EnumAssetType.Category, 3, delegate (EnumLoadState state, int count)
           {
               var dataList = AssetsManager.GetCategory(EnumAssetType.Category, 3, ConstValues.SelectedSecondCategoryId).data;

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
                           // At most 28 models are seeded, or fewer when the data is shorter. With
                           // 10 items the loop stops at i = 10; with 40 items only the first 28
                           // are added.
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

                           // Hooked up before ResetChildPosition, so the layout pass can call back
                           // into OnInitializeItem.
                           loopCreatGameObject.OnInitializeItem = this.OnInitializeItem;

                           loopCreatGameObject.ResetChildPosition();

                           break;
                       }
                   case EnumLoadState.Fail:
                   case EnumLoadState.Error:
                       {
                           // On failure the grid is laid out again with the settings assigned
                           // above.
                           loopCreatGameObject.ResetChildPosition();

                           break;
                       }
                   default:
                       break;
               }
           }, ConstValues.SelectedSecondCategoryId, 1);
        }

        protected override void OnInitializeItem(GameObject item, int wrapIndex, int realIndex)
        {
            // page is realIndex / 30 + 1, and the next page is requested at offset 25 while page
            // is at least LoadPageID. Example: with LoadPageID 1, realIndex 25 gives page 1,
            // requests page 2 and sets LoadPageID to 2. realIndex 55 then requests page 3.
            // Scrolling back to 25 gives 1 < 3, so nothing is repeated.
            int page = realIndex / 30 + 1;
            if ((realIndex %30 == 25) && page >= LoadPageID) 
            {
                // The callback does nothing; the items that arrive are picked up by GetCategory on
                // later calls.
                AssetsManager.LoadCategory(EnumAssetType.Category, 3, delegate (EnumLoadState state, int count)
                {
                    

                }, ConstValues.SelectedSecondCategoryId, page + 1);

                // Advanced at once rather than in the callback, so another cell at the same offset
                // does not request the page again.
                LoadPageID = page + 1;
            }


            var dataList = AssetsManager.GetCategory(EnumAssetType.Category, 3, ConstValues.SelectedSecondCategoryId).data;
            UniRxCategoryAssetModel cell;
            loopCreatGameObject.UniRxCategoryAssetModeldDictionary.TryGetValue(item.transform as RectTransform, out cell);
            // A cell whose index is past the loaded data, or whose RectTransform has no dictionary
            // entry, keeps its old model.
            if (dataList.Count > realIndex && cell != null)
            {
                // Setting Value on the ReactiveProperty notifies the cell's subscribers when the
                // model differs.
                cell.model.Value = dataList[realIndex];
            }
        }

        protected override void LongClick(AssetModel baseMolde, RectTransform rect)
        {
            var molde = baseMolde as CategoryAssetModel;
            base.LongClick(baseMolde, rect);

            // The overlay needs children named RawImage and Text; Find returns null otherwise, and
            // the GetComponent call then throws.
            var raw = LongImageRectTransform.Find("RawImage").GetComponent<RawImage>();
            var text = LongImageRectTransform.Find("Text").GetComponent<Text>();


            // Every long press resets the overlay to the not-selected colors and label.
            raw.color = longClickNoSelectColor;
            text.text = "点击收藏";
            text.color = longClickNoSelectColor;

            // Each long press subscribes anew and stores the subscription in LongImageClick.
            LongImageClick = LongImage.OnPointerClickAsObservable().Subscribe(delegate (PointerEventData _)
            {
                // Signed out, nothing can be collected, so the offer is left as it is.
                if (!UserServices.IsLogin)
                {
                    return;
                }
                // If the personal menu is absent or its collection is not initialized, the user's
                // collection is loaded first and the item is collected inside that callback, with
                // the result ignored. Otherwise the item is collected directly and the menu is
                // told on success.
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
                // The overlay switches to the selected colors and label right away, without
                // waiting for UserCollectMaterial's result.
                raw.color = longClickSelectColor;
                text.text = "已收藏";
                text.color = longClickSelectColor;

                // The overlay closes half a second after the click.
                Observable.Timer(TimeSpan.FromSeconds(0.5)).Subscribe(delegate (long timer)
               {
                   LongImageRectTransform.gameObject.SetActive(false);
               });

            });

            // A blank click closes the overlay without collecting.
            LongImageBlankClick = LongImage.OnPointerBlankClickAsObservable().Subscribe(delegate (Unit _)
            {
                LongImageRectTransform.gameObject.SetActive(false);
            });
        }
    }
}
