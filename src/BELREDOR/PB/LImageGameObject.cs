/*
 * Builds and manages one image element on a picture book page, on a pooled UI object whose
 * components are cached by CreatGameObject, so that method must run before any other member is
 * used. Creat makes a new element on the top layer, and Recover rebuilds one from a saved model.
 * Both go through CreatElement, then LoadTexture, which fetches the texture from
 * LtextureResourePool either as an asset bundle keyed by oss id or by URL. The success callback
 * registers the element with the current page and initialises AInterImage with ImageProperties.
 * Refresh writes the live state back into the model held by CoursewareManager, and Destory resets
 * the object and returns it to the pool.
 */
using UnityEngine;
using BELREDOR.Courseware;
using BELREDOR.Net;
using BELREDOR.Net.Json;
using UnityEngine.Events;
using BELREDOR.Misc;
using BELREDOR.PictureBooks.UI;
using UnityEngine.UI;

namespace BELREDOR.PB
{
    /// <summary>
    /// 图片类元素
    /// </summary>
    public class LImageGameObject : LElementGamObject
    {
        /// <summary>
        /// Numeric id from the model's OssId; LoadTexture and SetPos use it as the prefix of asset
        /// bundle names.
        /// </summary>
        public int oss_id;
        public string oss_url;
        /// <summary>
        /// Pool key of a bundle-loaded texture, in the form "oss_id+textureName". It is null after
        /// a URL load. SetPos uses it to clear the old texture before loading another one.
        /// </summary>
        public string abReasoureName;
        public AInterImage ainert_Image;
        public AssetItemTrigger assetItemTrigger;
        public Text ImageText;
        public RectTransform ImageTextRectTransform;
        /// <summary>
        /// The caption's font size before ZoomRatio, put back when the object returns to the pool.
        /// </summary>
        private int textFontSize;

        /// <summary>
        /// AssetBundle资源加载对象
        /// </summary>
        private static ResourceAction<string> assetBundleLoadCallback;

        /// <summary>
        /// Only stores the parent. No GameObject exists until CreatGameObject runs, either directly
        /// or through CreatElement.
        /// </summary>
        public LImageGameObject(Transform parent)
        {
            parent_transform = parent;
        }

        /// <summary>
        /// A given target is adopted as it stands, with no reparenting, which is how
        /// CopyElementInGroup uses it. Without a target, an object is taken from the pool and put
        /// under parent_transform. Each call caches the RawImage, AInterImage, caption and
        /// AssetItemTrigger components.
        /// </summary>
        public override void CreatGameObject(GameObject target = null)
        {
            if (target != null)
            {
                element_gameObect = target;
                element_rectTransform = element_gameObect.GetComponent<RectTransform>();
            }
            else
            {
                element_gameObect = LGameobjectPool.Instance.Get(ObjectType.ImageElement);
                element_rectTransform = element_gameObect.GetComponent<RectTransform>();
                element_rectTransform.SetParent(parent_transform);
            }
            element_rawImage = element_gameObect.GetComponent<RawImage>();
            ainert_Image = element_gameObect.GetComponent<AInterImage>();
            // The caption comes from AInterImage, and later members use ImageText without checking
            // it.
            ImageText = ainert_Image.MText;
            ImageTextRectTransform = ImageText.rectTransform;
            assetItemTrigger = element_gameObect.GetComponent<AssetItemTrigger>();
            // Scales the caption font by ZoomRatio. For example, 20 with a ratio of 1.5 gives 30;
            // Destory puts 20 back.
            textFontSize = ImageText.fontSize;
            ImageText.fontSize = (int)(ImageText.fontSize * ConstValues.ZoomRatio);
        }

