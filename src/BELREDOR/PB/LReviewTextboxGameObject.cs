/*
 * Builds and restores one text box element on a review page from an ETextBoxModel. The game object
 * either comes from the object pool or wraps an existing one, and its RawImage, input field and
 * AinterTextBox are looked up once. Recover loads the fill image through CreatElement, then
 * registers the box with the current page, lays it out and applies style and font size. A failed
 * load hands the object back to the pool. Hide and Show drop and reload the fill texture in the
 * shared texture pool while keeping the box's transparency, and Delete returns the object to the
 * pool.
 */
using BELREDOR.Misc;
using BELREDOR.PictureBooks.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BELREDOR.PB
{
    public class LReviewTextboxGameObject : LElementGamObject
    {
        public string side_url;
        public string fill_url;
        public LInputField inputField;
        public AinterTextBox ainter_textBox;
        public int style_index = LFontDataManage.DefaultIndex;
        public RectTransform content_text_rectTransform;

        private float alpha;

        /// <summary>
        /// A new box takes its object from the pool and parents it to parent; the second
        /// constructor wraps target as it is, without reparenting it.
        /// </summary>
        public LReviewTextboxGameObject(Transform parent)
        {
            this.parent_transform = parent;
            CreatGameObject();
        }
        public LReviewTextboxGameObject(Transform parent,GameObject target)
        {
            this.parent_transform = parent;
            CreatGameObject(target);
        }

        public override void CreatGameObject(GameObject target = null)
        {
            if (target != null)
            {
                element_gameObect = target;
                element_rectTransform = element_gameObect.GetComponent<RectTransform>();
            }
            else
            {
                element_gameObect = LGameobjectPool.Instance.Get(ObjectType.RevievTextBoxElement);
                element_rectTransform = element_gameObect.GetComponent<RectTransform>();
                element_rectTransform.SetParent(parent_transform);
            }
            element_rawImage = element_gameObect.GetComponent<RawImage>();
            inputField = element_gameObect.GetComponent<LInputField>();
            ainter_textBox = LUtil.GetComment<AinterTextBox>(element_gameObect);
            content_text_rectTransform = inputField.m_TextComponent.GetComponent<RectTransform>();
        }

        protected override void CreatElement(Net.Json.ElementModel emodel, UnityAction callback, UnityAction<string> errorCallback)
        {
            if(emodel is Net.Json.ETextBoxModel)
            {
                Net.Json.ETextBoxModel model = emodel as Net.Json.ETextBoxModel;
                // A box released by Destory has no object left, so loading it again takes a fresh
                // one from the pool.
                if (element_gameObect == null)
                {
                    CreatGameObject();
                }
                this.page_id = model.page_id;
                this.element_id = model.element_id;
                // Nothing is loaded when fill_url is empty: a box without a fill image is ready at
                // once.
                if (!string.IsNullOrEmpty(model.fill_url))
                {
                    // side_url is kept only for boxes that also have a fill image.
                    this.side_url = model.side_url;
                    this.fill_url = model.fill_url;
                    // The texture is requested by url and page id. On success the box is sized to
                    // the texture scaled by the canvas factors, e.g. a 200x100 texture with both
                    // factors 1.5 becomes 300x150, and only then is the image enabled and callback
                    // run.
                    SingletonNotMono<LtextureResourePool>.Instance.Get(model.fill_url,model.page_id, new LResourceArgs<Texture2D>((fill_texture) =>
                    {
                        element_rawImage.color = new Color32(1,1,1,(byte)emodel.transparency);
                        element_rawImage.texture = fill_texture;
                        element_rawImage.SetNativeSize();
                        element_rectTransform.sizeDelta = new Vector2(fill_texture.width * ConstValues.CanvasScaleWidth, fill_texture.height * ConstValues.CanvasScaleHeight);
                        element_rawImage.enabled = true;

                        if (callback != null)
                        {
                            callback();
                        }
                    }, (error) =>
                    {
                        Debug.LogError(error);
                        errorCallback(error);
                    }));
                }
                else if (callback != null)
                {
                    callback();
                }
            }
            else
            {
                errorCallback("传入模型错误");
            }
        }

        public override void Creat(Net.Json.ElementModel emodel, UnityAction callback, UnityAction<string> errorCallback)
        {
        }
        public override void Recover(Net.Json.ElementModel emodel, UnityAction callback, UnityAction<string> errorCallback)
        {
            if (emodel is Net.Json.ETextBoxModel)
            {
                Net.Json.ETextBoxModel model = emodel as Net.Json.ETextBoxModel;

                SetLayerOrder(model.layer);
                CreatElement(model,()=> {

                    // Registration needs LReviewPageManage to have a current page, which its
                    // Recover sets before the page's elements load.
                    SingletonNotMono<LReviewPageManage>.Instance.current_pageObject.AddElement(ElementType.TextBox, this);

                    // The model's width and height are set after CreatElement's texture-based
                    // size, so the model's values win.
                    element_rectTransform.sizeDelta = new Vector2(model.Width, model.Height);
                    DataConversion.GetInstance().ToUnityTrans(element_rectTransform, model.matrix);
                    style_index = LFontDataManage.Instance.GetFontIndex(model.text_style);
                    TextProperties properties = GetProperTies(model);
                    ainter_textBox.Init(properties);
                    // SetStyle assigns the style's font size, so the model's text size is applied
                    // after it; swapping these two lines would lose the model's size.
                    SetStyle(style_index, model.transparency / 255f);
                    inputField.m_TextComponent.fontSize =(int)( model.text_size * ConstValues.CanvasScaleWidth);
                    ReversalText(this);
                    if (callback != null)
                    {
                        callback();
                    }
                }, (error) =>
                {
                    // On a failed load the half-built box is hidden and its object returned to the
                    // pool before the error is passed on.
                    Destory();
                    errorCallback(error);
                });
                
            }
            else
            {
                errorCallback("传入模型错误");
            }
        }
  

        public TextProperties GetProperTies(Net.Json.ETextBoxModel model)
        {
            TextProperties properties = new TextProperties();
            properties.sharp = model.shape;
            // float.Parse throws on a scale string that is not a number, and it reads the string
            // in the current culture.
            properties.scale = float.Parse(model.scale);
            properties.minScale = float.Parse(model.min_scale);
            properties.maxScale = float.Parse(model.max_scale);
            properties.isLocked = model.is_lock == 1;
            // Transparency is stored as 0 to 255, e.g. 128 gives about 0.502.
            properties.alpha = model.transparency / 255f;
            // Only direction 2 sets a box type; every other direction keeps the TextProperties
            // default.
            if (model.direction == 2)
            {
                properties.boxType = TextBoxType.HorizontalWithBubble;
            }
            properties.text = model.text;

            properties.soundId = model.sound_id;
            properties.soundUrl = model.sound_url;
            return properties;
        }

        private void Destory()
        {
            Hide();
            CloseLoading();
            if (element_gameObect != null)
            {
                // The size is reset to 100x100 so the pooled object starts at a fixed size when it
                // is reused.
                element_rectTransform.sizeDelta = new Vector2(100,100);
                LGameobjectPool.Instance.Release(ObjectType.RevievTextBoxElement, element_gameObect);
                element_gameObect = null;
            }
            inputField.text = null;
        }
        public override void Hide()
        {
            // Alpha is saved before it is zeroed so that Show can bring the same transparency
            // back.
            alpha = element_rawImage.color.a;
            element_rawImage.color = new Color(1, 1, 1, 0);
            element_rawImage.texture = null;
            // The texture is dropped from the pool under the same url and page id it was loaded
            // with, and the fill url takes precedence over the side url.
            if (!string.IsNullOrEmpty(fill_url))
            {
                SingletonNotMono<LtextureResourePool>.Instance.Clear(fill_url, page_id);
            }
            else if (!string.IsNullOrEmpty(side_url))
            {
                SingletonNotMono<LtextureResourePool>.Instance.Clear(side_url, page_id);
            }
        }
        /// <summary>
        /// Show reloads only fill_url and puts the style back with the saved transparency and
        /// font size; a box without a fill image gets its style back at once.
        /// </summary>
        public override void Show()
        {
            ResourceAction<Texture2D> show = (t) =>
            {
                element_rawImage.color = new Color(1, 1, 1, alpha);
                // SetStyle would overwrite the current font size with the style's size, so the
                // size is read here and written back afterwards.
                int fontSize = inputField.m_TextComponent.fontSize;
                SetStyle(style_index, alpha);
                inputField.m_TextComponent.fontSize = fontSize;
                element_rawImage.texture = t;

            };
            if (string.IsNullOrEmpty(fill_url))
            {
                // show(null) leaves the image with no texture.
                show(null);
                return;
            }
            SingletonNotMono<LtextureResourePool>.Instance.Get(fill_url, page_id, new LResourceArgs<Texture2D>(show, (error) =>
            {
                Debug.LogError(error);
            }));
        }

        public void SetStyle(int index,float transparency = 1)
        {
            this.style_index = index;

            FontItem font = LFontDataManage.Instance.GetFontItem(style_index);
            // Font size, fill colour and text colour all come from the style at index, and only
            // alpha comes from transparency, so the default of 1 draws the box opaque.
            inputField.m_TextComponent.fontSize = (int)font.GetSize;
            //处理调色到透明问题
            element_rawImage.color = new Color(font.FillColor.r, font.FillColor.g, font.FillColor.b, transparency);
            inputField.m_TextComponent.color = new Color(font.TextColor.r, font.TextColor.g, font.TextColor.b, transparency);
            // The AinterTextBox inside colour is kept equal to the image colour, and then its
            // bubble is checked again.
            ainter_textBox.MProperties.insideColor = element_rawImage.color;
            ainter_textBox.mAdaptive.CheckTextBoxBubble();
        }
        /// <summary>
        /// 还原文本框内暑直接
        /// </summary>
        public Vector4 ResetTextRectTransform()
        {
            // Padding comes from the text viewport's offsets: x is left, y top, z right and w
            // bottom, each divided by the canvas scale. For example, offsetMin.x 20 with
            // CanvasScaleWidth 2 gives x 10, and offsetMax.y -30 with CanvasScaleHeight 1.5 gives
            // y 20.
            Vector4 new_padding = new Vector4(0, 0, 0, 0);
            Vector2 new_size = content_text_rectTransform.sizeDelta;
            RectTransform mask_rectTransform = inputField.textViewport;

            new_padding.x = mask_rectTransform.offsetMin.x;
            new_padding.y = -mask_rectTransform.offsetMax.y;
            new_padding.z = -mask_rectTransform.offsetMax.x;
            new_padding.w = mask_rectTransform.offsetMin.y;

            new_padding.x /= ConstValues.CanvasScaleWidth;
            new_padding.z /= ConstValues.CanvasScaleWidth;
            new_padding.w /= ConstValues.CanvasScaleHeight;
            new_padding.y /= ConstValues.CanvasScaleHeight;
            return new_padding;
        }

        public void ReversalText(LReviewTextboxGameObject textbox)
        {
            //text是否翻转
            Vector3 lossyScale = textbox.inputField.m_TextComponent.gameObject.transform.lossyScale;
            Vector3 localScale = textbox.inputField.m_TextComponent.gameObject.transform.localScale;
            // A negative world x scale means a parent mirrors the box, and flipping the text's
            // local x cancels that. For example, a parent at -1 and local 1 gives local -1 and
            // world 1, so the text reads forward. Nothing changes when the world scale is
            // positive.
            if (lossyScale.x < 0)
            {
                localScale.x *= -1;
                textbox.inputField.m_TextComponent.gameObject.transform.localScale = localScale;
            }
        }

        public void Delete()
        {
            Destory();
        }
    }
}
