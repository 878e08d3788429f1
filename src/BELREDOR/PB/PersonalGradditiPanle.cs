/*
 * Drives the personal tab of a picture-book editor: a paged, recycled grid of the user's uploaded
 * doodle materials that can be dragged or clicked onto the canvas, long-pressed to delete, and
 * extended with new uploads. Awake wires the tab toggles and the login gate. Start loads page one
 * into the shared list UserGraffitiMaterials. OnInitializeItem fills recycled cells from that list
 * and fetches further pages while scrolling. AddItem and the delete paths keep that list, the
 * Count total and the grid in step, but only after the server replies. Thumbnails come from a URL
 * or, for items added locally, from TextureDic.
 */
using BELREDOR.Dialogue;
using BELREDOR.Misc;
using BELREDOR.Net;
using BELREDOR.Net.Http;
using BELREDOR.Net.Json;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Service;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BELREDOR.PB
{
    public class PersonalGradditiPanle : MonoBehaviour
    {
        #region FirstStye
        [Header("FirstStye")]
        [SerializeField]
        private Toggle personalStyleToggle;
        [SerializeField]
        private List<Toggle> NotpersonalToggle;
        [SerializeField]
        private List<Toggle> personalBtnList;
        [SerializeField]
        LLoopCreatGameObject loopCreatGameObject;
        [SerializeField]
        GameObject personaGameObject;
        [SerializeField]
        protected GameObject LongImageProfable;
        [SerializeField]
        protected Color longClickSelectColor;
        [SerializeField]
        MiddleManage middManage;
        /// <summary>
        /// Highest page number already requested; OnInitializeItem compares against it so each page
        /// is requested once while scrolling forward.
        /// </summary>
        private int LoadPageID = 1;
        /// <summary>
        /// Set once the first page has been fetched; later InitGradditi calls rebuild the grid from
        /// the cached list instead of refetching.
        /// </summary>
        private bool isInit = false;
        List<UserUploadModel> UserGraffitiMaterials = new List<UserUploadModel>();
        [SerializeField]
        Color selectColor, NotSelectColor;
        /// <summary>
        /// Textures of doodles added in this session, keyed by the generated id that stands in
        /// their thum_url.
        /// </summary>
        Dictionary<string, Texture2D> TextureDic = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Total material count reported by the server, used as the grid's maxIndex and adjusted by
        /// one on each upload or delete.
        /// </summary>
        private int Count;
        private ScrollRect mScroll;
        /// <summary>
        /// Resolved lazily from the grid's parent, so the serialized grid must sit directly under a
        /// ScrollRect.
        /// </summary>
        protected ScrollRect MScroll {
            get {
                if (mScroll==null)
                {
                    mScroll = loopCreatGameObject.transform.parent.GetComponent<ScrollRect>();
                }
                return mScroll;
            }
        }
        private void Awake()
        {
            
            // Turning the personal style on shows the personal panel only for a logged-in user;
            // otherwise it waits for the login result through OnOpenLogin and opens the code login
            // dialogue.
            personalStyleToggle.OnValueChangedAsObservable().Subscribe(delegate (bool ison)
            {
                if (ison)
                {
                    if (!personaGameObject.activeInHierarchy)
                    {
                        if (UserServices.IsLogin)
                        {
                            personaGameObject.SetActive(true);
                        }
                        else
                        {
                            UserServices.OnUserChanged += OnOpenLogin;
                            LoginDialogue login = (LoginDialogue)DialogueManager.Instance.GetDialogue(EnumDialogue.Login);
                            login.CodeLogin();
                        }

                    }
                }
                else
                {
                    personaGameObject.SetActive(false);
                }
            });
            // Each tab recolours its own label text; IndexOf looks the toggle up again, so the
            // list must not hold the same toggle twice.
            foreach (var toggle in personalBtnList)
            {
                toggle.OnValueChangedAsObservable().Subscribe(delegate (bool ison)
                {
                    RectTransform rect = personalBtnList[personalBtnList.IndexOf(toggle)].transform as RectTransform;
                    if (ison)
                    {
                        rect.GetComponentInChildren<Text>().color = selectColor;
                    }
                    else
                    {
                        rect.GetComponentInChildren<Text>().color = NotSelectColor;
                    }
                });
            }
            // The second tab owns this panel: it switches the asset loader to graffiti materials
            // and shows or hides this GameObject.
            personalBtnList[1].OnValueChangedAsObservable().Subscribe(delegate (bool ison)
            {
                if (ison)
                {
                    AssetsMenu.loadAssetsType = AssetsMenu.LoadAssetsType.GraffitiMaterial;
                    gameObject.SetActive(true);
                }
                else
                {
                    gameObject.SetActive(false);
                }
            });
            // Selects the first tab after a 0.2 s delay rather than at once, leaving the toggle
            // group and other panels time to initialise.
            Observable.Timer(TimeSpan.FromSeconds(0.2)).Subscribe(delegate (long _)
            {
                personalBtnList[0].isOn = true;
            });
        }
        void OnOpenLogin(bool isLogin)
        {
            // Unsubscribes first so one login attempt triggers this handler once, whether it
            // succeeded or was cancelled.
            UserServices.OnUserChanged -= OnOpenLogin;
            if (isLogin)
            {
                personaGameObject.SetActive(true);
            }
            else
            {
                Debug.LogWarning("取消登录，或者登录失败");
            }
        }

        void Start()
        {
            InitGradditi();
        }
        /// <summary>
        /// A recycled cell may have moved on to another model before the download returns, so both
        /// callbacks check Shows(rect, model) and drop stale results.
        /// </summary>
        protected void ShowUI(AssetModel model, RectTransform rect)
        {       
            if (model == null) { 
                return;  
            }
          
            if (NetUtil.CheckURLValid(model.thum_url))
            {
                HttpHelper.LoadTexture(model.thum_url, delegate (Texture2D tex)
                {
                    if (!loopCreatGameObject.Shows(rect, model))
                    {
                        return;
                    }
                    rect.Find("Picture").GetComponent<RawImage>().texture = tex;
                    rect.Find("Picture").GetComponent<RawImage>().SetNativeSize();
                    // Named items keep the prefab's layout with a caption; unnamed ones get their
                    // picture centred at 180×180.
                    if (!string.IsNullOrEmpty(model.name))
                    {
                        rect.Find("Name").GetComponent<Text>().text = model.name;
                    }
                    else
                    {
                        rect.Find("Picture").GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
                        rect.Find("Picture").GetComponent<RectTransform>().sizeDelta = new Vector2(180, 180);
                        rect.Find("Picture").GetComponent<RectTransform>().localPosition = Vector2.zero;
                    }
                }, delegate (string err)
                {
                    Debug.LogWarning("图片加载失败！");
                    if (!loopCreatGameObject.Shows(rect, model))
                    {
                        return;
                    }
                    rect.Find("Picture").GetComponent<RawImage>().texture = ConstValues.DefaultTexture;
                });
            }
            else {
                // A thumb_url that fails the URL check is treated as a TextureDic key, which is
                // how locally added doodles are shown.
                ShowUI(TextureDic[model.thum_url], rect);
            }
        }


        protected void ShowUI(string path, RectTransform rect)
        {
            // LoadImage resizes the texture to the decoded image, so the 100×100 size only serves
            // as a placeholder.
            Texture2D t2d = new Texture2D(100, 100);
            t2d.LoadImage(File.ReadAllBytes(path));
            t2d.Apply();
            ShowUI(t2d, rect);
        }


        protected void ShowUI(Texture2D t2d, RectTransform rect) {
            rect.Find("Picture").GetComponent<RawImage>().texture = t2d;
            rect.Find("Picture").GetComponent<RawImage>().SetNativeSize();

            // Centres the picture and fixes it to 180×180 in the cell, whatever size SetNativeSize
            // gave it.
            rect.Find("Picture").GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
            rect.Find("Picture").GetComponent<RectTransform>().sizeDelta = new Vector2(180, 180);
            rect.Find("Picture").GetComponent<RectTransform>().localPosition = Vector2.zero;

        }

        

        protected void LongClick( AssetModel baseMolde,RectTransform rect)
        {       
            // One delete overlay is shared through LThreeLevelMenu's static fields: it is created
            // from the prefab on the first long press and only re-shown later.
            if (LThreeLevelMenu.LongImage == null)
            {
                var longGameObject = GameObject.Instantiate(LongImageProfable, rect);
                LThreeLevelMenu.LongImage = longGameObject.GetComponent<RawImage>();
                LThreeLevelMenu.LongImageRectTransform = longGameObject.GetComponent<RectTransform>();
            }
            else
            {
                LThreeLevelMenu.LongImageRectTransform.gameObject.SetActive(true);
            }
            // Parenting to the pressed item and zeroing both offsets pins the overlay's edges to
            // its anchors inside that item. Re-parenting to the grid keeps its world position, and
            // SetAsLastSibling draws it above the other cells.
            LThreeLevelMenu.LongImageRectTransform.SetParent(rect);
            LThreeLevelMenu.LongImageRectTransform.offsetMax = new Vector2(LThreeLevelMenu.LongImageRectTransform.offsetMax.x, 0);
            LThreeLevelMenu.LongImageRectTransform.offsetMax = new Vector2(0, LThreeLevelMenu.LongImageRectTransform.offsetMax.y);
            LThreeLevelMenu.LongImageRectTransform.offsetMin = new Vector2(LThreeLevelMenu.LongImageRectTransform.offsetMin.x, 0);
            LThreeLevelMenu.LongImageRectTransform.offsetMin = new Vector2(0, LThreeLevelMenu.LongImageRectTransform.offsetMin.y);
            LThreeLevelMenu.LongImageRectTransform.SetParent(loopCreatGameObject.transform);
            LThreeLevelMenu.LongImageRectTransform.SetAsLastSibling();
            // The long-pressed model is expected to be a UserUploadModel, since the delete call
            // needs its material_id.
            UserUploadModel molde = baseMolde as UserUploadModel;
            var longImage = LThreeLevelMenu.LongImageRectTransform.Find("RawImage").GetComponent<RawImage>();
            var TipText = LThreeLevelMenu.LongImageRectTransform.Find("Text").GetComponent<Text>();
            longImage.color = longClickSelectColor;
            TipText.text = "点击删除";
            // Clicking the overlay hides and detaches it before deleting; local list, Count and
            // grid are only changed when the server reports success. The subscriptions of the
            // previous long press on the shared overlay go first.
            LThreeLevelMenu.LongImageClick?.Dispose();
            LThreeLevelMenu.LongImageBlankClick?.Dispose();
            LThreeLevelMenu.LongImageClick = LThreeLevelMenu.LongImage.OnPointerClickAsObservable().Subscribe(delegate (PointerEventData _)
            {
                LThreeLevelMenu.LongImageRectTransform.gameObject.SetActive(false);
                LThreeLevelMenu.LongImageRectTransform.SetParent(null);
                AssetsManager.DeleteUserMaterial(molde.material_id, (bool isSucess) => {
                    if (isSucess)
                    {
                        UserGraffitiMaterials.Remove(molde);
                        Count--;
                        loopCreatGameObject.DeletItem(rect);
                    }
                }, 2);
            }).AddTo(rect);
            // Tapping outside the overlay only hides it; the item stays in place and is
            // re-activated if it still exists.
            LThreeLevelMenu.LongImageBlankClick = LThreeLevelMenu.LongImage.OnPointerBlankClickAsObservable().Subscribe(delegate (Unit _)
            {
                LThreeLevelMenu.LongImageRectTransform.gameObject.SetActive(false);
                if (rect != null)
                {
                    rect.gameObject.SetActive(true);
                }
            }).AddTo(rect);
        }
        private void Load()
        {
            // Seeds the grid with at most 28 models (7 rows of 4 columns); cells beyond those are
            // filled later by OnInitializeItem from UserGraffitiMaterials.
            List<UserUploadModel> UserGraffitiMaterialsTemp = UserGraffitiMaterials;
            LoadPageID = 1;
            loopCreatGameObject.arrangeType = GridAndLoop.ArrangeType.Vertical;
            // maxIndex uses the server total, not the cached list length, so the grid can scroll
            // past the loaded page and trigger further fetches.
            loopCreatGameObject.maxIndex = Count;
            loopCreatGameObject.ConstraintCount = 4;

            for (int i = 0; i < 28; i++)
            {
                if (i >= UserGraffitiMaterialsTemp.Count)
                {
                    break;
                }
                RunCategoryAssetModel msgCategoryAssetModel = new RunCategoryAssetModel();
                msgCategoryAssetModel.Model = UserGraffitiMaterialsTemp[i];
                msgCategoryAssetModel.ShowUI = delegate (AssetModel model, RectTransform rect)
                {
                    ShowUI(model, rect);
                };
                msgCategoryAssetModel.EeventTriggter = delegate (IReactiveProperty<AssetModel> baseModel, UIBehaviour comment)
                {
                    EeventTriggter(baseModel, comment);
                };
                loopCreatGameObject.RunModelList.Add(msgCategoryAssetModel);
            }
            loopCreatGameObject.OnInitializeItem = OnInitializeItem;
            loopCreatGameObject.ResetChildPosition();
        }
        private void InitGradditi()
        {

            if (UserServices.IsLogin)
            {
                if (!isInit)
                {
                    isInit = true;
                    // Requests page 1; the callback replaces the local list with the manager's
                    // data and records the total before building the grid.
                    AssetsManager.LoadUserGraffitiMaterial(UserServices.UserId, delegate (EnumLoadState state, int count)
                    {
                        UserGraffitiMaterials.Clear();    
                        Debug.Log("加载了" + AssetsManager.UserGraffitiMaterials.data.Count);
                        UserGraffitiMaterials.AddRange(AssetsManager.UserGraffitiMaterials.data);     
                        Count = count;
                        Load();
                    }, 1);
                }
                else
                {
                    Load();
                }
            }

        }
        protected void OnInitializeItem(GameObject item, int wrapIndex, int realIndex)
        {
            // Pages hold 30 items. Reaching the 25th index of a page fetches the next one once.
            // For example, realIndex 25 gives page 1, so page 2 is requested and LoadPageID
            // becomes 2; realIndex 55 then requests page 3.
            int mPageID = realIndex / 30 + 1;
            if (realIndex % 30 == 30 - 5 && mPageID >= LoadPageID)
            {     
                AssetsManager.LoadUserGraffitiMaterial(UserServices.UserId, delegate (EnumLoadState state, int count)
                {
                    // Each fetched page replaces the local list with the manager's accumulated
                    // data rather than appending to it.
                    UserGraffitiMaterials.Clear();
                    UserGraffitiMaterials.AddRange(AssetsManager.UserGraffitiMaterials.data);
                }, mPageID+1);
                LoadPageID = mPageID+1;
            }
            // A cell is only rebound when its model holder exists and the list already reaches
            // realIndex; otherwise it keeps its previous content until a later refresh.
            UniRxCategoryAssetModel model;
            loopCreatGameObject.UniRxCategoryAssetModeldDictionary.TryGetValue(item.transform as RectTransform, out model);
            if (UserGraffitiMaterials.Count> realIndex && model != null)
            {
                model.model.Value = UserGraffitiMaterials[realIndex];
            }
        }

        /// <summary>
        /// 外部调用在this gameobject active之后调用 
        /// </summary>
        public IEnumerator OpenPerson(MyPersonType type)
        {
            // Waits to the end of the frame because callers start this right after activating the
            // GameObject, as the note above says.
            yield return new WaitForEndOfFrame();
            middManage.OnOpenMenu();
            Toggle targetType = null;
            switch (type)
            {
                case MyPersonType.MyCollection:
                    {
                        targetType = personalBtnList[0];
                        break;
                    }
                case MyPersonType.MyGraffiti:
                    {
                        targetType = personalBtnList[1];
                        break;
                    }
                case MyPersonType.MyPhoto:
                    {
                        targetType = personalBtnList[2];
                        break;
                    }
                default:
                    break;
            }
            // Other tabs are switched off first. The personal style and the requested tab turn on
            // 0.2 s later, after the first-tab default scheduled in Awake.
            foreach (Toggle item in NotpersonalToggle)
            {
                item.isOn = false;
            }
            Observable.Timer(TimeSpan.FromSeconds(0.2)).Subscribe(delegate (long _)
            {
                personalStyleToggle.isOn = true;
                targetType.isOn = true;
            });

        }
       
        public void AddItem(Texture2D t2d)
        {
            // Encodes the texture to PNG and uploads it off the main thread. The returned URL is
            // registered with the asset service; the thumbnail comes from the in-memory texture
            // under a generated id.
            OssServices.RxPutObjectFromBytesInThread(ImageConversion.EncodeToPNG(t2d), ".png").Subscribe(delegate (string imgUrl) {

                string id = ConstValues.GenerateID();
                TextureDic.Add(id, t2d);
                UserUploadModel newItem = new UserUploadModel();
                newItem.url = imgUrl;
                newItem.thum_url = id;
                // The new doodle goes to the front of the list to match its grid position at index
                // 0.
                UserGraffitiMaterials.Insert(0, newItem);
                if (!isInit)
                {
                    // With no page loaded yet, page 1 is fetched first and appended behind the new
                    // entry, then the upload is registered. The grid itself is built later by
                    // InitGradditi.
                    AssetsManager.LoadUserGraffitiMaterial(UserServices.UserId, delegate (EnumLoadState state, int count) {
                        Count = count;
                        isInit = true;
                        UserGraffitiMaterials.AddRange(AssetsManager.UserGraffitiMaterials.data);
                        AssetsManager.UserUploadGraffitiMaterial(imgUrl, delegate (int code, string msg) {
                            if (code == 0)
                            {
                                // Copies the id from the first entry of the manager's list,
                                // expecting the server to return the newest upload first.
                                UserGraffitiMaterials[0].material_id = AssetsManager.UserGraffitiMaterials.data[0].material_id;
                                Count++;
                            }
                            else
                            {
                                UserGraffitiMaterials.Remove(newItem);
                                DialogueManager.Instance.OpenDialogue(EnumDialogue.ShowError, null);
                                DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, -1, "图片上传失败:" + msg);
                            }
                        });

                    }, 1);
                }
                else
                {
                    // When the grid already exists, the cell is inserted at index 0 at once and
                    // removed again if registration fails.
                    RunCategoryAssetModel msgCategoryAssetModel = new RunCategoryAssetModel();           
                    msgCategoryAssetModel.Model = newItem;
                    msgCategoryAssetModel.EeventTriggter = delegate (IReactiveProperty<AssetModel> baseModel, UIBehaviour comment)
                    {
                        EeventTriggter(baseModel, comment);
                    };
                    msgCategoryAssetModel.ShowUI = delegate (AssetModel model,RectTransform rect)
                    {
                        ShowUI(model, rect);
                    };
                    RectTransform rect = loopCreatGameObject.AddItem(msgCategoryAssetModel, 0);
                    AssetsManager.UserUploadGraffitiMaterial(imgUrl, delegate (int code, string msg) {
                        if (code == 0)
                        {
                            UserGraffitiMaterials[0].material_id = AssetsManager.UserGraffitiMaterials.data[0].material_id;
                        }
                        else
                        {
                            // A doodle the server did not keep goes, with the error shown.
                            loopCreatGameObject.DeletItem(rect);
                            UserGraffitiMaterials.Remove(newItem);
                            DialogueManager.Instance.OpenDialogue(EnumDialogue.ShowError, null);
                            DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, -1, "图片上传失败:" + msg);
                        }
                    });
                }
            }, delegate (Exception error)
            {
                DialogueManager.Instance.OpenDialogue(EnumDialogue.ShowError, null);                
                DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, -1, "图片上传失败:" + error.Message);
            });
        }
        private void EeventTriggter(IReactiveProperty<AssetModel> baseModel, UIBehaviour comment)
        {
            RawImage image = comment.GetComponent<RawImage>();
            // Three gestures per cell are told apart from vertical scrolling of MScroll. A drag
            // creates a floating icon through LThreeLevelMenu.CreatGame and returns it to the
            // IconPool when done. Dropping adds the element at the pointer with the cell's
            // texture. Subscriptions end with the cell's GameObject.
            LUnRXTrigger.OnHorizontalDragAddVerticalSlideDragAsObservable(comment, MScroll, LThreeLevelMenu.CreatGame, delegate (RectTransform target)
            {
                SingletonNotMono<IconPool>.Instance.Release(target.gameObject);
            }).Subscribe(delegate (PointerEventData data)
            {
                SingletonNotMono<LElementManage>.Instance.AddElement(baseModel.Value, data.position, image.transform.Find("Picture").GetComponent<RawImage>().texture, delegate (string err)
                {
                    // When the element cannot be added, a two-button box shows the error text; the
                    // first button deletes the material on the server and then drops it from the
                    // grid, list and count.
                    SingletonNotMono<LElementManage>.Instance.MessBoxErrorTwo(delegate ()
                        {
                            UserUploadModel molde = baseModel.Value as UserUploadModel;
                            
                            AssetsManager.DeleteUserMaterial(molde.material_id, (bool isSucess) => {
                                if (isSucess)
                                {
                                    loopCreatGameObject.DeletItem(comment.GetComponent<RectTransform>());
                                    UserGraffitiMaterials.Remove(molde);
                                    Count--;
                                }
                            }, 2);
                        },
                         delegate ()
                         {

                         }, new string[] { err, "删除", "取消" }
                        );

                });
            }).AddTo(comment);
            LUnRXTrigger.OnHorizontalDragAddVerticalSlideClickAsObservable(comment).Subscribe(delegate (PointerEventData data)
            {
                // Integer Random.Range excludes its maximum, so on a 1920×1080 screen the element
                // lands at x in [860, 1060) and y in [440, 640).
                float x = UnityEngine.Random.Range(Screen.width / 2 - 100, Screen.width / 2 + 100);
                float y = UnityEngine.Random.Range(Screen.height / 2 - 100, Screen.height / 2 + 100);
                Vector2 vec2 = new Vector2(x, y);
                SingletonNotMono<LElementManage>.Instance.AddElement(baseModel.Value, vec2, image.transform.Find("Picture").GetComponent<RawImage>().texture, delegate (string err)
                {
                    SingletonNotMono<LElementManage>.Instance.MessBoxErrorTwo(delegate ()
                        {
                            UserUploadModel molde = baseModel.Value as UserUploadModel;
                         
                            AssetsManager.DeleteUserMaterial(molde.material_id, (bool isSucess) => {
                                if (isSucess)
                                {
                                    loopCreatGameObject.DeletItem(comment.GetComponent<RectTransform>());
                                    UserGraffitiMaterials.Remove(molde);
                                    Count--;
                                }
                            },2);
                        },
                         delegate ()
                         {

                         }, new string[] { err, "删除", "取消" }
                        );

                });
            }).AddTo(comment);
            // A long press opens the shared delete overlay on this cell. This subscription is tied
            // to the RawImage's GameObject.
            LUnRXTrigger.OnHorizontalDragAddVerticalSlideLongClickAsObservable(comment).Subscribe(delegate (PointerEventData data)
            {
                LongClick(baseModel.Value, comment.GetComponent<RectTransform>());
            }).AddTo(image);
        }
        #endregion
    }
}
