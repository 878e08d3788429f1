/*
 * Shows one animated figure on a review page. CreatElement loads an asset bundle chosen by the
 * model's task_id, instantiates its first asset and wires up its SkeletonGraphic, its
 * AInterBynamic and the ReviewAssetsItemTrigger on its first child; CreatGameObject wires an
 * existing object the same way. Recover is the usual entry: it builds the object, registers it
 * with the current page of LReviewPageManage, applies the saved layer and matrix, starts the
 * animation from the model and places the optional caption. Destory, reached through Delete or a
 * failed Recover, hides the element and destroys its GameObject, so a later CreatElement loads the
 * bundle again.
 */
namespace BELREDOR.PB
{
    using LitJson;
    using BELREDOR.Misc;
    using BELREDOR.Net.Http;
    using BELREDOR.Net.Json;
    using BELREDOR.PictureBooks.UI;
    using BELREDOR.Service;
    using UniRx;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class LReviewEDynamicGameObject : LElementGamObject
    {
        /// <summary>
        /// Animation component on the element root; it also supplies the caption Text through its
        /// MText.
        /// </summary>
        public AInterBynamic ainert_Image;
        /// <summary>
        /// Trigger on the root's first child. It is pointed at ainert_Image and marked as Dynamic,
        /// and ainert_Image's own trigger reference is cleared.
        /// </summary>
        public ReviewAssetsItemTrigger assetItemTrigger;
        public Text ImageText;
        public RectTransform ImageTextRectTransform;
        /// <summary>
        /// Spine graphic on the root, handed to ainert_Image.Init in Recover.
        /// </summary>
        Spine.Unity.SkeletonGraphic skeletonGraphic;
        /// <summary>
        /// Private and never reassigned in this class, so a loaded figure starts at the world
        /// origin until Recover applies the saved matrix.
        /// </summary>
        Vector3 targetPosition = Vector3.zero;
        public LReviewEDynamicGameObject(Transform parent)
        {
            this.parent_transform = parent;
        }
        /// <summary>
        /// Wires a given object instead of loading one, and does nothing for a null target. The
        /// root's first child must carry the ReviewAssetsItemTrigger, or GetChild(0) throws.
        /// </summary>
        public override void CreatGameObject(GameObject target = null)
        {
            if (target != null)
            {
                this.element_gameObect = target;
                this.skeletonGraphic = this.element_gameObect.GetComment<Spine.Unity.SkeletonGraphic>();
                this.ainert_Image = this.element_gameObect.GetComment<AInterBynamic>();
                this.element_rectTransform = this.element_gameObect.transform as RectTransform;
                Transform followUI = this.element_rectTransform.GetChild(0);
                this.ImageText = ainert_Image.MText;
                this.ImageTextRectTransform = this.ImageText.rectTransform;
                this.assetItemTrigger = followUI.gameObject.GetComment<ReviewAssetsItemTrigger>();
                assetItemTrigger.interBase = ainert_Image;
                ainert_Image.assetItemTrigger = null;
                assetItemTrigger.interType = AssetType.Dynamic;
                this.ainert_Image.SetAction();
                // Scales the font by ZoomRatio and truncates the result: size 21 with a ratio of
                // 1.5 gives 31.5, stored as 31. Each call scales the current size again.
                this.ImageText.fontSize = (int)(this.ImageText.fontSize * ConstValues.ZoomRatio);
            }
        }
        /// <summary>
        /// Requires an EDynamicModel; any other model gets a fixed error message and loads nothing.
        /// </summary>
        protected override void CreatElement(ElementModel emodel, UnityAction callback, UnityAction<string> errorCallback)
        {
            if (emodel is EDynamicModel)
            {
                EDynamicModel dyModel = emodel as EDynamicModel;
                // Only a new object loads the bundle; an object already set is ready at once.
                if (this.element_gameObect == null)
                {

                    // The success callback builds and wires the object and the failure callback
                    // passes the error on. Both close the loading indicator as their last step.
                    ABServices.LoadBynamicAB(dyModel.task_id, (bundle) =>
                    {
                        // Only the first asset name the bundle lists is instantiated, under the
                        // page transform given to the constructor.
                        this.element_gameObect = GameObject.Instantiate(bundle.LoadAsset(bundle.GetAllAssetNames()[0]), this.parent_transform) as GameObject;
                        this.element_gameObect.transform.position = this.targetPosition;
                        this.element_gameObect.layer = 10;
                        this.skeletonGraphic = this.element_gameObect.GetComment<Spine.Unity.SkeletonGraphic>();
                        this.ainert_Image = this.element_gameObect.GetComment<AInterBynamic>();
                        this.element_rectTransform = this.element_gameObect.transform as RectTransform;
                        // Sets the scale to the canvas factors. Recover multiplies them in again
                        // after it applies the saved matrix.
                        this.element_rectTransform.localScale = new Vector3(ConstValues.CanvasScaleWidth, ConstValues.CanvasScaleHeight, 1);
                        Transform followUI = this.element_rectTransform.GetChild(0);
                        this.ImageText = ainert_Image.MText;
                        this.ImageTextRectTransform = this.ImageText.rectTransform;
                        this.assetItemTrigger = followUI.gameObject.GetComment<ReviewAssetsItemTrigger>();
                        assetItemTrigger.interType = AssetType.Dynamic;
                        assetItemTrigger.interBase = ainert_Image;
                        ainert_Image.assetItemTrigger = null;
                        this.ainert_Image.SetAction();
                        this.ImageText.fontSize = (int)(this.ImageText.fontSize * ConstValues.ZoomRatio);
                        callback?.Invoke();
                        this.CloseLoading();
                    }, (err) =>
                    {
                        errorCallback(err);
                        this.CloseLoading();
                    });
                }
                else
                {
                    callback?.Invoke();
                }

                // The ids are set once the load has been started, whether or not its callback has
                // run yet.
                this.page_id = dyModel.page_id;
                this.element_id = dyModel.element_id;
            }
            else
            {
                errorCallback?.Invoke("传入模型错误");
            }
        }
        /// <summary>
        /// Restores a saved figure. A task_id of 0 is refused through the error callback, as is a
        /// model of another type.
        /// </summary>
        public override void Recover(ElementModel emodel, UnityAction callback, UnityAction<string> errorCallback)
        {
            if (emodel is EDynamicModel)
            {
                EDynamicModel model = emodel as EDynamicModel;
                element_id = emodel.element_id;
                if (model.task_id != 0)
                {
                    CreatElement(model, () =>
                      {
                          // Registration happens only after the object exists, so a failed load
                          // never adds the element to the page.
                          SingletonNotMono<LReviewPageManage>.Instance.current_pageObject.AddElement(ElementType.Dynamic, this);
                          this.SetLayerOrder(model.layer);
                          DataConversion.GetInstance().ToUnityTrans(this.element_rectTransform, model.matrix);
                          // The saved matrix is applied first, and its resulting scale is then
                          // multiplied by the canvas factors: a matrix x scale of 2 with a width
                          // factor of 0.5 gives an x scale of 1.
                          Vector3 scale = this.element_rectTransform.localScale;
                          this.element_rectTransform.localScale = new Vector3(scale.x * ConstValues.CanvasScaleWidth, scale.y * ConstValues.CanvasScaleHeight, scale.z);
                          DynamicProperties properties = GetProperTies(model);
                          // Passes true for the loop flag argument when is_loop is 0. The values
                          // from GetProperTies follow in a second Init call.
                          ainert_Image.Init(model.task_id, this.skeletonGraphic, model.action_name, model.skin_name, model.is_loop == 0, model.flip, model.transparency);
                          ainert_Image.Init(properties);
                          // Caption placement and the mirror check come after the matrix, because
                          // both read the transforms it sets.
                          CreatImageText(model);
                          ReversalText(this);
                          callback?.Invoke();
                      }, (error) =>
                     {
                         // A failed build tears down whatever was created before the error is
                         // reported.
                         Destory();
                         errorCallback?.Invoke(error);
                     });
                }
                else
                {
                    errorCallback?.Invoke("传入模型错误");
                }
            }
            else
            {
                errorCallback?.Invoke("传入模型错误");
            }
        }
        /// <summary>
        /// Leaves the label untouched when the text is null or empty. Otherwise the text_matrix is
        /// applied while the label sits under the element's parent, and the local position,
        /// rotation and scale this yields are kept after the label moves back under its own parent.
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
                var pos = ImageTextRectTransform.localPosition;
                var eulerAngles = ImageTextRectTransform.eulerAngles;
                var scale = ImageTextRectTransform.localScale;
                // worldPositionStays is false and the saved values are written again, so the
                // numbers computed in the page's space become the label's values under its own
                // parent.
                ImageTextRectTransform.SetParent(parent, false);
                ImageTextRectTransform.localPosition = pos;
                ImageTextRectTransform.eulerAngles = eulerAngles;
                ImageTextRectTransform.localScale = scale;
            }
        }
        /// <summary>
        /// A null scale string falls back to the ConstValues default, and any other string goes
        /// through float.Parse, which throws on non-numeric text. Transparency is divided by 255,
        /// so 128 becomes about 0.502. Only an is_lock of 1 locks the figure.
        /// </summary>
        public DynamicProperties GetProperTies(EDynamicModel model)
        {
            DynamicProperties properties = new DynamicProperties();
            if (properties != null)
            {
                properties.scale = model.scale == null ? ConstValues.DEFAULT_SCALE : float.Parse(model.scale);
                properties.maxScale = (model.max_scale == null) ? ConstValues.MAX_SCALE : float.Parse(model.max_scale);
                properties.minScale = (model.min_scale == null) ? ConstValues.MIN_SCALE : float.Parse(model.min_scale);
                properties.isLocked = model.is_lock == 1;
                properties.alpha = model.transparency / 255f;
                properties.soundId = model.sound_id;
                properties.soundUrl = model.sound_url;
                properties.category_id = model.category_id;
            }
            return properties;
        }
        /// <summary>
        /// Hides the element and closes loading in every case. The GameObject is destroyed only
        /// when one exists, and the reference is cleared so a later CreatElement loads the bundle
        /// again.
        /// </summary>
        private void Destory()
        {
            this.Hide();
            this.CloseLoading();
            if (this.element_gameObect != null)
            {
                element_rectTransform.sizeDelta = new Vector2(100, 100);
                GameObject.Destroy(element_gameObect);
                this.element_gameObect = null;
            }
        }
        /// <summary>
        /// If the caption's world x scale is negative, as under a mirrored parent, its local x
        /// scale is negated so the text reads the right way: world -1 with local 1 becomes local
        /// -1, which gives world 1. Nothing changes otherwise.
        /// </summary>
        public void ReversalText(LReviewEDynamicGameObject figure)
        {
            var lossyScale = figure.ImageText.gameObject.transform.lossyScale;
            var localScale = figure.ImageText.gameObject.transform.localScale;
            if (lossyScale.x < 0)
            {
                localScale.x = localScale.x * -1;
                figure.ImageText.gameObject.transform.localScale = localScale;
                Debug.Log(localScale);
            }
        }
        /// <summary>
        /// Left empty, so calling it creates nothing and invokes neither callback.
        /// </summary>
        public override void Creat(ElementModel model, UnityAction callback, UnityAction<string> error) { }
        /// <summary>
        /// Public entry to the same teardown that a failed Recover uses.
        /// </summary>
        public void Delete()
        {
            this.Destory();
        }
    }
}
