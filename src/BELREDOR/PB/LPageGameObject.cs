/*
 * Builds and runs one editor page on a pooled page object: Creat fetches the object, stretches it
 * over the parent, finds its Element and EduGuide children and shows the background. The
 * background is either a gradient of colours (theme_id -1, set by ShowColor) or a texture from the
 * texture pool keyed by URL and page id (ShowTexture); ChangeTexture and ChangeColor also copy the
 * new theme fields into the current page model. Elements are kept in lists by type for lookup,
 * saving, hiding, showing and deletion, while guides keep their order for numbering and their
 * change events go to listeners keyed by element id. Delete returns everything to its pools and
 * empties the lists.
 */
using System.Collections.Generic;
using BELREDOR.Courseware;
using BELREDOR.Net.Json;
using BELREDOR.PictureBooks.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BELREDOR.PB
{
    /// <summary>
    /// 绘本编辑页: a pooled page object with its "Element", "EduGuide" and "Draw" roots, its
    /// background (an image, or a colour gradient when theme_id is -1), the elements on it by
    /// type, the highest and lowest layer in use, its drawing and its teaching guides.
    /// </summary>
    public class LPageGameObject
    {
        /// <summary>
        /// Set by the constructor; Creat puts the page object under it.
        /// </summary>
        public Transform parent_transform;
        public string page_id;
        /// <summary>
        /// -1 means a colour background; otherwise the id whose texture last loaded. theme_url and
        /// theme_color follow the same choice, one of them being null.
        /// </summary>
        public int theme_id;
        /// <summary>
        /// Together with page_id this forms the texture pool key that ReleaseTexture gives back, so
        /// it must hold the URL that was actually loaded.
        /// </summary>
        public string theme_url;
        public string theme_color;
        public GameObject page_gameObect;
        public RawImage page_rawImage;
        /// <summary>
        /// Fetched lazily and set to null when a texture replaces the colours, so the next
        /// ShowColor looks it up again.
        /// </summary>
        public Gradient page_gradient;
        public RectTransform page_rectTransform;
        //页元素父节点
        public Transform page_element_transform;
        //页导读父节点
        public Transform page_eduGuide_transform;

        public int TopLayer { get; set; }
        public int BottomLayer { get; set; }
        public LDrawGameObject LDrawGameObject { get; set; }

        /// <summary>
        /// All four types are present from the start, so indexing by any of them never throws;
        /// AddElement ignores other types.
        /// </summary>
        private readonly Dictionary<ElementType, List<LElementGamObject>> elements = new Dictionary<ElementType, List<LElementGamObject>>
        {
            { ElementType.Image, new List<LElementGamObject>() },
            { ElementType.TextBox, new List<LElementGamObject>() },
            { ElementType.Dynamic, new List<LElementGamObject>() },
            { ElementType.Group, new List<LElementGamObject>() }
        };
        /// <summary>
        /// List order is the guides' numbering: AddEduGuideGameObject returns the new count, and
        /// deletion renumbers the rest from 1.
        /// </summary>
        private readonly List<LEduGuideGameObject> eduGuides = new List<LEduGuideGameObject>();
        /// <summary>
        /// At most one listener per element id; adding another for the same id replaces the first.
        /// </summary>
        private readonly Dictionary<int, UnityAction<EduGuideModel>> eduGuideListeners = new Dictionary<int, UnityAction<EduGuideModel>>();

        /// <summary>
        /// Only stores the parent; nothing is built until Creat.
        /// </summary>
        public LPageGameObject(Transform parent)
        {
            parent_transform = parent;
        }

        /// <summary>
        /// Builds the page filling its parent and shows its background; complete runs once the
        /// background is up, or failed to load.
        /// </summary>
        public void Creat(PageModel model, UnityAction complete)
        {
            // A pooled object may keep layout from earlier use, so the steps below reset it:
            // anchors 0 to 1 with zero offsets stretch it over the parent, and the scale goes back
            // to one.
            page_gameObect = LGameobjectPool.Instance.Get(ObjectType.PageItem);
            page_rectTransform = page_gameObect.GetComponent<RectTransform>();
            // Find gives null when the child is absent; GetChildernCount and TopElements depend on
            // this one.
            page_element_transform = page_rectTransform.Find("Element");
            page_eduGuide_transform = page_rectTransform.Find("EduGuide");
            page_rectTransform.SetParent(parent_transform, false);
            page_rectTransform.anchorMin = Vector2.zero;
            page_rectTransform.anchorMax = Vector2.one;
            page_rectTransform.offsetMin = Vector2.zero;
            page_rectTransform.offsetMax = Vector2.zero;
            page_rectTransform.localScale = Vector3.one;
            page_rawImage = page_gameObect.GetComponent<RawImage>();
            // Set before ShowTexture, because the texture pool key and its later release both use
            // page_id.
            page_id = model.page_id;
            // A colour page finishes at once; a texture page finishes in the load callback.
            if (model.theme_id == -1)
            {
                ShowColor(model.theme_color);
                complete?.Invoke();
            }
            else
            {
                // A failed load is only logged and complete still runs, so the caller goes on
                // without a background; the theme fields then keep their earlier values.
                ShowTexture(model.theme_id, model.theme_url, complete, error =>
                {
                    Debug.LogError(error);
                    complete?.Invoke();
                });
            }
        }

        #region 背景
        public void ChangeTexture(ThemeModel model, UnityAction complete, UnityAction<string> error)
        {
            // The page model is updated only after the texture loads; on error it stays as it was.
            ShowTexture(model.theme_id, model.url, () =>
            {
                KeepBackground();
                complete?.Invoke();
            }, error);
        }

        public void ChangeColor(ColorModel model, UnityAction complete, UnityAction<string> error)
        {
            // The two hex strings are joined into one and handed to ShowColor, whose first parsed
            // colour becomes the top and last the bottom.
            ShowColor(model.top_color_value + model.bottom_color_value);
            KeepBackground();
            complete?.Invoke();
        }

        private void KeepBackground()
        {
            // Writes into the courseware's current page model, not into one held here, so it is
            // right only while this page's model is the current one.
            PageModel model = CoursewareManager.CurrentPM;
            model.theme_id = theme_id;
            model.theme_url = theme_url;
            model.theme_color = theme_color;
        }

        private void ShowColor(string color)
        {
            // Must run before theme_url is cleared: ReleaseTexture uses the old URL to give the
            // texture back to the pool.
            ReleaseTexture();
            theme_id = -1;
            theme_url = null;
            theme_color = color;
            page_rawImage.texture = null;
            page_rawImage.color = Color.white;
            Color[] colors = ColorModel.HexColorsToColors(color);
            if (page_gradient == null)
            {
                page_gradient = page_gameObect.GetComment<Gradient>();
            }
            // No parsed colours leaves the previous gradient untouched; a single colour sets top
            // and bottom to the same value.
            if (colors.Length > 0)
            {
                page_gradient.ColorTop = colors[0];
                page_gradient.ColorBottom = colors[colors.Length - 1];
            }
        }

        /// <summary>
        /// The old background image is given back to the texture pool only once the new one is
        /// loaded.
        /// </summary>
        private void ShowTexture(int themeId, string url, UnityAction complete, UnityAction<string> error)
        {
            // With no URL nothing changes and complete runs; error is not called.
            if (string.IsNullOrEmpty(url))
            {
                complete?.Invoke();
                return;
            }
            // When Get returns false, error is called with a message naming the URL.
            bool loading = SingletonNotMono<LtextureResourePool>.Instance.Get(url, page_id, new LResourceArgs<Texture2D>(texture =>
            {
                // The old texture is released only when the URL differs, so Show reloading the
                // page's own background keeps its pool entry: with theme_url "a" and url "a"
                // nothing is released.
                if (url != theme_url)
                {
                    ReleaseTexture();
                }
                theme_id = themeId;
                theme_url = url;
                theme_color = null;
                if (page_gradient == null)
                {
                    page_gradient = page_gameObect.GetComponent<Gradient>();
                }
                // The gradient component is destroyed at once, leaving the raw image to show only
                // the texture.
                if (page_gradient != null)
                {
                    Object.DestroyImmediate(page_gradient);
                    page_gradient = null;
                }
                page_rawImage.texture = texture;
                page_rawImage.color = Color.white;
                complete?.Invoke();
            }, x => error?.Invoke(x)));
            if (!loading)
            {
                error?.Invoke("背景图片无法加载：" + url);
            }
        }

        /// <summary>
        /// Gives back the entry keyed by theme_url and page_id, as requested in ShowTexture; it
        /// does not clear theme_url, so callers reset it themselves.
        /// </summary>
        private void ReleaseTexture()
        {
            if (!string.IsNullOrEmpty(theme_url))
            {
                SingletonNotMono<LtextureResourePool>.Instance.Clear(theme_url, page_id);
            }
        }
        #endregion

        #region 元素
        public void AddElement(ElementType type, LElementGamObject element)
        {
            // An element already in its list is not added twice.
            if (elements.TryGetValue(type, out List<LElementGamObject> list) && !list.Contains(element))
            {
                list.Add(element);
            }
        }

        public void DeleteElement(ElementType type, LElementGamObject element)
        {
            // Only removes it from the list; the element's object is not destroyed here.
            if (elements.TryGetValue(type, out List<LElementGamObject> list))
            {
                list.Remove(element);
            }
        }

        public LElementGamObject GetElementById(int element_id, ElementType type)
        {
            // Returns the first element with the id, or null when none matches.
            return elements.TryGetValue(type, out List<LElementGamObject> list) ? list.Find(x => x.element_id == element_id) : null;
        }

        /// <summary>
        /// The element whose interaction component was touched; null for guides and for an element
        /// not on this page.
        /// </summary>
        public LElementGamObject GetLElementGamObjectByAinterBase(ElementType type, AInterBase aInterBase)
        {
            // Each type is matched against its own interaction field, so the type passed must be
            // the element's real type.
            switch (type)
            {
                case ElementType.Image:
                    return elements[ElementType.Image].Find(x => (x as LImageGameObject).ainert_Image == aInterBase);
                case ElementType.TextBox:
                    return elements[ElementType.TextBox].Find(x => (x as LTextboxGameObject).ainter_textBox == aInterBase);
                case ElementType.Group:
                    return elements[ElementType.Group].Find(x => (x as LGroupGameObject).ainter_group == aInterBase);
                case ElementType.Dynamic:
                    return elements[ElementType.Dynamic].Find(x => (x as LEDynamicGameObject).ainert_Image == aInterBase);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Images, text boxes and animated figures, grouped or not.
        /// </summary>
        public int GetElementCount()
        {
            // Groups are left out, and grouped children stay in their own type lists, so each is
            // counted once: two images and a text box in a group give 3.
            return elements[ElementType.Image].Count + elements[ElementType.TextBox].Count + elements[ElementType.Dynamic].Count;
        }

        public int GetChildernCount()
        {
            // Counts direct children of the Element root, so elements nested in a group count as
            // that group's one child.
            return page_element_transform.childCount;
        }

        /// <summary>
        /// The elements that lie on the page itself, not in a group: the ones that have layers of
        /// their own.
        /// </summary>
        internal List<LElementGamObject> TopElements()
        {
            List<LElementGamObject> list = new List<LElementGamObject>();
            foreach (List<LElementGamObject> items in elements.Values)
            {
                // Elements with no RectTransform, or whose parent is a group, are skipped.
                list.AddRange(items.FindAll(x => x.element_rectTransform != null && x.element_rectTransform.parent == page_element_transform));
            }
            return list;
        }

        /// <summary>
        /// Writes every element's state into its model; groups come last, so their children end
        /// with the group's id and matrices.
        /// </summary>
        public void Save()
        {
            // Each list is copied with ToArray so a Refresh that changes the lists cannot break
            // the loop.
            foreach (ElementType type in new ElementType[] { ElementType.Image, ElementType.TextBox, ElementType.Dynamic, ElementType.Group })
            {
                foreach (LElementGamObject element in elements[type].ToArray())
                {
                    element.Refresh();
                }
            }
            // Guides are refreshed after every element.
            eduGuides.ForEach(x => x.Refresh());
        }
        #endregion

        #region 教学指引
        /// <summary>
        /// Returns the guide's number on the page, counted from 1.
        /// </summary>
        public int AddEduGuideGameObject(LEduGuideGameObject guide)
        {
            eduGuides.Add(guide);
            // The listener is looked up when the guide changes, so listeners added or replaced
            // later still receive its changes.
            guide.onChanged += model =>
            {
                if (eduGuideListeners.TryGetValue(model.element_id, out UnityAction<EduGuideModel> listener))
                {
                    listener(model);
                }
            };
            return eduGuides.Count;
        }

        public void ActiveGuideGameObject(int id, bool active)
        {
            // The first guide whose model has the id; an unknown id does nothing.
            LEduGuideGameObject guide = eduGuides.Find(x => x.model.element_id == id);
            if (guide != null)
            {
                guide.SetActive(active);
            }
        }

        public void onShowEudGuid(UnityAction<List<EduGuideModel>> callback)
        {
            // The callback receives a new list of the guides' models in numbering order.
            callback(eduGuides.ConvertAll(x => x.model));
        }

        public void addEudGuidListern(int id, UnityAction<EduGuideModel> listener)
        {
            eduGuideListeners[id] = listener;
        }

        public void removeEudGuidListern(int id)
        {
            eduGuideListeners.Remove(id);
        }

        /// <summary>
        /// Deletes the guide and its model, numbers the others again and returns how many are
        /// left.
        /// </summary>
        public int DeleteEudGuidListern(int id)
        {
            eduGuideListeners.Remove(id);
            LEduGuideGameObject guide = eduGuides.Find(x => x.model.element_id == id);
            if (guide != null)
            {
                guide.Delete();
                eduGuides.Remove(guide);
                // Example: deleting the second of guides 1, 2, 3 renumbers the other two 1 and 2.
                for (int i = 0; i < eduGuides.Count; i++)
                {
                    eduGuides[i].SetIndex(i + 1);
                }
            }
            return eduGuides.Count;
        }
        #endregion

        #region 显示隐藏删除
        public void Hide()
        {
            // The background texture stays loaded while hidden; Show reloads it under the same URL
            // without releasing it.
            page_gameObect.SetActive(false);
            foreach (List<LElementGamObject> items in elements.Values)
            {
                items.ForEach(x => x.Hide());
            }
            if (LDrawGameObject != null)
            {
                LDrawGameObject.Hide();
            }
        }

        public void Show(UnityAction complete)
        {
            page_gameObect.SetActive(true);
            // For a colour page theme_url is null, so this completes at once and the gradient
            // stays as it was.
            ShowTexture(theme_id, theme_url, complete, error =>
            {
                Debug.LogError(error);
                complete?.Invoke();
            });
            foreach (List<LElementGamObject> items in elements.Values)
            {
                items.ForEach(x => x.Show());
            }
            if (LDrawGameObject != null)
            {
                LDrawGameObject.Show();
            }
        }

        /// <summary>
        /// Gives the page, its elements and guides back to their pools; the models stay.
        /// </summary>
        public void Delete()
        {
            // The image drops its texture before the pool entry is given back.
            page_rawImage.texture = null;
            ReleaseTexture();
            // Groups go first, over a copy, because deleting a group may change the lists.
            foreach (LElementGamObject group in elements[ElementType.Group].ToArray())
            {
                group.DeleteElement();
            }
            elements[ElementType.Image].ForEach(x => (x as LImageGameObject).Delete());
            elements[ElementType.TextBox].ForEach(x => (x as LTextboxGameObject).Delete());
            elements[ElementType.Dynamic].ForEach(x => (x as LEDynamicGameObject).Delete());
            if (LDrawGameObject != null)
            {
                LDrawGameObject.DeleteElement();
            }
            eduGuides.ForEach(x => x.Release());
            LGameobjectPool.Instance.Release(ObjectType.PageItem, page_gameObect);
            // The lists are emptied only after every element has been given back; the theme fields
            // are not reset.
            foreach (List<LElementGamObject> items in elements.Values)
            {
                items.Clear();
            }
            eduGuides.Clear();
            eduGuideListeners.Clear();
        }
        #endregion
    }
}