        /// <summary>
        /// Creates the GameObject only when there is none yet, so a second call reuses the existing
        /// one. It copies the page and element ids and then calls callback synchronously. The error
        /// path is taken only when the model is not an EImageModel.
        /// </summary>
        protected override void CreatElement(ElementModel emodel, UnityAction callback, UnityAction<string> errorCallback)
        {
            if (emodel as EImageModel != null)
            {
                EImageModel image = emodel as EImageModel;
                if (element_gameObect == null)
                {
                    CreatGameObject();
                }
                page_id = image.page_id;
                element_id = image.element_id;
                if (callback != null)
                {
                    callback();
                }
            }
            else
            {
                if (errorCallback != null)
                {
                    errorCallback("传入模型错误");
                }
            }
        }

        /// <summary>
        /// Rebuilds a saved element in a fixed order: create, set the layer, load the texture, then
        /// apply size, matrix, properties, caption and lock. Any failure returns the object to the
        /// pool through Destory.
        /// </summary>
        public override void Recover(ElementModel emodel, UnityAction callback, UnityAction<string> errorCallback)
        {
            if (emodel as EImageModel != null)
            {
                EImageModel model = emodel as EImageModel;
                CreatElement(model, () =>
                {
                    SetLayerOrder(model.layer);
                    LoadTexture(model.name, model, () =>
                    {
                        // Replaces the texture-derived size that LoadTexture set with the saved
                        // width and height, so a restored element keeps its stored size.
                        element_rectTransform.sizeDelta = new Vector2(model.Width, model.Height);
                        // Registration with the page happens only after the texture has loaded, so
                        // a failed load never leaves a half-built element on the page.
                        SingletonNotMono<LPageManage>.Instance.current_pageObject.AddElement(ElementType.Image, this);
                        DataConversion.GetInstance().ToUnityTrans(element_rectTransform, model.matrix);
                        ImageProperties properes = GetProperTies(model);
                        ainert_Image.Init(properes);
                        CreatImageText(model);
                        // Runs after the caption transform is set, so a caption that ends up
                        // mirrored by a negative parent scale is flipped back.
                        ReversalText(this);
                        if (assetItemTrigger != null)
                        {
                            // Any nonzero is_lock locks the trigger. GetProperTies, by contrast,
                            // treats only exactly 1 as locked.
                            assetItemTrigger.isLock = model.is_lock != 0;
                        }
                        if (callback != null)
                        {
                            callback();
                        }
                    },
                    (error) =>
                    {
                        Destory();
                        if (errorCallback != null)
                        {
                            errorCallback(error);
                        }
                    });
                }, (error) =>
                {
                    Destory();
                    if (errorCallback != null)
                    {
                        errorCallback(error);
                    }
                });
            }
            else
            {
                if (errorCallback != null)
                {
                    errorCallback("传入模型错误");
                }
            }
        }

