/*
 * Builds and tears down one image element on a picture-book review page. Recover drives the whole
 * path: CreatElement takes or reuses the game object and copies the ids, then LoadTexture fetches
 * the picture from the texture pool by OSS id or by URL. On success the element registers with the
 * current page of LReviewPageManage and applies its size, matrix, properties, caption and
 * mirroring. Any failure along the way goes through Destory, which undoes the size and font
 * changes and returns the object to the pool. Delete is the outside entry to that same teardown
 * and is called by LReviewPageGameObject.Delete.
 */
using MEC;
using BELREDOR.Courseware;
using BELREDOR.Dialogue;
using BELREDOR.Draw;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Service;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BELREDOR.PB {
    /// <summary>
    /// 绘本评论图片模块游戏对象
    /// </summary>
    public class LReviewImageGameObject : LElementGamObject {
        #region 成员属性
        /// <summary>
        /// Set from model.OssId only when the model's oss_id string is non-empty and not "0";
        /// otherwise it keeps its previous value.
        /// </summary>
        public int oss_id;
        /// <summary>
        /// Set only on the URL branch of LoadTexture, before the load starts, so it is set even if
        /// that load fails.
        /// </summary>
        public string oss_url;
        /// <summary>
        /// Holds the OSS id joined to the loaded texture's name with "+", e.g. id 42 and a texture
        /// named cat give "42+cat"; the URL branch sets it to null.
        /// </summary>
        public string abReasoureName;
        public AInterImage ainert_Image;
        public Text ImageText;
        public RectTransform ImageTextRectTransform;
        #endregion

        #region 初始函数 - 创建对象、数据处理

        /// <summary>
        /// Only stores the parent; the game object is made later by CreatGameObject, which places
        /// pooled objects under this parent.
        /// </summary>
        public LReviewImageGameObject(Transform parent) {
            parent_transform = parent;
        }

        /// <summary>
        /// 重写创建游戏对象
        /// </summary>
        public override void CreatGameObject(GameObject target= null)
        {
            // A supplied target is used where it already is and is not re-parented; otherwise a
            // pooled image element is taken and put under parent_transform.
            if (target != null)
            {
                element_gameObect = target;
                element_rectTransform = element_gameObect.GetComponent<RectTransform>();
            }
            else
            {
                element_gameObect = LGameobjectPool.Instance.Get (ObjectType.RevievImageElement);
                element_rectTransform = element_gameObect.GetComponent<RectTransform> ();
                element_rectTransform.SetParent (parent_transform);
            }

            element_rawImage = element_gameObect.GetComponent<RawImage> ();
            ainert_Image = element_gameObect.GetComponent<AInterImage> ();
            // The caption Text comes from the AInterImage component, so the object must carry both
            // a RawImage and an AInterImage.
            ImageText = ainert_Image.MText;
            ImageTextRectTransform = ImageText.rectTransform;
            // Font size is scaled by ZoomRatio on every call; Destory scales it back before the
            // object returns to the pool.
            ImageText.fontSize = (int) ( ImageText.fontSize * ConstValues.ZoomRatio );
        }

        //预加载
        protected override void CreatElement(ElementModel emodel, UnityEngine.Events.UnityAction callback, UnityAction<string> errorCallback) {

            // Only an EImageModel is accepted; anything else reports an error and leaves the
            // object untouched. The callback runs synchronously, so Recover's continuation starts
            // before this method returns.
            if (emodel is EImageModel ) {
                var model = emodel as EImageModel;

                // An existing object is kept, so calling this again does not take a second one
                // from the pool.
                if (element_gameObect == null) {
                    CreatGameObject ();
                }

                page_id = model.page_id;
                element_id = model.element_id;

                if (callback != null) {
                    callback ();
                }

            } else {
                if (errorCallback != null) {
                    errorCallback ("传入模型错误");
                }
            }
        }

        //资源初始化并显示
        public override void Recover(ElementModel emodel, UnityEngine.Events.UnityAction callback, UnityAction<string> errorCallback) {

            // The steps run as a fixed chain of layer order, then texture, then registration and
            // layout, so the element joins the current page only after its picture has loaded; a
            // failed load never puts it in the page's lists.
            if (emodel is EImageModel) {
                var model = emodel as EImageModel;

                CreatElement (model, () => {
                    SetLayerOrder (model.layer);

                    LoadTexture (model.name, model, () => {
           

                        SingletonNotMono<LReviewPageManage>.Instance.current_pageObject.AddElement (ElementType.Image, this);

                        // Replaces the texture-based sizeDelta set in LoadTexture with the model's
                        // own Width and Height; the scale multiplied in there is kept.
                        element_rectTransform.sizeDelta = new Vector2 (model.Width, model.Height);

                        DataConversion.GetInstance ().ToUnityTrans (element_rectTransform, model.matrix);

                        // LoadTexture has already replaced an empty model.scale with "0.2", so
                        // GetProperTies parses that value instead of falling back to its default.
                        ImageProperties properties = GetProperTies (model);
                        ainert_Image.Init (properties);

                        //设置图片文字
                        CreatImageText (model);

                        // Must come after CreatImageText and the matrix step, because it reads the
                        // world scale that those steps produce.
                        ReversalText (this);
                       
                        if (callback != null) {
                            callback ();
                        }

                    }, (string error) => {

                        // Destory returns the object to the pool before the error is passed on, so
                        // a caller must not use this element after an error.
                        Destory ();

                        if (errorCallback != null) {
                            errorCallback (error);
                        }

                    });

                }, (string error) => {

                    Destory ();

                    if (errorCallback != null) {
                        errorCallback (error);
                    }

                });

            } else {
                if (errorCallback != null) {
                    errorCallback ("传入模型错误");
                }
            }
        }
        #endregion

        #region 成员方法

        //加载资源
        private void LoadTexture( string name ,ElementModel emodel, UnityEngine.Events.UnityAction callback, UnityAction<string> errorCallback) {
            // Two sources are tried in order: a non-zero OSS id loads through GetABTexture under a
            // key built from the id and name; otherwise a non-empty oss_url loads through Get.
            // With neither, the error callback gets a message and nothing is loaded.
            var model = emodel as EImageModel;

            if (!string.IsNullOrEmpty (model.oss_id) && model.oss_id != "0") {//海豚资源
                oss_id = model.OssId;

                // Key example: OssId 42 with name "cat" gives "42+cat"; an empty name leaves just
                // "42".
                string key = oss_id.ToString ();

                if (!string.IsNullOrEmpty (name)) {
                    key += "+" + name;
                }

                SingletonNotMono<LtextureResourePool>.Instance.GetABTexture (key, model.page_id,
                    new LResourceArgs<Texture2D> ((Texture2D t2d) => {

                        abReasoureName = oss_id + "+" + t2d.name;

                        // transparency is cast to byte, which keeps only its low 8 bits, so 0 to
                        // 255 map straight to alpha while 256 would become 0.
                        element_rawImage.color = new Color32 (255, 255, 255, (byte) emodel.transparency);
                        element_rawImage.texture = t2d;
                        element_rawImage.SetNativeSize ();

                        // Example: a 400×300 texture with both canvas scales at 0.5 gives a
                        // sizeDelta of 200×150, replacing the native size just set.
                        element_rectTransform.sizeDelta = new Vector2 (t2d.width * ConstValues.CanvasScaleWidth, t2d.height * ConstValues.CanvasScaleHeight);
                        // As in the URL branch, an empty scale defaults to "0.2".
                        if ( string.IsNullOrEmpty( model.scale ) )
                        {
                            model.scale = "0.2";
                        }
                        // The scale multiplies the current localScale instead of replacing it: a
                        // localScale of 1 and the default "0.2" give 0.2.
                        var scaleValue = float.Parse (model.scale);
                        var currentScale = element_rectTransform.localScale;
                        element_rectTransform.localScale = currentScale * scaleValue;

                        if (callback != null) {
                            callback ();
                        }

                    }, (string error) => {
                        if (errorCallback != null) {
                            errorCallback (error);
                        }
                    }
                ));

            } else if (!string.IsNullOrEmpty (model.oss_url)) {

                oss_url = model.oss_url;

                SingletonNotMono<LtextureResourePool>.Instance.Get (model.oss_url, model.page_id,
                    new LResourceArgs<Texture2D> ((Texture2D t2d) => {
                        // A URL texture has no id and name pair, so the name is cleared.
                        abReasoureName = null;

                        element_rawImage.color = new Color32 (255, 255, 255, (byte) emodel.transparency);
                        element_rawImage.texture = t2d;
                        element_rawImage.SetNativeSize ();

                        element_rectTransform.sizeDelta = new Vector2 (t2d.width * ConstValues.CanvasScaleWidth, t2d.height * ConstValues.CanvasScaleHeight);

                        if ( string.IsNullOrEmpty( model.scale ) )
                        {
                            model.scale = "0.2";
                        }

                        var scaleValue = float.Parse (model.scale);
                        var currentScale = element_rectTransform.localScale;
                        element_rectTransform.localScale = currentScale * scaleValue;

                        if (callback != null) {
                            callback ();
                        }

                    }, (string error) => {
                        if (errorCallback != null) {
                            errorCallback (error);
                        }
                    }
                ));

            } else {
                if (errorCallback != null) {
                    errorCallback ("图片URL错误");
                }
            }
        }

        /// <summary>
        /// 创建图片文字
        /// </summary>
        /// <param name="model"></param>
        private void CreatImageText(EImageModel model)
        {
            // Nothing happens for null or empty text; the caption keeps whatever colour, text and
            // transform it had.
            if (!string.IsNullOrEmpty(model.text))
            {
                ImageText.color = ColorModel.HexColorToColor(model.text_color);
                ImageText.text = model.text;

                Transform _parent = ImageTextRectTransform.parent;
                // The caption is moved beside the image during the conversion, so text_matrix is
                // read in the same space as the image's own matrix. Its resulting local position
                // and scale are then re-applied under the original parent, so they act relative to
                // that parent, while the rotation is restored as a world rotation.
                ImageTextRectTransform.SetParent(element_rectTransform.parent);
                DataConversion.GetInstance().ToUnityImageTrans(ImageTextRectTransform, model.text_matrix);

                Vector3 _localPosition = ImageTextRectTransform.localPosition;
                Vector3 _eulerAngles = ImageTextRectTransform.eulerAngles;
                Vector3 _localScale = ImageTextRectTransform.localScale;

                // worldPositionStays is false, so re-parenting does not recompute the transform;
                // the saved values are then written back explicitly.
                ImageTextRectTransform.SetParent(_parent, false);
                ImageTextRectTransform.localPosition = _localPosition;
                ImageTextRectTransform.eulerAngles = _eulerAngles;
                ImageTextRectTransform.localScale = _localScale;
            }
        }

        //返回图片名称
        public string TextureName() {
            // Returns null when there is no object, no RawImage or no texture yet, e.g. before
            // LoadTexture succeeds.
            if ( element_gameObect != null && element_rawImage != null && element_rawImage.texture != null) {
                return element_rawImage.texture.name;
            }
            return null;
        }

        /// <summary>
        /// Reads the texture now on the RawImage, so it is meant to run after LoadTexture, as it
        /// does in Recover.
        /// </summary>
        public ImageProperties GetProperTies(EImageModel model) {
            var properties = new ImageProperties ();
            var textureModel = new TextureModel (model.OssId, model.oss_id, element_rawImage.texture, element_rawImage, 0);
            textureModel.CopyValueTo (properties.textureModel);

            // properties was just created, so this check always passes.
            if (properties != null) {
                // scale falls back to DEFAULT_SCALE only on null, while max_scale and min_scale
                // also fall back on an empty string.
                properties.scale = model.scale == null? ConstValues.DEFAULT_SCALE:float.Parse (model.scale);
                properties.maxScale = model.max_scale == null || model.max_scale ==  string.Empty? ConstValues.MAX_SCALE: float.Parse (model.max_scale);
                properties.minScale = model.min_scale == null || model.min_scale == string.Empty? ConstValues.MIN_SCALE:float.Parse (model.min_scale);
                // Only an is_lock of exactly 1 locks the image; any other value leaves it
                // unlocked.
                properties.isLocked = model.is_lock == 1;
                // Maps 0 to 255 onto 0 to 1, e.g. 128 gives about 0.502.
                properties.alpha = model.transparency / 255f;
                properties.soundId = model.sound_id;
                properties.soundUrl = model.sound_url;
                properties.category_id = model.category_id;
            }

            // When the pose menu currently holds image properties with a texture model, their
            // insert value is carried over onto these new properties.
            if (PoseMenu.Instance != null && PoseMenu.Instance.currentProperty != null) {
                var poseProperties = PoseMenu.Instance.currentProperty as ImageProperties;
                if (poseProperties != null && poseProperties.textureModel != null) {
                    properties.textureModel.insert = poseProperties.textureModel.insert;
                }
            }

            return properties;
        }

        #endregion

        #region 清除
        //销毁
        private void Destory() {
            // The null check lets this run more than once: after the first call element_gameObect
            // is null, so nothing is reset or released again.
            Hide ();
            CloseLoading ();
            if (element_gameObect != null) {
                //销毁前把尺寸恢复 避免对象池 大小异常
                element_rectTransform.sizeDelta = new Vector2 (100, 100);
                // Undoes the scaling in CreatGameObject: a size of 21 with ZoomRatio 1.5 became 31
                // there (31.5 truncated) and rounds back to 21 here.
                ImageText.fontSize = Mathf.RoundToInt (ImageText.fontSize / ConstValues.ZoomRatio);

                LGameobjectPool.Instance.Release (ObjectType.RevievImageElement, element_gameObect);
                element_gameObect = null;
            }
        }

        public void ReversalText(LReviewImageGameObject lImageGameObject)
        {
            // Flips the caption when its world x scale is negative, e.g. under a mirrored image: a
            // local x of 1 under a parent x of -1 becomes -1, which gives a world x of 1 so the
            // text reads the right way round; text whose world x is already positive is left
            // alone.
            Vector3 lossyScale = lImageGameObject.ImageText.gameObject.transform.lossyScale;
            Vector3 localScale = lImageGameObject.ImageText.gameObject.transform.localScale;
            if (lossyScale.x < 0)
            {
                localScale.x *= -1;
                lImageGameObject.ImageText.gameObject.transform.localScale = localScale;
            }
        }
        #endregion

        #region 未完成部分

        public override void Creat(ElementModel model, UnityEngine.Events.UnityAction callback, UnityAction<string> error) {
        }
        #endregion

        /// <summary>
        /// Only tears down the object; it does not remove this element from the page's lists, which
        /// LReviewPageGameObject.Delete clears itself.
        /// </summary>
        public void Delete()
        {
            Destory();
        }
    }
}
