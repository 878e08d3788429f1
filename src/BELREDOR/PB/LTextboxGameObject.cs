/*
 * Puts a text box element on a courseware page. The element is a pooled or given UI object whose
 * RawImage shows a fill texture and whose LInputField holds the text, while an AinterTextBox
 * carries its shape, scale, lock and sound settings. Creat places a new box on the page's top
 * layer with the default style, and Recover rebuilds a saved one from its ETextBoxModel; both go
 * through CreatElement, which loads the fill texture from the texture pool before running their
 * callbacks. Refresh writes the live state back into the stored model, and copying, locking and
 * sound setting call it first. Hide and Show release and reload the texture, keeping the image
 * alpha in a field between them, and Destory hands the object back to the pool.
 */
using System;
using BELREDOR.Courseware;
using BELREDOR.Dialogue;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PictureBooks.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BELREDOR.PB
{
    /// <summary>
    /// Each instance wraps one text box object; element_gameObect is null after Destory until
    /// CreatElement fetches another from the pool.
    /// </summary>
    public class LTextboxGameObject : LElementGamObject
    {
        /// <summary>
        /// Kept with fill_url from the model; Hide releases its pooled texture only when fill_url
        /// is empty.
        /// </summary>
        public string side_url;
        /// <summary>
        /// 图片url
        /// </summary>
        public string fill_url;
        /// <summary>
        /// 文本框资源引用
        /// </summary>
        public AssetItemTrigger assetItemTrigger;
        /// <summary>
        /// 输入框
        /// </summary>
        public LInputField inputField;
        /// <summary>
        /// 文本框自适应
        /// </summary>
        public AinterTextBox ainter_textBox;
        /// <summary>
        /// 文字内容
        /// </summary>
        public RectTransform content_text_rectTransform;
        /// <summary>
        /// 风格
        /// </summary>
        public int style_index = LFontDataManage.DefaultIndex;

        /// <summary>
        /// 是否显示
        /// </summary>
        private float alpha;

        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="parent">父对象</param>
        public LTextboxGameObject(Transform parent)
        {
            // The parent is set first because the pool path of CreatGameObject hangs the new
            // object under it.
            parent_transform = parent;
            CreatGameObject();
        }

        /// <summary>
        /// Wraps an existing object, which keeps its current parent, since CreatGameObject does not
        /// reparent a given target.
        /// </summary>
        public LTextboxGameObject(Transform parent, GameObject target)
        {
            parent_transform = parent;
            CreatGameObject(target);
        }

        /// <summary>
        /// Fills the component fields from the element's object; the object must carry an
        /// LInputField, because its text component is read right after it is fetched.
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
                // Without a target, a TextBoxElement object is taken from the pool and placed
                // under the parent given to the constructor.
                element_gameObect =
                    LGameobjectPool.Instance.Get(ObjectType.TextBoxElement);
                element_rectTransform = element_gameObect.GetComponent<RectTransform>();
                element_rectTransform.SetParent(parent_transform);
            }

            element_rawImage = element_gameObect.GetComponent<RawImage>();
            inputField = element_gameObect.GetComponent<LInputField>();
            ainter_textBox = LUtil.GetComment<AinterTextBox>(element_gameObect);
            content_text_rectTransform = inputField.m_TextComponent
                .GetComponent<RectTransform>();
            assetItemTrigger = element_gameObect.GetComponent<AssetItemTrigger>();
            // An edit of the text marks the book altered, as the other element edits do; a pooled
            // object comes back here, so its listener is taken off first.
            inputField.onEndEdit.RemoveListener(MarkAltered);
            inputField.onEndEdit.AddListener(MarkAltered);
        }

        /// <summary>
        /// Static, so the delegate removed before each AddListener matches the one added on an
        /// earlier pass.
        /// </summary>
        private static void MarkAltered(string text)
        {
            CoursewareManager.IsAlter = true;
        }

        /// <summary>
        /// 加载图层（不显示 不放到layer中）
        /// </summary>
        /// <param name="emodel"></param>
        /// <param name="callback"></param>
        /// <param name="errorCallback"></param>
        protected override void CreatElement(ElementModel emodel, UnityAction callback,
            UnityAction<string> errorCallback)
        {
            // A null model or one of any other type is rejected through errorCallback before
            // anything is changed.
            if ((emodel as ETextBoxModel) == null)
            {
                errorCallback.Invoke("传入模型错误");
                return;
            }

            ETextBoxModel model = emodel as ETextBoxModel;
            // After Destory the object field is null, so a fresh pooled object is fetched here.
            if (element_gameObect == null)
            {
                CreatGameObject();
            }

            page_id = model.page_id;
            element_id = model.element_id;
            // With an empty fill_url no texture is requested: the box is ready at once.
            if (!String.IsNullOrEmpty(model.fill_url))
            {
                // side_url and fill_url are only taken from the model in this branch; with an
                // empty fill_url they keep their earlier values.
                side_url = model.side_url;
                fill_url = model.fill_url;
                SingletonNotMono<LtextureResourePool>.Instance.Get(model.fill_url,
                    model.page_id, new LResourceArgs<Texture2D>(
                        (Texture2D fill_texture) =>
                        {
                            // The image alpha is the model's transparency as a byte, so 255 is
                            // opaque and 128 about half.
                            element_rawImage.color = new Color32(1, 1, 1,
                                (byte)emodel.transparency);
                            element_rawImage.texture = fill_texture;
                            element_rawImage.SetNativeSize();
                            // Replaces the native size just set with the texture size scaled to
                            // the canvas: a 200 by 100 texture with scales of 0.5 becomes 100 by
                            // 50.
                            element_rectTransform.sizeDelta = new Vector2(
                                fill_texture.width * ConstValues.CanvasScaleWidth,
                                fill_texture.height * ConstValues.CanvasScaleHeight);
                            element_rawImage.enabled = true;
                            if (callback != null)
                            {
                                callback.Invoke();
                            }
                        }, (string error) =>
                        {
                            // A failed load is logged and passed on; callback does not run.
                            Debug.LogError(error);
                            errorCallback.Invoke(error);
                        }));
            }
            else if (callback != null)
            {
                callback.Invoke();
            }
        }

        /// <summary>
        /// Adds a newly made box: once the texture is ready it joins the current page on the top
        /// layer with the default style at full opacity. callback is invoked without a null check,
        /// so it must be given.
        /// </summary>
        public override void Creat(ElementModel emodel, UnityAction callback,
            UnityAction<string> errorCallback)
        {
            if ((emodel as ETextBoxModel) == null)
            {
                errorCallback.Invoke("传入模型错误");
                return;
            }

            var model = emodel as ETextBoxModel;
            CreatElement(model,
                () =>
                {
                    LPageManage.Instance.current_pageObject.AddElement(
                        ElementType.TextBox, this);
                    SetLayerOrder(LPageManage.Instance.current_pageObject.TopLayer);

                    TextProperties properties = GetProperTies(model);
                    //设置文本属性
                    ainter_textBox.Init(properties);
                    //设置默认风格
                    SetStyle(style_index);
                    // The loading state is closed here only on success; on failure Destory closes
                    // it.
                    CloseLoading();
                    callback.Invoke();
                }, (string error) =>
                {
                    // On failure the half-made object goes back to the pool before the error is
                    // reported.
                    Destory();
                    errorCallback.Invoke(error);
                });
        }

        /// <summary>
        /// Rebuilds a saved box: the layer is set first, then, once the texture is loaded, the
        /// saved size, transform, style, transparency, font size and lock state.
        /// </summary>
        public override void Recover(ElementModel emodel, UnityAction callback,
            UnityAction<string> errorCallback)
        {
            if ((emodel as ETextBoxModel) == null)
            {
                errorCallback.Invoke("传入模型错误");
                return;
            }

            var model = emodel as ETextBoxModel;
            SetLayerOrder(model.layer);
            CreatElement(model, () =>
            {
                LPageManage.Instance.current_pageObject.AddElement(ElementType.TextBox,
                    this);
                // Runs after CreatElement set the size from the texture, so the saved width and
                // height win.
                element_rectTransform.sizeDelta = new Vector2(model.Width, model.Height);
                DataConversion.GetInstance().ToUnityTrans(element_rectTransform, model.matrix);
                // Refresh stores style_index itself as text_style; here it goes back through
                // GetFontIndex.
                style_index = LFontDataManage.Instance.GetFontIndex(model.text_style);
                TextProperties properties = GetProperTies(model);
                //设置文本属性
                ainter_textBox.Init(properties);
                //设置默认风格
                SetStyle(style_index, model.transparency / 255.0f);
                // SetStyle just applied the style's own font size; the saved size overrides it,
                // scaled to the canvas: text_size 30 with CanvasScaleWidth 0.5 gives 15.
                inputField.m_TextComponent.fontSize =
                    (int)(model.text_size * ConstValues.CanvasScaleWidth);
                // If the saved matrix mirrors the box, the text is flipped back so it reads the
                // right way.
                ReversalText(this);
                if (assetItemTrigger != null)
                {
                    // Here any nonzero is_lock locks the trigger, while GetProperTies sets
                    // isLocked only for exactly 1.
                    assetItemTrigger.isLock = model.is_lock != 0;
                }

                // Unlike Creat, callback may be null here.
                if (callback != null)
                {
                    callback.Invoke();
                }
            }, (string error) =>
            {
                Destory();
                errorCallback.Invoke(error);
            });
        }

        /// <summary>
        /// Builds AinterTextBox settings from the model. float.Parse throws on a null or malformed
        /// scale string and reads it with the current culture's decimal separator.
        /// </summary>
        public TextProperties GetProperTies(ETextBoxModel model)
        {
            TextProperties properties = new TextProperties();
            // shape holds the padding string Refresh writes, left|top|right|bottom, such as
            // 20|12|20|16.
            properties.sharp = model.shape;
            properties.scale = float.Parse(model.scale);
            properties.minScale = float.Parse( model.min_scale);
            properties.maxScale = float.Parse( model.max_scale);
            properties.isLocked = model.is_lock == 1;

            // transparency 0 to 255 maps to 0 to 1: 128 gives about 0.502.
            properties.alpha = model.transparency / 255f;
            // Only direction 2 picks a box type; any other value leaves boxType at its default.
            if (model.direction == 2)
                properties.boxType = TextBoxType.HorizontalWithBubble;
            properties.text = model.text;
            properties.soundId = model.sound_id;
            properties.soundUrl = model.sound_url;
            return properties;
        }

        /// <summary>
        /// Order matters: Hide saves the alpha and frees the texture before the object, reset to
        /// 100 by 100 and unlocked for its next user, returns to the pool. Clearing
        /// element_gameObect makes a later CreatElement fetch a new object.
        /// </summary>
        private void Destory()
        {
            Hide();
            CloseLoading();
            if (element_gameObect != null)
            {
                element_rectTransform.sizeDelta = new Vector2(100, 100);
                assetItemTrigger.isLock = false;
                LGameobjectPool.Instance.Release(ObjectType.TextBoxElement,
                    element_gameObect);
                element_gameObect = null;
            }
            // The text is cleared through the field that still points at the released object's
            // input field, even when no object was held.
            inputField.text = null;
        }

        /// <summary>
        /// Keeps the image alpha for Show, then makes the image fully transparent and drops its
        /// texture.
        /// </summary>
        public override void Hide()
        {
            alpha = element_rawImage.color.a;
            element_rawImage.color = new Color(1, 1, 1, 0);
            element_rawImage.texture = null;
            // The pooled texture is released under the same url and page id it was loaded with;
            // side_url is used only when fill_url is empty.
            if (!string.IsNullOrEmpty(fill_url))
            {
                SingletonNotMono<LtextureResourePool>.Instance.Clear(fill_url,
                    page_id);
            }
            else if (!string.IsNullOrEmpty(side_url))
            {
                SingletonNotMono<LtextureResourePool>.Instance.Clear(side_url,
                    page_id);
            }
        }

        public override void Show()
        {
            // Shared by both paths below; with no fill image it runs with null, so the image is
            // left without a texture.
            ResourceAction<Texture2D> show = (Texture2D t) =>
            {
                element_rawImage.color = new Color(1, 1, 1, alpha);
                // The style comes back with the saved transparency and font size.
                int fontSize = inputField.m_TextComponent.fontSize;
                SetStyle(style_index, alpha);
                inputField.m_TextComponent.fontSize = fontSize;
                element_rawImage.texture = t;
            };
            // A box without a fill image gets its style back at once; others reload from
            // fill_url only, even if Hide cleared side_url.
            if (String.IsNullOrEmpty(fill_url))
            {
                show(null);
                return;
            }
            // A failed reload is only logged, so the box stays transparent and without a texture.
            SingletonNotMono<LtextureResourePool>.Instance.Get(fill_url, page_id,
                new LResourceArgs<Texture2D>(show, (string error) => { Debug.LogError(error); }));
        }

        /// <summary>
        /// Copies the live state into the stored model for element_id and returns that same object,
        /// so later changes to it, as in GetSoundId, land in the courseware data.
        /// </summary>
        public override ElementModel Refresh()
        {
            ETextBoxModel model =
                CoursewareManager.GetElement(element_id) as ETextBoxModel;

            // Width and height come from the laid-out rect, not from sizeDelta.
            var rect = element_rectTransform.rect;
            float width = rect.width;
            float height = rect.height;

            model.group_id = ConstValues.DEFAULT_GROUP_ID;//没有在组中
            model.Width = width;
            model.Height = height;
            model.matrix = DataConversion.GetInstance()
                .ToMatrixStr(element_rectTransform);
            model.side_url = this.side_url;
            model.fill_url = this.fill_url;
            model.text = inputField.text;
            model.layer = element_layer;
            model.fill_color =
                ColorModel.ColorToHexColor((LFontDataManage.Instance.GetFontItem(style_index)
                    .FillColor));
            // The border color is saved equal to the fill color.
            model.side_color = model.fill_color;
            model.text_color =
                ColorModel.ColorToHexColor(LFontDataManage.Instance.GetFontItem(style_index)
                    .TextColor);
            // Undoes the scaling in Recover, truncated: font size 15 with CanvasScaleWidth 0.5 is
            // stored as 30.
            model.text_size = (int)(inputField.m_TextComponent.fontSize /
                                    ConstValues.CanvasScaleWidth);
            model.text_style = style_index;
            // Taken from the text color's alpha, which SetStyle gives the same value as the image:
            // 0.5 stores 127 after truncation.
            model.transparency = (int)(inputField.m_TextComponent.color.a * 255);
            Vector4 padding = ResetTextRectTransform();
            // Padding is stored as whole numbers, left|top|right|bottom, so fractions are cut off.
            model.shape = String.Format("{0}|{1}|{2}|{3}", (int)padding.x, (int)padding.y,
                (int)padding.z, (int)padding.w);
            model.is_lock = assetItemTrigger.isLock ? 1 : 0;
            return model;
        }

        /// <summary>
        /// Applies a font style: its font size, its fill color on the image and its text color on
        /// the text, both with the given alpha, then passes the fill to AinterTextBox and rechecks
        /// the bubble. Callers that must keep a saved font size set it again afterwards, as Recover
        /// and Show do.
        /// </summary>
        public void SetStyle(int index, float transparency = 1.0f)
        {
            style_index = index;
            FontItem font = LFontDataManage.Instance.GetFontItem(style_index);
            inputField.m_TextComponent.fontSize = (int)font.GetSize;
            element_rawImage.color = new Color(font.FillColor.r, font.FillColor.g,
                font.FillColor.b, transparency);
            inputField.m_TextComponent.color = new Color(font.TextColor.r,
                font.TextColor.g, font.TextColor.b, transparency);
            ainter_textBox.MProperties.insideColor = element_rawImage.color;
            ainter_textBox.mAdaptive.CheckTextBoxBubble();
        }

        /// <summary>
        /// Flips the whole box horizontally, then flips the text back so only the shape appears
        /// mirrored.
        /// </summary>
        public override void MirrorElement()
        {
            var s = element_rectTransform.localScale;
            element_rectTransform.localScale = new Vector3(-s.x, s.y, s.z);
            ReversalText(this);
        }

        /// <summary>
        /// Removes the box from the current page's element list before handing the object back;
        /// Delete only does the second part.
        /// </summary>
        public override void DeleteElement()
        {
            SingletonNotMono<LPageManage>.Instance.current_pageObject.DeleteElement(
                ElementType.TextBox, this);
            Destory();
        }

        public void Delete()
        {
            Destory();
        }

        #region 复制等
        /// <summary>
        /// Copies this box onto newObj, an object already in place: a new model with its own id is
        /// added, and the copy gets this box's urls, style, page, lock state and settings, but no
        /// texture is loaded for it.
        /// </summary>
        public override LElementGamObject CopyElementInGroup(GameObject newObj)
        {
            // Refresh first so the source model holds the current text, size and style.
            Refresh();
            ETextBoxModel sourceModel =
                CoursewareManager.GetElement(ElementType.TextBox, element_id) as
                    ETextBoxModel;
            ETextBoxModel copyModel =
                CoursewareManager.AddElement(ElementType.TextBox) as ETextBoxModel;

            // The new id is kept aside and put back after the field copy, so the copy keeps its
            // own id.
            int newId = copyModel.element_id;
            LUtil.CopyTextboxElementMode(sourceModel, copyModel);
            copyModel.element_id = newId;

            var current = LPageManage.Instance.current_pageObject;
            // newObj keeps its current parent; the page transform is stored but not applied.
            LTextboxGameObject copy = new LTextboxGameObject(current.page_element_transform, newObj);
            current.AddElement(ElementType.TextBox, copy);
            copy.fill_url = fill_url;
            copy.side_url = side_url;
            copy.style_index = style_index;
            copy.page_id = page_id;
            copy.assetItemTrigger.isLock = assetItemTrigger.isLock;
            copy.element_id = copyModel.element_id;

            ReversalText(copy);
            TextProperties properties = copy.GetProperTies(copyModel);
            //设置文本属性
            copy.ainter_textBox.Init(properties);
            //设置默认风格
            copy.SetStyle(copy.style_index, copyModel.transparency / 255f);
            return copy;
        }
        
        /// <summary>
        /// Copies this box to copyModel, shifted by copyPostion, on the page's top layer, and
        /// rebuilds it through Recover, reusing gamObject when it is a text box. The copy is
        /// returned at once, before Recover's callback runs if the texture loads later.
        /// </summary>
        public override LElementGamObject CopyElement(Vector3 copyPostion,
            ElementModel copyModel, LElementGamObject gamObject)
        {
            Refresh();
            ElementBaseModel sourceModel =
                CoursewareManager.GetElement(element_id);
            int newId = copyModel.element_id;
            LUtil.CopyTextboxElementMode(sourceModel as ETextBoxModel,
                copyModel as ETextBoxModel);
            copyModel.element_id = newId;

            Vector3 localPosition = element_rectTransform.localPosition;
            // Only x and y shift: a box at (100, 50) copied with (20, -20) lands at (120, 30).
            localPosition.x += copyPostion.x;
            localPosition.y += copyPostion.y;
            // Rotation is read in world space, scale in local space.
            Vector3 eulerAngles = element_rectTransform.eulerAngles;
            Vector3 localScale = element_rectTransform.localScale;
            copyModel.matrix =
                DataConversion.GetInstance().ToMatrixStr(localPosition, eulerAngles, localScale);
            copyModel.layer = LPageManage.Instance.current_pageObject.TopLayer;
            LTextboxGameObject copy = gamObject as LTextboxGameObject;
            // A null gamObject or one of another type is replaced by a new pooled box under the
            // page's element transform.
            if (copy == null)
                copy = new LTextboxGameObject(LPageManage.Instance
                    .current_pageObject.page_element_transform);
            copy.Recover(copyModel, () =>
            {
                // Repeats the ReversalText check after Recover's own; the text is flipped only if
                // its world x scale is still negative.
                Vector3 lossyScale = copy.inputField.m_TextComponent.gameObject
                    .transform.lossyScale;
                var scale = copy.inputField.m_TextComponent.gameObject.transform
                    .localScale;
                if (lossyScale.x < 0)
                {
                    scale.x *= -1;
                    copy.inputField.m_TextComponent.gameObject.transform
                        .localScale =
                        scale;
                }
            }, null);
            return copy;
        }

        /// <summary>
        /// 设置在组中的对象 false 不是真正的删除
        /// </summary>
        /// <param name="isTrigger"></param>
        public override void SetInGroupItem(bool isTrigger)
        {
            // true marks the box as a group member and disables text editing; false turns editing
            // back on.
            base.SetInGroupItem(isTrigger);
            if (element_gameObect != null)
            {
                // The trigger is looked up again if the field is empty.
                if (assetItemTrigger == null)
                {
                    assetItemTrigger = element_gameObect.GetComponent<AssetItemTrigger>();
                }

                assetItemTrigger.isGroupItem = isTrigger;
                inputField.enabled = !isTrigger;
            }
        }
        #endregion

        /// <summary>
        /// Reads the text viewport's insets as padding (left, top, right, bottom) in
        /// canvas-independent units; nothing is changed. offsetMax is negative for an inset, hence
        /// the negations: offsetMin (10, 8), offsetMax (-10, -6) and scales of 0.5 give (20, 12,
        /// 20, 16).
        /// </summary>
        public Vector4 ResetTextRectTransform()
        {
            var padding = new Vector4(0, 0, 0, 0);
            var sizeDelta = content_text_rectTransform.sizeDelta;
            var viewport = inputField.textViewport;
            padding.x = viewport.offsetMin.x;
            padding.y = -viewport.offsetMax.y;
            padding.z = -viewport.offsetMax.x;
            padding.w = viewport.offsetMin.y;
            padding.x /= ConstValues.CanvasScaleWidth;
            padding.z /= ConstValues.CanvasScaleWidth;
            padding.w /= ConstValues.CanvasScaleHeight;
            padding.y /= ConstValues.CanvasScaleHeight;
            return padding;
        }

        /// <summary>
        /// Acts on the given box, not this one: when the text's world x scale is negative, its
        /// local x scale is negated. With the box at -1 and the text at 1, the text becomes -1 and
        /// reads normally; mirroring back leaves the text at -1 under a box at 1, and the next call
        /// returns it to 1.
        /// </summary>
        public void ReversalText(LTextboxGameObject textbox)
        {
            var lossyScale = textbox.inputField.m_TextComponent.gameObject
                .transform.lossyScale;
            var scale = textbox.inputField.m_TextComponent.gameObject.transform
                .localScale;
            if (lossyScale.x < 0)
            {
                scale.x *= -1;
                textbox.inputField.m_TextComponent.gameObject.transform
                    .localScale =
                    scale;
            }
        }

        /// <summary>
        /// Toggles the lock: Refresh stores the current lock as is_lock, so 1 - is_lock is its
        /// opposite, and a locked box (1) becomes unlocked (0).
        /// </summary>
        public override void Lock()
        {
            int lockState = 1 - Refresh().is_lock;
            assetItemTrigger.isLock = lockState != 0;
            ainter_textBox.MProperties.isLocked = assetItemTrigger.isLock;
        }

        /// <summary>
        /// Sets the lock as given, without toggling.
        /// </summary>
        public override void LockIngroup(bool isLock)
        {
            assetItemTrigger.isLock = isLock;
            ainter_textBox.MProperties.isLocked = isLock;
        }

        /// <summary>
        /// Gives the model a fresh id from ConstValues.GetID on each call and returns it;
        /// AinterTextBox receives it only through SetSoundUrl.
        /// </summary>
        public override int GetSoundId()
        {
            ElementModel model = Refresh();
            model.sound_id = ConstValues.GetID();
            return model.sound_id;
        }

        /// <summary>
        /// Stores the url in the model and passes both the model's sound id and url to
        /// AinterTextBox.
        /// </summary>
        public override void SetSoundUrl(string url)
        {
            ElementModel model = Refresh();
            model.sound_url = url;
            ainter_textBox.MProperties.soundId = model.sound_id;
            ainter_textBox.MProperties.soundUrl = model.sound_url;
        }
    }
}