        /// <summary>
        /// 根据URL加载图片
        /// </summary>
        /// <param name="name"></param>
        /// <param name="emodel"></param>
        /// <param name="callback"></param>
        /// <param name="errorCallback"></param>
        private void LoadTexture(string name, ElementModel emodel, UnityAction callback, UnityAction<string> errorCallback)
        {
            // An oss_id takes precedence over oss_url. The callbacks run when the pool delivers
            // the texture, and in both branches sizing and scaling happen before callback.
            EImageModel model = emodel as EImageModel;
            if (!string.IsNullOrEmpty(model.oss_id))
            {
                oss_id = model.OssId;
                string abName = oss_id.ToString();
                // name picks a named texture inside the bundle. For example, oss id 42 and name
                // "walk" request "42+walk". Creat passes null, so only "42" is requested.
                if (!string.IsNullOrEmpty(name))
                {
                    abName = abName + "+" + name;
                }
                SingletonNotMono<LtextureResourePool>.Instance.GetABTexture(
                    abName, model.page_id, new LResourceArgs<Texture2D>(
                        (t2d) =>
                        {
                            // Built from the delivered texture's name, not from the requested
                            // name.
                            abReasoureName = oss_id + "+" + t2d.name;
                            // transparency becomes the alpha byte, so 128 gives a half transparent
                            // image.
                            element_rawImage.color = new Color32(255, 255, 255, (byte)emodel.transparency);
                            element_rawImage.texture = t2d;
                            element_rawImage.SetNativeSize();
                            // Overrides the native size with the canvas scale. For example, a
                            // texture 200 pixels wide with CanvasScaleWidth 0.5 gets a width of
                            // 100.
                            element_rectTransform.sizeDelta = new Vector2(t2d.width * ConstValues.CanvasScaleWidth, t2d.height * ConstValues.CanvasScaleHeight);
                            var vscale = float.Parse(model.scale);
                            var localScale = element_rectTransform.localScale;
                            // Multiplies the current local scale instead of setting it. For
                            // example, a local scale of 1 and a model scale of "1.5" give 1.5.
                            element_rectTransform.localScale = localScale * vscale;
                            if (callback != null)
                            {
                                callback();
                            }
                        },
                        (error) =>
                        {
                            if (errorCallback != null)
                            {
                                errorCallback(error);
                            }
                        })
                );
            }
            else if (!string.IsNullOrEmpty(model.oss_url))
            {
                oss_url = model.oss_url;
                SingletonNotMono<LtextureResourePool>.Instance.Get(
                    model.oss_url,
                    model.page_id,
                    new LResourceArgs<Texture2D>(
                        (t2d) =>
                        {
                            // URL textures have no bundle key, so a later SetPos has nothing to
                            // clear from the pool.
                            abReasoureName = null;
                            element_rawImage.color = new Color32(255, 255, 255, (byte)emodel.transparency);
                            element_rawImage.texture = t2d;
                            element_rawImage.SetNativeSize();
                            element_rectTransform.sizeDelta = new Vector2(t2d.width * ConstValues.CanvasScaleWidth, t2d.height * ConstValues.CanvasScaleHeight);
                            var vscale = float.Parse(model.scale);
                            var localScale = element_rectTransform.localScale;
                            element_rectTransform.localScale = localScale * vscale;
                            if (callback != null)
                            {
                                callback();
                            }
                        },
                        (error) =>
                        {
                            if (errorCallback != null)
                            {
                                errorCallback(error);
                            }
                        })
                );
            }
            else
            {
                // Reached when the model has neither an oss id nor a URL.
                if (errorCallback != null)
                {
                    errorCallback("图片URL错误");
                }
            }
        }

        /// <summary>
		/// 计算字的长度
		/// </summary>
		/// <param name="message">文章</param>
		/// <param name="tex">text芯片</param>
		/// <returns></returns>
		private int CalculateLengthOfText(string message, Text tex)
        {
            // Sums the advance widths of every character in pixels at the text's font size and
            // style. RequestCharactersInTexture runs first so that GetCharacterInfo can find the
            // glyphs. For example, three characters with advances 10, 12 and 10 give 32.
            int totalLength = 0;
            Font myFont = tex.font;
            myFont.RequestCharactersInTexture(message, tex.fontSize, tex.fontStyle);
            CharacterInfo characterInfo = new CharacterInfo();
            char[] arr = message.ToCharArray();
            foreach (char c in arr)
            {
                myFont.GetCharacterInfo(c, out characterInfo, tex.fontSize);
                totalLength += characterInfo.advance;
            }
            return totalLength;
        }

