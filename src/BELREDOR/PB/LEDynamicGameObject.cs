/*
 * Wraps one animated Spine figure on a picture-book page and keeps it in step with its
 * EDynamicModel. Creat places a new figure on the page's top layer. Recover rebuilds a saved
 * figure from its matrix, layer, action, skin and lock state. Both go through CreatElement, which
 * loads the figure's bundle by task_id, instantiates its first asset, and links the AInterBynamic
 * component, the caption text and the AssetItemTrigger to each other. Refresh writes the live
 * transform, caption and figure state back into the model held by CoursewareManager, and Lock,
 * GetSoundId, SetSoundUrl and CopyElementInGroup read that model through it. Scales on the object
 * carry ConstValues.ZoomRatio and the canvas factors, which Refresh and CopyElement divide out
 * before saving.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using BELREDOR;
using BELREDOR.Courseware;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PictureBooks.UI;
using BELREDOR.PB;
using BELREDOR.Service;

namespace BELREDOR.PB
{
    public class LEDynamicGameObject : LElementGamObject
    {
        /// <summary>
        /// Figure component on the element's root object; CreatGameObject and CreatElement link it
        /// to assetItemTrigger in both directions, and most later calls go through it.
        /// </summary>
        public AInterBynamic ainert_Image;
        /// <summary>
        /// 资源状态
        /// </summary>
        public AssetItemTrigger assetItemTrigger;
        /// <summary>
        /// 动图文本框
        /// </summary>
        public Text ImageText;
        /// <summary>
        /// 文本框位置信息
        /// </summary>
        public RectTransform ImageTextRectTransform;

        /// <summary>
        /// Passed to ainert_Image.Init by Recover, Creat and CopyElementInGroup; it is set
        /// alongside ainert_Image whenever an object is attached.
        /// </summary>
        private SkeletonGraphic skeletonGraphic;
        /// <summary>
        /// Position given to SetTextureAddPos; CreatElement places the instantiated figure here, so
        /// it must be set before the bundle load completes or the figure lands at the origin.
        /// </summary>
        private Vector3 targetPosition = Vector3.zero;
        /// <summary>
        /// Only the parent is kept; no object exists until CreatGameObject adopts one or
        /// CreatElement instantiates one under this parent.
        /// </summary>
        public LEDynamicGameObject(Transform parent)
        {
            this.parent_transform = parent;
        }
        // 一开始获取一个物体并且给他的成员变赋值
        public override void CreatGameObject(GameObject target = null)
        {
            // A null target leaves the wrapper empty, and CreatElement will then load its own
            // object.
            if (target != null)
            {
                this.element_gameObect = target;
                this.skeletonGraphic = element_gameObect.GetComment<SkeletonGraphic>();
                this.ainert_Image = element_gameObect.GetComment<AInterBynamic>();
                element_rectTransform = element_gameObect.transform as RectTransform;
                // Here the trigger child is looked up by the name FollowUI, whereas CreatElement
                // takes the first child instead.
                Transform followItem = element_rectTransform.Find("FollowUI");
                ImageText = ainert_Image.MText;
                ImageTextRectTransform = ImageText.rectTransform;
                assetItemTrigger = followItem.gameObject.GetComment<AssetItemTrigger>();
                assetItemTrigger.interBase = ainert_Image;
                ainert_Image.assetItemTrigger = assetItemTrigger;
                assetItemTrigger.InterType = AssetType.Dynamic;
                assetItemTrigger.compatiblePanel.Add(MenuPanelType.RelateAsset);
                ainert_Image.SetAction();
                // The caption font is scaled on each adoption, so with a ZoomRatio of 1.5 a
                // 20-point caption becomes 30; CopyElementInGroup then overwrites this with the
                // source's size.
                ImageText.fontSize = (int)(ImageText.fontSize * ConstValues.ZoomRatio);

            }
        }
        /// <summary>
        /// 初始化预制物体的图片（创建的时候动图会机器报错）
        /// </summary>
        /// <param name="t2d"></param>
        public override void SetTextureAddPos(Texture t2d, Vector3 pos)
        {
            // The texture and the base method's loading icon are skipped; only the position is
            // kept, for CreatElement to place the loaded figure.
            targetPosition = pos;
        }
        /// <summary>
        /// 元素的设置
        /// </summary>
        protected override void CreatElement(ElementModel emodel, UnityEngine.Events.UnityAction callback, UnityEngine.Events.UnityAction<string> errorCallback)
        {
            if (emodel is EDynamicModel)
            {
                EDynamicModel model = emodel as EDynamicModel;
                // The bundle is only loaded when no object exists yet; an object already there is
                // reported ready at once. page_id and element_id are set before either callback.
                this.page_id = model.page_id;
                this.element_id = model.element_id;
                if (element_gameObect == null)
                {
                    // 加载AB 
                    ABServices.LoadBynamicAB(model.task_id, (AssetBundle bundle) =>
                    {
                        // Only the first asset name the bundle lists is instantiated, under the
                        // constructor's parent; a bundle with no assets has no index 0 and throws
                        // here.
                        element_gameObect = GameObject.Instantiate(bundle.LoadAsset(bundle.GetAllAssetNames()[0]), parent_transform) as GameObject;
                        element_gameObect.transform.position = targetPosition;
                        // Layer 10 is set on the root object only; child objects keep their prefab
                        // layers.
                        element_gameObect.layer = 10;
                        skeletonGraphic = element_gameObect.GetComment<SkeletonGraphic>();
                        this.ainert_Image = element_gameObect.GetComment<AInterBynamic>();
                        element_rectTransform = element_gameObect.transform as RectTransform;
                        // Starts at ZoomRatio on x and y; Recover then applies the saved matrix
                        // and multiplies by the canvas factors.
                        element_rectTransform.localScale = new Vector3(ConstValues.ZoomRatio, ConstValues.ZoomRatio, 1);
                        Transform followUI = element_rectTransform.GetChild(0);
                        ImageText = ainert_Image.MText;
                        ImageTextRectTransform = ImageText.rectTransform;
                        //字处理
                        assetItemTrigger = followUI.gameObject.GetComment<AssetItemTrigger>();
                        assetItemTrigger.InterType = AssetType.Dynamic;
                        assetItemTrigger.interBase = ainert_Image;
                        ainert_Image.assetItemTrigger = assetItemTrigger;
                        ainert_Image.SetAction();
                        assetItemTrigger.compatiblePanel.Add(MenuPanelType.RelateAsset);
                        ImageText.fontSize = (int)(ImageText.fontSize * ConstValues.ZoomRatio);
                        // The success path reports ready before it removes the loading icon, while
                        // the error path reports the error first and then removes it.
                        if (callback != null)
                            callback.Invoke();
                        CloseLoading();
                    }, (string err) =>
                    {
                        errorCallback.Invoke(err);
                        CloseLoading();
                    });
                }
                else if (callback != null)
                {
                    // An object that already exists is reported ready at once, and CloseLoading is
                    // not called on this path.
                    callback.Invoke();
                }
            }
            else
            {
                // Any other model type is refused with the message before any field is set.
                if (errorCallback != null)
                    errorCallback.Invoke("传入模型错误");
            }
        }
        public override void Recover(ElementModel emodel, UnityEngine.Events.UnityAction callback, UnityEngine.Events.UnityAction<string> errorCallback)
        {
            if (emodel is EDynamicModel)
            {
                EDynamicModel model = emodel as EDynamicModel;
                element_id = emodel.element_id;
                // A task_id of 0 is refused as a bad model after the id is logged.
                if (model.task_id != 0)
                {
                    CreatElement(model, () =>
                    {
                        // The layer comes from the saved model, unlike Creat, which puts the
                        // figure on top.
                        this.SetLayerOrder(model.layer);
                        SingletonNotMono<LPageManage>.Instance.current_pageObject.AddElement(ElementType.Dynamic, this);
                        DataConversion.GetInstance().ToUnityTrans(element_rectTransform, model.matrix);
                        //根据比例适配
                        Vector3 scale = element_rectTransform.localScale;
                        // The canvas factors are multiplied in after the matrix is applied and
                        // divided out again by Refresh and CopyElement. For example, a saved x
                        // scale of 1 with CanvasScaleWidth 0.8 shows as 0.8 and saves back as 1.
                        element_rectTransform.localScale = new Vector3(scale.x * ConstValues.CanvasScaleWidth, scale.y * ConstValues.CanvasScaleHeight, scale.z);
                        DynamicProperties properties = GetProperTies(model);
                        //初始化动图信息
                        this.ainert_Image.Init(model.task_id, skeletonGraphic, model.action_name, model.skin_name, model.is_loop == 0, model.flip, model.transparency);
                        //初始化动图状态
                        this.ainert_Image.Init(properties);
                        // The caption is placed first, then flipped back if its world x scale came
                        // out negative.
                        CreatImageText(model);
                        ReversalText(this);
                        if (assetItemTrigger != null)
                            assetItemTrigger.isLock = model.is_lock != 0;
                        if (callback != null)
                            callback.Invoke();
                    }, (string error) =>
                    {
                        // On a failed load the partly built element is torn down before the error
                        // is reported.
                        Destory();
                        if (errorCallback != null)
                            errorCallback.Invoke(error);
                    });
                }
                else
                {
                    Debug.Log(model.task_id);
                    if (errorCallback != null)
                        errorCallback.Invoke("传入模型错误");
                }
            }
            else
            {
                if (errorCallback != null)
                    errorCallback.Invoke("传入模型错误");
            }
        }

        public override void Creat(ElementModel emodel, UnityEngine.Events.UnityAction callback, UnityEngine.Events.UnityAction<string> errorCallback)
        {
            if (emodel is EDynamicModel)
            {
                EDynamicModel model = emodel as EDynamicModel;
                element_id = emodel.element_id;
                if (model.task_id != 0)
                {
                    CreatElement(model, () =>
                    {
                        SetLayerOrder(SingletonNotMono<LPageManage>.Instance.current_pageObject.TopLayer);
                        SingletonNotMono<LPageManage>.Instance.current_pageObject.AddElement(ElementType.Dynamic, this);
                        CreatImageText(model);
                        DynamicProperties properties = GetProperTies(model);
                        // A new figure gets empty action and skin names.
                        ainert_Image.Init(model.task_id, skeletonGraphic, string.Empty, string.Empty);
                        ainert_Image.Init(properties);
                        if (callback != null)
                            callback.Invoke();
                    }, (string error) =>
                    {
                        Destory();
                        if (errorCallback != null)
                            errorCallback.Invoke(error);
                    });
                }
                else
                {
                    if (errorCallback != null)
                        errorCallback.Invoke("传入模型错误");
                    // Creat's refusals also call CloseLoading, which Recover's refusals do not.
                    CloseLoading();
                }
            }
            else
            {
                if (errorCallback != null)
                    errorCallback.Invoke("传入模型错误");
                CloseLoading();
            }
        }

        /// <summary>
        /// Applies the model's caption only when it has text. The caption is moved under the
        /// element's parent so text_matrix is applied in the same space as the element. Its
        /// resulting local position and scale are then reused as local values under its original
        /// parent, which it rejoins without keeping world position, and its world rotation is
        /// restored.
        /// </summary>
        private void CreatImageText(EDynamicModel model)
        {
            if (!string.IsNullOrEmpty(model.text))
            {
                ImageText.color = ColorModel.HexColorToColor(model.text_color);
                ImageText.text = model.text;
                Transform parent = ImageTextRectTransform.parent;
                ImageTextRectTransform.SetParent(element_rectTransform.parent);
                DataConversion.GetInstance().ToUnityImageTrans(ImageTextRectTransform, model.text_matrix);
                DataConversion.GetInstance().ToUnityImageTrans(ImageTextRectTransform, model.text_matrix);
                var localPosition = ImageTextRectTransform.localPosition;
                var eulerAngles = ImageTextRectTransform.eulerAngles;
                var localScale = ImageTextRectTransform.localScale;
                ImageTextRectTransform.SetParent(parent, false);
                ImageTextRectTransform.localPosition = localPosition;
                ImageTextRectTransform.eulerAngles = eulerAngles;
                ImageTextRectTransform.localScale = localScale;
            }
        }

        /// <summary>
        /// 顺便适配模型的属性
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public DynamicProperties GetProperTies(EDynamicModel model)
        {
            // A null scale string falls back to the ConstValues default. A non-null one goes
            // through float.Parse, which throws on text that is not a number and uses the current
            // culture's decimal separator.
            DynamicProperties properties = new DynamicProperties();
            if (properties != null)
            {
                properties.scale = model.scale == null ? ConstValues.DEFAULT_SCALE : float.Parse(model.scale);
                properties.maxScale = model.max_scale == null ? ConstValues.MAX_SCALE : float.Parse(model.max_scale);
                properties.minScale = model.min_scale == null ? ConstValues.MIN_SCALE : float.Parse(model.min_scale);
                properties.isLocked = model.is_lock == 1;
                // Transparency from 0–255 becomes alpha from 0–1, so 128 gives about 0.502.
                properties.alpha = model.transparency / 255f;
                properties.soundId = model.sound_id;
                properties.soundUrl = model.sound_url;
                properties.category_id = model.category_id;
            }
            return properties;
        }

        /// <summary>
        /// Hides the figure, removes the loading icon, destroys the object and clears the caption.
        /// Because element_gameObect ends as null, a later CreatElement loads the bundle again.
        /// </summary>
        private void Destory()
        {
            Hide();
            CloseLoading();
            if (element_gameObect != null)
            {
                element_rectTransform.sizeDelta = new Vector2(100, 100);
                assetItemTrigger.isLock = false;
                GameObject.Destroy(element_gameObect);
                element_gameObect = null;
            }
            // DeletImageText also drops the ImageText reference, so a later Refresh skips the
            // caption fields.
            if (ImageText != null)
                DeletImageText();
        }

        public override ElementModel Refresh()
        {
            // Fetches the stored model by element_id and overwrites its fields in place, so any
            // holder of that model sees the new values.
            EDynamicModel model = CoursewareManager.GetElement(ElementType.Dynamic, element_id) as EDynamicModel;
            // While ActiveItemMenu is active, the matrix is built from the parent's transform and
            // scale instead of the element's own.
            if (ActiveItemMenu.Instance.Isactive)
            {
                Vector3 parsentScale = element_rectTransform.parent.localScale;
                var scale = new Vector3(parsentScale.x / ConstValues.CanvasScaleWidth, parsentScale.y / ConstValues.CanvasScaleHeight, parsentScale.z);
                model.matrix = DataConversion.GetInstance().ToMatrixStr(element_rectTransform.parent, scale);
            }
            else
            {
                Vector3 localScale = element_rectTransform.localScale;
                // The canvas factors are divided out, so a local x scale of 0.8 with
                // CanvasScaleWidth 0.8 saves as 1.
                Vector3 scale = new Vector3(localScale.x / ConstValues.CanvasScaleWidth, localScale.y / ConstValues.CanvasScaleHeight, localScale.z);
                model.matrix = DataConversion.GetInstance().ToMatrixStr(element_rectTransform, scale);
            }
            model.group_id = ConstValues.DEFAULT_GROUP_ID;
            model.Width = element_rectTransform.rect.width;
            model.Height = element_rectTransform.rect.height;
            if (ainert_Image != null)
            {
                model.task_id = ainert_Image.TaskId;
                model.action_name = ainert_Image.ActionName;
                // Stored inverted to match Recover, so a looping figure saves 0.
                model.is_loop = ainert_Image.IsLoop ? 0 : 1;
                model.skin_name = ainert_Image.SkinName;
                model.layer = element_layer;
                // Converts 0–1 to 0–255 by truncation, so 0.5 saves as 127, not 128.
                model.transparency = (int)(ainert_Image.Transparency * 255);
                if (ImageText != null)
                {
                    model.text = ImageText.text;
                    model.text_color = ColorModel.ColorToHexColor(ImageText.color);
                    model.text_size = ImageText.fontSize;
                    model.text_name = SingletonNotMono<LFontNameManage>.Instance.GetName(ImageText.font);
                    model.text_matrix = DataConversion.GetInstance().ToMatrixImage(ImageText.transform);
                }
                model.is_lock = assetItemTrigger.isLock ? 1 : 0;
                model.flip = ainert_Image.MirrorId;
            }
            return model;
        }

        public override void MirrorElement()
        {
            if (ainert_Image != null)
                ainert_Image.Mirror();
        }

        /// <summary>
        /// 删除元素
        /// </summary>
        public override void DeleteElement()
        {
            // The object is destroyed immediately and removed from the page before Destory runs.
            // By then element_gameObect compares equal to null under Unity's rules, so Destory
            // skips its destroy branch and only clears the rest.
            GameObject.DestroyImmediate(element_gameObect);
            SingletonNotMono<LPageManage>.Instance.current_pageObject.DeleteElement(ElementType.Dynamic, this);
            Destory();
        }

        /// <summary>
        /// 删除动图文本
        /// </summary>
        public void DeletImageText()
        {
            if (ImageText != null)
            {
                // Resets the caption's text, size and color, then drops the reference; the caption
                // object itself stays.
                ImageText.text = string.Empty;
                ImageTextRectTransform.sizeDelta = new Vector2(100, 100);
                ImageText.color = ConstValues.ImageFontColor;
                ImageText = null;
            }
        }
        public void Delete()
        {
            // Public entry to the same teardown used on a failed load.
            Destory();
        }

        //解决复制粘贴，传入的传入的参数是原本的物体
        // gameObject是被复制的物体
        public override LElementGamObject CopyElement(Vector3 copyPostion, ElementModel copyModel, LElementGamObject gamObject)
        {
            // The stored model of this element is copied into copyModel, but copyModel keeps its
            // own element_id.
            ElementBaseModel elementBaseModel = CoursewareManager.GetElement(ElementType.Dynamic, this.element_id);
            int newId = copyModel.element_id;
            LUtil.CopyEDynamicElementMode(elementBaseModel as EDynamicModel, copyModel as EDynamicModel);
            copyModel.element_id = newId;
            Debug.Log("复制元素" + this.element_id);
            // The offset moves the copy's local position in x and y only; z and rotation are kept.
            Vector3 endPos = this.element_rectTransform.localPosition;
            endPos.x += copyPostion.x;
            endPos.y += copyPostion.y;
            Vector3 eulerAngles = element_rectTransform.eulerAngles;
            // The live scale holds the canvas factors, which Recover applies again, so they are
            // taken out as Refresh does.
            Vector3 endScale = element_rectTransform.localScale;
            endScale = new Vector3(endScale.x / ConstValues.CanvasScaleWidth, endScale.y / ConstValues.CanvasScaleHeight, endScale.z);
            copyModel.matrix = DataConversion.GetInstance().ToMatrixStr(endPos, eulerAngles, endScale);
            // The copy goes on the page's top layer.
            copyModel.layer = SingletonNotMono<LPageManage>.Instance.current_pageObject.TopLayer;
            LEDynamicGameObject newGameObject = gamObject as LEDynamicGameObject;
            // A wrapper that is not an LEDynamicGameObject is replaced by a new one under the
            // page's element node.
            if (newGameObject == null)
            {
                // 如果是新建的，就挂到当前页面的元素节点下
                newGameObject = new LEDynamicGameObject(SingletonNotMono<LPageManage>.Instance.current_pageObject.page_element_transform);
            }
            // The copy goes through Recover, which loads the bundle again unless it is still in
            // memory; Recover turns its caption back once the bundle has loaded.
            newGameObject.Recover(copyModel, null, null);
            // Returned while the bundle may still be loading, so the copy's object may not exist
            // yet.
            return newGameObject;
        }

        public override LElementGamObject CopyElementInGroup(GameObject newObj)
        {
            // Refresh first, so the stored source model holds the live transform and state before
            // it is copied into a newly added model.
            Refresh();
            EDynamicModel sourceModel = CoursewareManager.GetElement(ElementType.Dynamic, this.element_id) as EDynamicModel;
            EDynamicModel model = CoursewareManager.AddElement(ElementType.Dynamic) as EDynamicModel;
            int newId = model.element_id;
            LUtil.CopyEDynamicElementMode(sourceModel, model);
            model.element_id = newId;
            LEDynamicGameObject copy = new LEDynamicGameObject(SingletonNotMono<LPageManage>.Instance.current_pageObject.page_element_transform);
            // The copy adopts the given object instead of loading a bundle.
            copy.CreatGameObject(newObj);
            // The copied caption was scaled with its source, so it keeps the source's size.
            copy.ImageText.fontSize = ImageText.fontSize;
            copy.page_id = this.page_id;
            copy.element_id = model.element_id;
            copy.assetItemTrigger.isLock = assetItemTrigger.isLock;
            SingletonNotMono<LPageManage>.Instance.current_pageObject.AddElement(ElementType.Dynamic, copy);
            DynamicProperties properties = copy.GetProperTies(model);
            ReversalText(copy);
            // The figure state comes from the live source component, not from the copied model.
            copy.ainert_Image.Init(ainert_Image.TaskId, copy.skeletonGraphic, ainert_Image.ActionName, ainert_Image.SkinName, ainert_Image.IsLoop, ainert_Image.MirrorId, (int)(ainert_Image.Transparency * 255));
            copy.ainert_Image.Init(properties);
            return copy;
        }
        /// <summary>
        /// 设置与组合元素的交互
        /// </summary>
        /// <param name="isTrigger"></param>
        public override void SetInGroupItem(bool isTrigger)
        {
            base.SetInGroupItem(isTrigger);
            if (element_gameObect != null)
            {
                // Falls back to GetComponent on the root if no trigger was linked yet.
                if (assetItemTrigger == null)
                    assetItemTrigger = element_gameObect.GetComponent<AssetItemTrigger>();
                assetItemTrigger.isGroupItem = isTrigger;
            }
        }
        /// <summary>
        /// If the caption's world x scale is negative, its local x sign is flipped so the text is
        /// not mirrored. For example, a lossy x of -1.2 with a local x of 1 becomes a local x of
        /// -1.
        /// </summary>
        public void ReversalText(LEDynamicGameObject figure)
        {
            Vector3 lossyScale = figure.ImageText.gameObject.transform.lossyScale;
            Vector3 localScale = figure.ImageText.gameObject.transform.localScale;
            //返回来
            if (lossyScale.x < 0)
            {
                localScale.x *= -1;
                figure.ImageText.gameObject.transform.localScale = localScale;
                Debug.Log(localScale);
            }
        }

        public override void Lock()
        {
            // Refresh returns is_lock just written from the trigger, so 1 minus it toggles the
            // lock: 1 becomes 0 and 0 becomes 1.
            int lockstate = 1 - this.Refresh().is_lock;
            assetItemTrigger.isLock = lockstate != 0;
            ainert_Image.MProperties.isLocked = assetItemTrigger.isLock;
        }

        public override void LockIngroup(bool isLock)
        {
            assetItemTrigger.isLock = isLock;
        }

        public override int GetSoundId()
        {
            ElementModel model = Refresh();
            // Each call replaces the model's sound_id with what ConstValues.GetID returns.
            model.sound_id = ConstValues.GetID();
            return model.sound_id;
        }
        public override void SetSoundUrl(string url)
        {
            // Refresh supplies the stored model, so the URL is saved there as well as on the
            // figure.
            ElementModel model = Refresh();
            model.sound_url = url;
            // The figure's tap plays what its properties hold.
            ainert_Image.MProperties.soundId = model.sound_id;
            ainert_Image.MProperties.soundUrl = model.sound_url;
        }
    }
}
