/*
 * Shows the signed-in user's uploaded photos in a recycling four-column grid, and lets new ones be
 * added from the album or the camera. InitPhotosAssets fetches page 1. Load seeds the grid with up
 * to 28 entries. OnInitializeItem fills recycled cells from UserGraffitiMaterials and fetches
 * later pages of 30. A new photo goes in at index 0 of both the grid and the list, is drawn from a
 * local texture kept in TextureDic, is uploaded, and is then registered with AssetsManager.
 * EeventTriggter gives each cell drag, click and long-press gestures that place the photo as an
 * element or hand it to the delete and edit menu.
 */
using BELREDOR.Dialogue;
using BELREDOR.Misc;
using BELREDOR.Net;
using BELREDOR.Net.Http;
using BELREDOR.Net.Json;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace BELREDOR.PB
{
    public class PersonalMyPhotosPanle : MonoBehaviour
    {
        /// <summary>
        /// Looked up once, on first use, from the parent of the grid's transform; the drag gesture
        /// in EeventTriggter receives it.
        /// </summary>
        protected ScrollRect MScroll
        {
            get
            {
                if (mScroll == null)
                {
                    mScroll = loopCreatGameObject.transform.parent.GetComponent<ScrollRect>();
                }
                return mScroll;
            }
        }

        //数据存储
        private Dictionary<string, Texture2D> TextureDic = new Dictionary<string, Texture2D>();
        //用户上传图片
        private List<UserUploadModel> UserGraffitiMaterials = new List<UserUploadModel>();

        [Header("FirstStye")]
        //我的图片按钮
        [SerializeField]
        private RectTransform selecTransform;//用来记录当前选中的位置
        [SerializeField]
        private Toggle myPhoToggle;
        private bool themeStyleIsOpen;
        [SerializeField]
        private LLoopCreatGameObject loopCreatGameObject;
        [SerializeField]
        private GameObject LongImageProfable;
        [SerializeField]
        private RectTransform userUploadingIcon;

        private ScrollRect mScroll;
        private GameObject lonGameObject;
        private RectTransform LongImageRectTransform;
        private RawImage LongImage;
        /// <summary>
        /// Highest page number already requested; Load resets it to 1, so prefetching starts over.
        /// </summary>
        private int LoadPageID = 1;
        /// <summary>
        /// Total reported by the first load; it becomes the grid's maxIndex and can exceed the list
        /// length until later pages arrive.
        /// </summary>
        private int Count;//总共加载了多少图片

        private void Awake()
        {
            // Subscribed once in Awake and not tied to this panel, so it still fires while the
            // panel is inactive; on shows the panel and selects photo assets in AssetsMenu, off
            // hides it.
            myPhoToggle.OnValueChangedAsObservable().Subscribe((bool ison) =>
            {
                if (ison)
                {
                    gameObject.SetActive(true);
                    AssetsMenu.loadAssetsType = AssetsMenu.LoadAssetsType.PhotosAssets;
                }
                else
                {
                    gameObject.SetActive(false);
                }
            });
        }
        private void Start()
        {
            InitPhotosAssets();
        }
        //显示视图
        protected void ShowUI(AssetModel model, RectTransform rect)
        {
            // Entries without a thumbnail key are skipped, leaving whatever the recycled cell
            // showed before.
            if (model == null || string.IsNullOrEmpty(model.thum_url))
            {
                return;
            }

            if (model != null)
            {
                // A thum_url that is not a valid URL is taken as a TextureDic key made by an
                // AddItem; a key not in the dictionary throws.
                if (NetUtil.CheckURLValid(model.thum_url))
                {
                    HttpHelper.LoadTexture(model.thum_url, (Texture2D tex) =>
                    {
                        // The check runs once the download completes, and a false result from
                        // Shows leaves the cell unchanged.
                        if (!loopCreatGameObject.Shows(rect, model))
                        {
                            return;
                        }
                        rect.Find("Picture").GetComponent<RawImage>().texture = tex;
                        rect.Find("Picture").GetComponent<RawImage>().SetNativeSize();
                        // Named entries keep the texture's native size and show the name; unnamed
                        // ones are fitted into a centred 180 by 180 box.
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

                    },
                    (string err) =>
                    {
                        Debug.LogWarning("图片加载失败！" + err);
                        if (!loopCreatGameObject.Shows(rect, model))
                        {
                            return;
                        }
                        // A failed download still shows ConstValues.DefaultTexture, but only if
                        // Shows accepts the cell and model.
                        rect.Find("Picture").GetComponent<RawImage>().texture = ConstValues.DefaultTexture;
                    });
                }
                else
                {
                    ShowUI(TextureDic[model.thum_url], rect);
                }
            }
        }

        /// <summary>
        /// path is a local file. LoadImage resizes the 100 by 100 placeholder to the decoded image,
        /// and a missing file throws from File.ReadAllBytes.
        /// </summary>
        protected void ShowUI(string path, RectTransform rect)
        {
            Texture2D tex = new Texture2D(100, 100);
            tex.LoadImage(System.IO.File.ReadAllBytes(path));
            tex.Apply();
            ShowUI(tex,rect);
        }

        /// <summary>
        /// SetNativeSize runs first, but the pivot, size and position set after it leave the
        /// picture centred at 180 by 180.
        /// </summary>
        protected void ShowUI(Texture2D t2d,RectTransform rect)
        {
            rect.Find("Picture").GetComponent<RawImage>().texture = t2d;
            rect.Find("Picture").GetComponent<RawImage>().SetNativeSize();
            rect.Find("Picture").GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
            rect.Find("Picture").GetComponent<RectTransform>().sizeDelta = new Vector2(180, 180);
            rect.Find("Picture").GetComponent<RectTransform>().localPosition = Vector2.zero;
        }

        /// <summary>
        /// Each handler unsubscribes itself before acting, so each runs at most once per LongClick.
        /// </summary>
        private void Instance_deleteAction(RectTransform rect, AssetModel asset)
        {
            LLongGameObject.Instance.deleteAction -= Instance_deleteAction;
            UserUploadModel model = asset as UserUploadModel;
            // The cell and list entry go once the server has deleted the photo; a failed delete
            // keeps it here.
            AssetsManager.DeleteUserMaterial(model.material_id, (bool isSucess) =>
            {
                if (isSucess)
                {
                    loopCreatGameObject.DeletItem(rect);
                    UserGraffitiMaterials.Remove(model);
                }
            }, 1);
        }

        private void Instance_modifyAction(RectTransform rect, AssetModel asset)
        {
            LLongGameObject.Instance.modifyAction -= Instance_modifyAction;
            Singleton<LMainSceenManage>.Instance.ClipperAddNoose(asset);
        }

        /// <summary>
        /// Both handlers are removed before being added, so repeated long presses never stack
        /// duplicate subscriptions on the shared LLongGameObject; SetPostion then receives this
        /// cell and model.
        /// </summary>
        protected void LongClick(AssetModel baseMolde, RectTransform rect)
        {
            LLongGameObject.Instance.deleteAction -= Instance_deleteAction;
            LLongGameObject.Instance.modifyAction -= Instance_modifyAction;

            LLongGameObject.Instance.deleteAction += Instance_deleteAction;
            LLongGameObject.Instance.modifyAction += Instance_modifyAction;
            LLongGameObject.Instance.SetPostion(rect, baseMolde);
        }

        /// <summary>
        /// Used when the texture is already in memory. The PNG bytes go to OSS first, and the
        /// returned URL is registered with AssetsManager, while the cell shows the texture from
        /// TextureDic under a generated ID.
        /// </summary>
        public void AddItem(Texture2D t2d, int index)
        {
            string url = OssServices.PutObjectFromBytes(t2d.EncodeToPNG(), ".png");
            string id = ConstValues.GenerateID();
            TextureDic.Add(id, t2d);
            UserUploadModel tempUpload = new UserUploadModel();
            tempUpload.url = url;
            tempUpload.thum_url = id;

            RunCategoryAssetModel modle = new RunCategoryAssetModel();
            modle.Model = tempUpload;
            modle.ShowUI = ShowUI;
            modle.EeventTriggter = EeventTriggter;

            loopCreatGameObject.AddItem(modle, 0);
            UserGraffitiMaterials.Insert(index, tempUpload);
            AssetsManager.UserUploadMaterial(url, (bool isSucess) =>
            {
                if (isSucess)
                {
                    // On success, the new material's ID is read from the manager's first data
                    // entry and given to the list's first model, which is this photo when index is
                    // 0.
                    UserGraffitiMaterials[0].material_id = AssetsManager.UserUploadMaterials.data[0].material_id;
                }
            }, 3);
        }

        /// <summary>
        /// 获取相册图片信息
        /// </summary>
        private void Load()
        {
            // The same list, not a copy.
            List<UserUploadModel> tempUseGraffitiMaterails = UserGraffitiMaterials;

            LoadPageID = 1;

            // The grid is given the server total as maxIndex and 4 columns, but at most 28
            // starting models; cells past those are filled through OnInitializeItem.
            loopCreatGameObject.arrangeType = GridAndLoop.ArrangeType.Vertical;
            loopCreatGameObject.maxIndex = Count;
            loopCreatGameObject.ConstraintCount = 4;
            for (int i = 0; i < 28; i++)
            {
                if (i >= tempUseGraffitiMaterails.Count)
                {
                    break;
                }
                RunCategoryAssetModel modle = new RunCategoryAssetModel();
                modle.Model = tempUseGraffitiMaterails[i];
                modle.ShowUI = ShowUI;
                modle.EeventTriggter = EeventTriggter;
                loopCreatGameObject.RunModelList.Add(modle);
            }

            loopCreatGameObject.OnInitializeItem = OnInitializeItem;
            loopCreatGameObject.ResetChildPosition();
        }
        /// <summary>
        /// 初始化相簿图片素材资源
        /// </summary>
        public void InitPhotosAssets()
        {
            // With no signed-in user, nothing is fetched and the grid stays empty.
            if (UserServices.IsLogin)
            {
                AssetsManager.LoadUserUploadMaterial(UserServices.UserId,
                (EnumLoadState state, int count) =>
                {
                    // The page-1 reply replaces the list and Count, and then Load rebuilds the
                    // grid from them.
                    UserGraffitiMaterials.Clear();
                    UserGraffitiMaterials.AddRange(AssetsManager.UserUploadMaterials.data);
                    Count = count;
                    Load();
                }, 1);
            }
        }

        //Onitem
        protected void OnInitializeItem(GameObject item, int wrapIndex, int realIndex)
        {
            // Pages hold 30 items: realIndex 0 to 29 is page 1 and 30 to 59 is page 2. So
            // realIndex 55 has page 2 and, once LoadPageID is 2, requests page 3.
            int page = realIndex / 30 + 1;//需要加载的具体页数
            // Reaching index 25 of a page fetches the next one early; at realIndex 25, page is 1
            // and page 2 is requested, then LoadPageID becomes 2 so it is not asked for again.
            if (realIndex % 30 == 25 && page >= LoadPageID)
            {
                // The reply replaces the list with the manager's data rather than appending the
                // new page; LoadPageID is raised right after the request is made.
                AssetsManager.LoadUserUploadMaterial(UserServices.UserId, (EnumLoadState state, int count) =>
                {
                    UserGraffitiMaterials.Clear();
                    UserGraffitiMaterials.AddRange(AssetsManager.UserUploadMaterials.data);
                }, page + 1);
                 LoadPageID = page + 1;
            }

            // The reactive model bound to this recycled cell is looked up by its RectTransform;
            // setting its Value hands the cell the photo at realIndex.
            loopCreatGameObject.UniRxCategoryAssetModeldDictionary.TryGetValue(item.transform as RectTransform, out UniRxCategoryAssetModel model);
            
            // An index beyond the loaded list, or a cell with no bound model, leaves the cell as
            // it was.
            if (UserGraffitiMaterials.Count > realIndex && model !=null)
            {
                model.model.Value = UserGraffitiMaterials[realIndex];
            }
        }

        //添加图片时附属视图
        protected void ShowAddItemUI(AssetModel model, RectTransform rect)
        {
            // The single uploading overlay is moved into the cell with every offset set to 0, so
            // it spans its anchors there; as there is one overlay, only one cell shows it at a
            // time.
            if (rect != null)
            {
                userUploadingIcon.gameObject.SetActive(true);
                userUploadingIcon.SetParent(rect);
                userUploadingIcon.offsetMax = new Vector2(userUploadingIcon.offsetMax.x, 0);
                userUploadingIcon.offsetMax = new Vector2(0, userUploadingIcon.offsetMax.y);
                userUploadingIcon.offsetMin = new Vector2(userUploadingIcon.offsetMin.x, 0);
                userUploadingIcon.offsetMin = new Vector2(0, userUploadingIcon.offsetMin.y);
            }
        }
        //添加图片
        public void AddItem(string url)
        {
            // url is a local file path, since ShowUI(string, RectTransform) reads it from disk;
            // null or empty is ignored.
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            UserUploadModel tempUpload = new UserUploadModel();
            // The empty model goes in before the upload, so the list and the grid both gain the
            // entry at index 0.
            UserGraffitiMaterials.Insert(0, tempUpload);

            RunCategoryAssetModel modle = new RunCategoryAssetModel();
            modle.Model = tempUpload;
            // The cell starts with ShowAddItemUI as its drawer and is switched to ShowUI after the
            // local picture is drawn.
            modle.ShowUI = ShowAddItemUI;
            modle.EeventTriggter = EeventTriggter;

            RectTransform rect = loopCreatGameObject.AddItem(modle, 0);
            // The local file is shown at once, before the upload finishes, and kept under a
            // generated key, as AddItem(Texture2D, int) does, so the cell draws it again through
            // ShowUI when it is recycled.
            ShowUI(url, rect);
            modle.ShowUI = ShowUI;
            tempUpload.thum_url = ConstValues.GenerateID();
            // The texture stored is read back from the cell's Picture, where ShowUI just put it.
            TextureDic.Add(tempUpload.thum_url, (Texture2D)rect.Find("Picture").GetComponent<RawImage>().texture);

            // The file upload runs through Rx; its emitted URL is then registered with
            // AssetsManager, and the error branch undoes the placeholder.
            OssServices.RxPutObjectFromFileInThread(url).Subscribe((string imgUrl) =>
            {
                // The overlay is hidden and the URL set whatever the result; on success the new
                // record, first in the manager's list, gives the material ID that a delete sends,
                // and a photo the server did not keep goes, as when the file upload fails.
                AssetsManager.UserUploadMaterial(imgUrl, (bool isSucess) =>
                {
                    if (isSucess)
                    {
                        tempUpload.material_id = AssetsManager.UserUploadMaterials.data[0].material_id;
                    }
                    userUploadingIcon.gameObject.SetActive(false);
                    userUploadingIcon.SetParent(this.transform);
                    tempUpload.url = imgUrl;
                    modle.Model = tempUpload;
                    if (!isSucess)
                    {
                        loopCreatGameObject.DeletItem(rect);
                        UserGraffitiMaterials.Remove(tempUpload);
                        DialogueManager.Instance.OpenDialogue(EnumDialogue.ShowError);
                        DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, -1, "图片上传失败");
                    }
                }, 3);
            },
            (Exception error) =>
            {
                // A failed file upload hides and returns the overlay, drops the cell and its list
                // entry, and reports the error message in a dialogue.
                userUploadingIcon.gameObject.SetActive(false);
                userUploadingIcon.SetParent(this.transform);
                loopCreatGameObject.DeletItem(rect);
                UserGraffitiMaterials.Remove(tempUpload);
                //添加错误提示
                DialogueManager.Instance.OpenDialogue(EnumDialogue.ShowError);
                DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, -1, "图片上传失败:" + error.Message);
            });
        }

        /// <summary>The album button: the picked photo is uploaded into my photos.</summary>
        public void AlbumBtnClick()
        {
            PickerManager.Instance.OpenAlbum(AddItem);
        }

        /// <summary>The camera button: the photo taken is uploaded into my photos.</summary>
        public void CameraBtnClick()
        {
            PickerManager.Instance.OpenCamera(AddItem);
        }

        /// <summary>
        /// Wires one cell's gestures. Each reads baseModel.Value when it fires, so a recycled cell
        /// acts on the photo it shows now, and all three subscriptions end with the cell's
        /// GameObject.
        /// </summary>
        private void EeventTriggter(IReactiveProperty<AssetModel> baseModel, UIBehaviour comment)
        {
            RawImage image = comment.GetComponent<RawImage>();
            //拖拽按下抬手
            comment.OnHorizontalDragAddVerticalSlideDragAsObservable(MScroll, LThreeLevelMenu.CreatGame, (RectTransform target) =>
            {
                SingletonNotMono<IconPool>.Instance.Release(target.gameObject);
            }).Subscribe((PointerEventData data) =>
            {
                // If adding fails, the error box offers 删除, which deletes the material on the
                // server and, on success, drops the cell and list entry, or 取消, which does
                // nothing.
                SingletonNotMono<LElementManage>.Instance.AddElement(baseModel.Value, data.position, image.transform.Find("Picture").GetComponent<RawImage>().texture, (string err) =>
                {
                    SingletonNotMono<LElementManage>.Instance.MessBoxErrorTwo(() =>
                    {
                        UserUploadModel molde = baseModel.Value as UserUploadModel;
                        AssetsManager.DeleteUserMaterial(molde.material_id, (bool isSucess) =>
                        {
                            if (isSucess)
                            {
                                loopCreatGameObject.DeletItem(comment.GetComponent<RectTransform>());
                                UserGraffitiMaterials.Remove(molde);
                            }
                        }, 1);
                    }, () =>
                    {

                    }, err, "删除", "取消");
                });
            }).AddTo(comment.gameObject);
            //单击
            comment.OnHorizontalDragAddVerticalSlideClickAsObservable().Subscribe((PointerEventData data) =>
            {
                // A click places the element at a random point within 100 pixels of screen centre.
                // On a 1920 by 1080 screen, x falls in 860 to 1059 and y in 440 to 639, since the
                // integer Random.Range excludes its maximum.
                var x = UnityEngine.Random.Range(UnityEngine.Screen.width / 2 - 100, UnityEngine.Screen.width / 2 + 100);
                var y = UnityEngine.Random.Range(UnityEngine.Screen.height / 2 - 100, UnityEngine.Screen.height / 2 + 100);
                Vector2 screenPos = new Vector2(x, y);
                SingletonNotMono<LElementManage>.Instance.AddElement(baseModel.Value, screenPos, image.transform.Find("Picture").GetComponent<RawImage>().texture, (string err) =>
                {
                    SingletonNotMono<LElementManage>.Instance.MessBoxErrorTwo(() =>
                    {
                        UserUploadModel molde = baseModel.Value as UserUploadModel;
                        AssetsManager.DeleteUserMaterial(molde.material_id, (bool isSucess) =>
                        {
                            if (isSucess)
                            {
                                loopCreatGameObject.DeletItem(comment.GetComponent<RectTransform>());
                                UserGraffitiMaterials.Remove(molde);
                            }
                        }, 1);
                    }, () =>
                    {

                    }, err, "删除", "取消");
                });
            }).AddTo(comment.gameObject);
            //长按事件
            comment.OnHorizontalDragAddVerticalSlideLongClickAsObservable().Subscribe((PointerEventData data) =>
            {
                // A long press passes this cell and its current model to LongClick.
                LongClick(baseModel.Value, comment.GetComponent<RectTransform>());
            }).AddTo(image.gameObject);
        }
    }
}