        /// <summary>
        /// Creates a new element on the current page's top layer. Unlike Recover, it keeps the size
        /// the texture gives and applies no saved matrix or lock.
        /// </summary>
        public override void Creat(ElementModel emodel, UnityAction callback, UnityAction<string> errorCallback)
        {
            if (emodel as EImageModel != null)
            {
                EImageModel model = emodel as EImageModel;
                CreatElement(model, () =>
                {
                    LoadTexture(null, model, () =>
                    {
                        SetLayerOrder(SingletonNotMono<LPageManage>.Instance.current_pageObject.TopLayer);
                        SingletonNotMono<LPageManage>.Instance.current_pageObject.AddElement(ElementType.Image, this);
                        ImageProperties properes = GetProperTies(model);
                        ainert_Image.Init(properes);
                        // Hides the loading indicator once the element is ready. The wrong-model
                        // path below closes it as well.
                        CloseLoading();
                        CreatImageText(model);
                        if (callback != null)
                        {
                            callback();
                        }
                    },
                    (error) =>
                    {
                        // On a failed load, the model record is also removed from
                        // CoursewareManager if it exists, so the failed element does not remain in
                        // the courseware. Recover does not do this.
                        if (CoursewareManager.GetElement(ElementType.Image, model.element_id) != null)
                        {
                            CoursewareManager.DeleteElement(ElementType.Image, model.element_id);
                        }
                        Destory();
                        if (errorCallback != null)
                        {
                            errorCallback(error);
                        }
                    });
                }, (error) =>
                {
                    Destory();
                    if (errorCallback != null)
                    {
                        errorCallback(error);
                    }
                });
            }
            else
            {
                if (errorCallback != null)
                {
                    errorCallback("传入模型错误");
                }
                CloseLoading();
            }
        }

        /// <summary>
        /// 文本创建
        /// </summary>
        /// <param name="model"></param>
        private void CreatImageText(EImageModel model)
        {
            // An empty model text leaves the caption untouched.
            if (!string.IsNullOrEmpty(model.text))
            {
                ImageText.color = ColorModel.HexColorToColor(model.text_color);
                ImageText.text = model.text;
                Transform parent = ImageTextRectTransform.parent;
                ImageTextRectTransform.SetParent(element_rectTransform.parent); //子物体，需要先掉到父物体，和背景同级别，才可以设置其在true的时候起坐标值
                // The text matrix is applied in the coordinate space of the image's own parent,
                // and the resulting local values are captured below.
                DataConversion.GetInstance().ToUnityImageTrans(ImageTextRectTransform, model.text_matrix);

                Vector3 localPosition = ImageTextRectTransform.localPosition;
                Vector3 eulerAngles = ImageTextRectTransform.eulerAngles;
                Vector3 localScale = ImageTextRectTransform.localScale;

                ImageTextRectTransform.SetParent(parent, false);  //作为背景的父物体不改变其自身localpositon,rotation,scale
                // Position and scale are restored as local values under the image. However,
                // eulerAngles is the world rotation, so the caption keeps the world rotation it
                // had under the page parent instead of inheriting the image's rotation.
                ImageTextRectTransform.localPosition = localPosition;
                ImageTextRectTransform.eulerAngles = eulerAngles;
                ImageTextRectTransform.localScale = localScale;
            }
        }

        /// <summary>
        /// 获取图片名字
        /// </summary>
        /// <returns></returns>
        public string TextureName()
        {
            // Returns null when there is no GameObject, no RawImage or no texture.
            if (element_gameObect != null && element_rawImage != null && element_rawImage.texture != null)
            {
                return element_rawImage.texture.name;
            }
            return null;
        }

        /// <summary>
        /// 从元素模型中获取属性
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ImageProperties GetProperTies(EImageModel model)
        {
            ImageProperties properes = new ImageProperties();
            int order = 0;
            if (!string.IsNullOrEmpty(model.name))
            {
                // The order comes from the model name through ABHelper and is stored as a byte in
                // the TextureModel.
                order = ABHelper.GetOrderName(model.name);
            }
            TextureModel textureModel = new TextureModel(
                model.OssId,
                model.oss_id,
                element_rawImage.texture,
                element_rawImage,
                (byte)order
                );
            textureModel.CopyValueTo(properes.textureModel);
            if (properes != null)
            {
                // A null string falls back to the matching ConstValues default; otherwise the
                // string is parsed as a float.
                properes.scale = model.scale == null ? ConstValues.DEFAULT_SCALE : float.Parse(model.scale);
                properes.maxScale = model.max_scale == null ? ConstValues.MAX_SCALE : float.Parse(model.max_scale);
                properes.minScale = model.min_scale == null ? ConstValues.MIN_SCALE : float.Parse(model.min_scale);
                properes.isLocked = model.is_lock == 1;
                // Converts the 0–255 transparency to a 0–1 alpha, so 255 gives 1.0 and 51 gives
                // 0.2.
                properes.alpha = model.transparency / 255.0f;
                properes.soundId = model.sound_id;
                properes.soundUrl = model.sound_url;
                properes.category_id = model.category_id;
            }
            // When the pose menu has a current image property, its insert value is carried over
            // into the new properties.
            if (PoseMenu.Instance != null && PoseMenu.Instance.currentProperty != null)
            {
                var poseProperties = PoseMenu.Instance.currentProperty as ImageProperties;
                if (poseProperties != null && poseProperties.textureModel != null)
                {
                    properes.textureModel.insert = poseProperties.textureModel.insert;
                }
            }
            return properes;
        }

        /// <summary>
        /// 关闭图片资源
        /// </summary>
        private void Destory()
        {
            Hide();
            CloseLoading();
            if (element_gameObect != null)
            {
                element_rectTransform.sizeDelta = new Vector2(100, 100);
                assetItemTrigger.isLock = false;
                LGameobjectPool.Instance.Release(ObjectType.ImageElement, element_gameObect);
                element_gameObect = null;
            }
            if (ImageText != null)
            {
                ImageText.fontSize = textFontSize;
                DeletImageText();
            }
        }

        /// <summary>
        /// 数据刷新,返回模型
        /// </summary>
        /// <returns></returns>
        public override ElementModel Refresh()
        {
            // Writes into the model fetched by element_id and returns that same instance. The
            // matrix and group are always written; the other fields are written only when a
            // texture is present.
            EImageModel emodel = CoursewareManager.GetElement(element_id) as EImageModel;
            emodel.matrix = DataConversion.GetInstance().ToMatrixStr(element_rectTransform);
            emodel.group_id = ConstValues.DEFAULT_GROUP_ID;
            if (element_rawImage != null)
            {
                if (element_rawImage.texture != null)
                {
                    Texture texture = element_rawImage.texture;
                    emodel.name = texture.name;
                    // Size is the texture's pixel size times the canvas scale, as in LoadTexture,
                    // and does not include localScale.
                    emodel.Width = texture.width * ConstValues.CanvasScaleWidth;
                    emodel.Height = texture.height * ConstValues.CanvasScaleHeight;
                    emodel.layer = element_layer;
                    // Converts alpha back to 0–255 with truncation, so an alpha of 0.5 gives 127.
                    emodel.transparency = (int)(element_rawImage.color.a * 255);
                    if (ImageText != null)
                    {
                        emodel.text = ImageText.text;
                        emodel.text_color = ColorModel.ColorToHexColor(ImageText.color);
                        // Stores the font size after the ZoomRatio scaling that CreatGameObject
                        // applied.
                        emodel.text_size = ImageText.fontSize;
                        emodel.text_name = SingletonNotMono<LFontNameManage>.Instance.GetName(ImageText.font);
                        emodel.text_matrix = DataConversion.GetInstance().ToMatrixImage(ImageText.transform);
                    }
                    emodel.is_lock = assetItemTrigger.isLock ? 1 : 0;
                }
            }
            return emodel;
        }

        /// <summary>
        /// 镜像
        /// </summary>
        public override void MirrorElement()
        {
            base.MirrorElement();
            var scale = element_rectTransform.localScale;
            element_rectTransform.localScale = new Vector3(-scale.x, scale.y, scale.z);
            ReversalText(this);
        }

        /// <summary>
        /// 删除图片
        /// </summary>
        public override void DeleteElement()
        {
            SingletonNotMono<LPageManage>.Instance.current_pageObject.DeleteElement(ElementType.Image, this);
            Destory();
        }

        /// <summary>
        /// 删除文本
        /// </summary>
        public void DeletImageText()
        {
            // Restores the caption's default text, size and colour, then drops the reference.
            // Later uses of ImageText need CreatGameObject to fetch it again.
            if (ImageText != null)
            {
                ImageText.text = string.Empty;
                ImageTextRectTransform.sizeDelta = new Vector2(100, 100);
                ImageText.color = ConstValues.ImageFontColor;
                ImageText = null;
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        public void Delete()
        {
            Destory();
        }

        /// <summary>
        /// Copies the source model's fields into copyModel while keeping copyModel's own id. It
        /// then offsets the local position, puts the copy on the top layer and rebuilds it through
        /// Recover. For example, a local position of (10, 20) and copyPostion (5, -5) give (15,
        /// 15), with z unchanged.
        /// </summary>
        public override LElementGamObject CopyElement(Vector3 copyPostion, ElementModel copyModel, LElementGamObject gamObject)
        {
            var oldModel = CoursewareManager.GetElement(element_id);
            var elementId = copyModel.element_id;
            LUtil.CopyImageElementMode(oldModel as EImageModel, copyModel as EImageModel);
            copyModel.element_id = elementId;
            var localPos = element_rectTransform.localPosition;
            localPos.x = localPos.x + copyPostion.x;
            localPos.y = localPos.y + copyPostion.y;
            Vector3 eulerAngle = element_rectTransform.eulerAngles;
            Vector3 localScale = element_rectTransform.localScale;
            copyModel.matrix = DataConversion.GetInstance().ToMatrixStr(localPos, eulerAngle, localScale);
            copyModel.layer = SingletonNotMono<LPageManage>.Instance.current_pageObject.TopLayer;
            var copy = gamObject as LImageGameObject;
            if (copy == null)
            {
                copy = new LImageGameObject(SingletonNotMono<LPageManage>.Instance.current_pageObject.page_element_transform);
            }
            // Called with null callbacks, so a failed copy is not reported to the caller.
            copy.Recover(copyModel, null, null);
            ReversalText(copy);
            return copy;
        }

        /// <summary>
        /// Clones into newObj, which already carries the texture, so no load happens. Refresh runs
        /// first so the source model reflects the current transform before its fields are copied
        /// into a new model from AddElement.
        /// </summary>
        public override LElementGamObject CopyElementInGroup(GameObject newObj)
        {
            Refresh();
            var oldModel = CoursewareManager.GetElement(ElementType.Image, element_id) as EImageModel;
            var newModel = CoursewareManager.AddElement(ElementType.Image) as EImageModel;
            var id = newModel.element_id;
            LUtil.CopyImageElementMode(oldModel, newModel);
            newModel.element_id = id;
            LImageGameObject copy = new LImageGameObject(SingletonNotMono<LPageManage>.Instance.current_pageObject.page_element_transform);
            // CreatGameObject adopts newObj without reparenting and multiplies its already scaled
            // font by ZoomRatio again; the next two lines undo that.
            copy.CreatGameObject(newObj);
            // The copied caption was scaled with its source, so it keeps the source's sizes.
            copy.textFontSize = textFontSize;
            copy.ImageText.fontSize = ImageText.fontSize;
            copy.oss_id = oss_id;
            copy.oss_url = oss_url;
            copy.abReasoureName = abReasoureName;
            copy.page_id = page_id;
            copy.element_id = newModel.element_id;
            copy.assetItemTrigger.isLock = assetItemTrigger.isLock;
            SingletonNotMono<LPageManage>.Instance.current_pageObject.AddElement(ElementType.Image, copy);
            ImageProperties properes = copy.GetProperTies(newModel);
            ReversalText(copy);
            copy.ainert_Image.Init(properes);
            // Reapplies the copied transparency as the alpha, as LoadTexture does.
            copy.element_rawImage.color = new Color32(255, 255, 255, (byte)newModel.transparency);
            return copy;
        }

        /// <summary>
        /// Swaps the texture for another one from the same oss id bundle, for example "42+sit". The
        /// previous bundle texture is cleared from the pool first. An empty name does nothing.
        /// </summary>
        public void SetPos(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                if (!string.IsNullOrEmpty(abReasoureName))
                {
                    element_rawImage.texture = null;
                    SingletonNotMono<LtextureResourePool>.Instance.Clear(abReasoureName, page_id);
                }
                abReasoureName = oss_id + "+" + name;
                SingletonNotMono<LtextureResourePool>.Instance.GetABTexture(
                    abReasoureName,
                    page_id,
                    new LResourceArgs<Texture2D>(
                        (texture) =>
                        {
                            element_rawImage.texture = texture;
                            element_rawImage.SetNativeSize();
                            // Sized to the canvas as LoadTexture does.
                            element_rectTransform.sizeDelta = new Vector2(texture.width * ConstValues.CanvasScaleWidth, texture.height * ConstValues.CanvasScaleHeight);
                            // Keeps the texture held by AInterImage's properties in step with the
                            // texture shown.
                            ainert_Image.MProperties.textureModel.tex = texture;
                        },
                        (error) =>
                        {
                            // Failures are only logged. If an older bundle texture was cleared,
                            // the image is left without a texture.
                            Debug.LogWarning(error);
                        }
                    )
                );
            }
        }

        /// <summary>
        /// Fetches the trigger if it is not cached yet, and marks it as a group member only when a
        /// GameObject exists.
        /// </summary>
        public override void SetInGroupItem(bool isTrigger)
        {
            base.SetInGroupItem(isTrigger);
            if (element_gameObect != null)
            {
                if (assetItemTrigger == null)
                {
                    assetItemTrigger = element_gameObect.GetComponent<AssetItemTrigger>();
                }
                assetItemTrigger.isGroupItem = isTrigger;
            }
        }

        /// <summary>
        /// Acts on the caption of the given object, which may not be this one. It flips the local x
        /// only when the world x scale is negative. For example, with the image mirrored to -1 and
        /// the caption at local 1, the world scale is -1, so the local scale becomes -1 and the
        /// world scale becomes +1.
        /// </summary>
        public void ReversalText(LImageGameObject lImageGameObject)
        {
            var currenLossyScale = lImageGameObject.ImageText.gameObject.transform.lossyScale;
            var currentScale = lImageGameObject.ImageText.gameObject.transform.localScale;
            if (currenLossyScale.x < 0)
            {
                currentScale.x *= -1;
                lImageGameObject.ImageText.gameObject.transform.localScale = currentScale;
                Debug.Log(currentScale);
            }
        }

        /// <summary>
        /// Toggles the lock from the refreshed model: is_lock 0 becomes locked and 1 becomes
        /// unlocked. The new state is copied into the properties.
        /// </summary>
        public override void Lock()
        {
            int isLockInt = 1 - Refresh().is_lock;//再次刷新设置图片解锁状态
            assetItemTrigger.isLock = isLockInt != 0;
            ainert_Image.MProperties.isLocked = assetItemTrigger.isLock;
        }

        /// <summary>
        /// Sets the lock state directly on both the trigger and the properties, without reading the
        /// model.
        /// </summary>
        public override void LockIngroup(bool isLock)
        {
            assetItemTrigger.isLock = isLock;
            ainert_Image.MProperties.isLocked = isLock;
        }

        /// <summary>
        /// Assigns a newly generated sound id to the model on every call. The properties get the id
        /// only when SetSoundUrl runs.
        /// </summary>
        public override int GetSoundId()
        {
            var model = Refresh();
            model.sound_id = ConstValues.GetID();
            return model.sound_id;
        }

        /// <summary>
        /// Stores the URL in the refreshed model and copies both the sound id and the URL into
        /// AInterImage's properties.
        /// </summary>
        public override void SetSoundUrl(string url)
        {
            var model = Refresh();
            model.sound_url = url;
            this.ainert_Image.MProperties.soundId = model.sound_id;
            this.ainert_Image.MProperties.soundUrl = model.sound_url;
        }
    }
}
