/*
 * Holds one review page: its pooled page object, its background and the element objects placed on
 * it. Creat must run first, because it takes the page object from LGameobjectPool, finds the
 * Element, TempElement and EduGuide children, and sets the background either as a colour gradient
 * or as a texture from LtextureResourePool. Element objects are then registered by type through
 * AddElement, for instance by LReviewImageGameObject once its picture has loaded. They can be
 * looked up by element id or by their AInter component's ResourceId. Show and Hide pass visibility
 * down to them, and Delete tears them down and returns the page object to the pool.
 */
using System.Collections.Generic;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Misc;
using BELREDOR.Draw;
using MEC;
using BELREDOR.Net.Json;
using System.Linq;
using BELREDOR.PictureBooks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BELREDOR.Service;
using BELREDOR.Dialogue;
using BELREDOR.Courseware;

namespace BELREDOR.PB {
    /// <summary>
    /// 绘本评论页
    /// </summary>
    public class LReviewPageGameObject {

        #region 成员属性
        /// <summary>
        /// Given at construction; Creat places the page object under it.
        /// </summary>
        public Transform parent_transform;
        //页ID
        public string page_id;
        //绘本页背景
        public string theme_url;
        //绘本页的背景颜色
        public string theme_color;
        //绘本页的背景ID
        public int theme_id;

        //页上的元素游戏对象
        private List<LReviewImageGameObject> lImageGameObjects = new List<LReviewImageGameObject>();
        /// <summary>
        /// These per-type lists are filled only through AddElement and emptied through
        /// DeleteElement or at the end of Delete; nothing stops the same object from being listed
        /// twice.
        /// </summary>
        private List<LReviewTextboxGameObject> lTextboxGameObjects = new List<LReviewTextboxGameObject>();
        private List<LReviewGroupGameObject> lGroupGameObjects = new List<LReviewGroupGameObject>();
        private List<LReviewEDynamicGameObject> lEDynamicObjects = new List<LReviewEDynamicGameObject>();//动态图对象

        //页涂鸦游戏对象
        private LDrawGameObject lDrawGameObject;

        //页gameobject 页rawimage 页gradient
        public GameObject page_gameObect;

        /// <summary>
        /// page_rawImage, page_rectTransform and the three child transforms are all assigned in
        /// Creat, so they are null until it has run.
        /// </summary>
        public RawImage page_rawImage;

        /// <summary>
        /// Present only on colour themes: Creat adds it when theme_id is -1 and destroys it for any
        /// other theme.
        /// </summary>
        public Gradient page_gradient;

        public RectTransform page_rectTransform;

        //页元素父节点
        public Transform page_element_transform;
        //页元素(临时，组元素)父节点
        public Transform page_elemebt_temp_transform;
        //页导读父节点
        public Transform page_eduGuide_transform;

        private FilterCamera filterCamera;
        #endregion

        #region 成员方法

        /// <summary>
        /// 根据ID查询元素
        /// </summary>
        /// <param name="element_id"></param>
        /// <returns></returns>
        public LElementGamObject GetElementById(int element_id,ElementType type) {

            // Groups are not searched, so the Group type, like any other unlisted type, returns
            // null; within a list the first element with that id wins.
            switch (type) {

                case ElementType.Image:

                    return lImageGameObjects.Find(x =>x.element_id.Equals(element_id));

                case ElementType.TextBox:

                    return lTextboxGameObjects.Find(x => x.element_id.Equals(element_id));

                case ElementType.Dynamic:

                    return lEDynamicObjects.Find(x => x.element_id.Equals(element_id));

                default:

                    return null;
            }

        }

        /// <summary>
        /// 获得页下面的涂鸦对象
        /// </summary>
        public LDrawGameObject LDrawGameObject {
            get {
                return lDrawGameObject;
            }

            // Assigned from outside; Hide, Show and Delete act on it only when it is non-null.
            set {
                lDrawGameObject = value;
            }
        }

        /// <summary>
        /// 页元素数量
        /// </summary>
        /// <returns></returns>
        public int GetElementCount() {
            // Counts only images and textboxes; groups, dynamic images and the doodle are left
            // out, so this can differ from GetChildernCount.
            return (lImageGameObjects.Count+lTextboxGameObjects.Count );
        }

        /// <summary>
        /// 页元素父节点下的子对象数量
        /// </summary>
        /// <returns></returns>
        public int GetChildernCount() {
            // Counts the direct children of the Element node, whatever created them; this needs
            // Creat to have run, since that node is found there.
            return page_element_transform.childCount;
        }

        /// <summary>
        /// 添加一个元素
        /// </summary>
        /// <param name="model"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public void AddElement(ElementType type, LElementGamObject gamObject) {

            // `as` gives null when gamObject is not the type the case names, and that null is what
            // is then stored; unlisted types are ignored.
            switch (type) {

                case ElementType.Image:

                    lImageGameObjects.Add(gamObject as LReviewImageGameObject);

                    break;

                case ElementType.TextBox:

                    lTextboxGameObjects.Add(gamObject as LReviewTextboxGameObject);

                    break;

                case ElementType.Group:

                    lGroupGameObjects.Add(gamObject as LReviewGroupGameObject);

                    break;

                case ElementType.Dynamic:

                    lEDynamicObjects.Add(gamObject as LReviewEDynamicGameObject);

                    break;

                default:

                    break;
            }
        }

        /// <summary>
        /// 删除一个元素
        /// </summary>
        /// <param name="model"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public void DeleteElement(ElementType type, LElementGamObject gamObject) {

            switch (type) {

                case ElementType.Image:

                    var image = gamObject as LReviewImageGameObject;

                    // Remove drops only the first matching entry, so an object listed twice stays
                    // in the list once.
                    if (lImageGameObjects.Contains(image)) {
                        lImageGameObjects.Remove(image);
                    }

                    break;

                case ElementType.TextBox:

                    var textbx = gamObject as LReviewTextboxGameObject;

                    if (lTextboxGameObjects.Contains(textbx)) {

                        lTextboxGameObjects.Remove(textbx);
                    }
                    break;

                case ElementType.Group:
                    var grop = gamObject as LReviewGroupGameObject;

                    if (lGroupGameObjects.Contains(grop)) {

                        lGroupGameObjects.Remove(grop);
                    }
                    break;

                case ElementType.Dynamic:
                    var figure = gamObject as LReviewEDynamicGameObject;

                    if (lEDynamicObjects.Contains(figure)) {

                        lEDynamicObjects.Remove(figure);
                    }
                    break;

                default:

                    break;
            }
        }

        /// <summary>
        /// 根据组件返回
        /// </summary>
        /// <param name="aInterBase"></param>
        /// <returns></returns>
        public LElementGamObject GetLElementGamObjectByAinterBase(ElementType type,AInterBase aInterBase) {
            LElementGamObject lElement = null;
            switch (type) {

                case ElementType.Image:

                    // Matches on the ResourceId of each object's AInter component; dynamic objects
                    // are matched through their ainert_Image, and any other type returns null.
                    lElement = lImageGameObjects.Find(obj => obj.ainert_Image.ResourceId.Equals(aInterBase.ResourceId));

                    break;

                case ElementType.TextBox:

                    lElement = lTextboxGameObjects.Find(obj => obj.ainter_textBox.ResourceId.Equals(aInterBase.ResourceId));

                    break;

                case ElementType.Group:

                    lElement = lGroupGameObjects.Find(obj => obj.ainter_group.ResourceId.Equals(aInterBase.ResourceId));

                    break;
                case ElementType.Dynamic:

                    lElement = lEDynamicObjects.Find(obj => obj.ainert_Image.ResourceId.Equals(aInterBase.ResourceId));
                    break;
            }

            return lElement;
        }
        
        #endregion

        #region 创建对象 - 创建对象
        /// <summary>
        /// Only stores the parent; nothing is created until Creat runs.
        /// </summary>
        public LReviewPageGameObject(Transform parent) {
            parent_transform = parent;
        }

        public void Creat(PageModel model, UnityAction complete) {
            // A pooled page object can still carry a previous page's gradient or texture, which is
            // why both theme branches below set or clear them.
            page_gameObect = LGameobjectPool.Instance.Get(ObjectType.RevievPageItem);

            page_rectTransform = page_gameObect.GetComponent<RectTransform>();

            // These child names must exist on the pooled object; Find returns null for any that is
            // missing.
            page_element_transform = page_rectTransform.Find("Element");
            page_elemebt_temp_transform = page_rectTransform.Find("TempElement");
            page_eduGuide_transform = page_rectTransform.Find("EduGuide");
            page_gameObect.transform.SetParent(parent_transform);
            page_rectTransform.localPosition = Vector3.zero;
            page_rectTransform.localScale = Vector3.one;

            // Zero insets on all four edges, followed by anchors from 0 to 1, stretch the page to
            // fill its parent exactly.
            page_rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Right, 0, 0);
            page_rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, 0);
            page_rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, 0);
            page_rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, 0);
            page_rectTransform.anchorMax = Vector2.one;
            page_rectTransform.anchorMin = Vector2.zero;
            page_rawImage = page_gameObect.GetComponent<RawImage>();
            page_id = model.page_id;
            theme_id = model.theme_id;

            // A theme_id of -1 selects a colour background; any other id selects the theme_url
            // picture.
            if (theme_id == -1) {
                //颜色
                theme_color = model.theme_color;
                // An empty colour leaves the pooled page's look as it is and completes at once.
                if (!string.IsNullOrEmpty(theme_color)) {
                    // Only the first two parsed colours are used. The result must hold at least
                    // one colour, since colors[0] is read; one colour gives the same top and
                    // bottom, which is a flat fill.
                    var colors = ColorModel.HexColorsToColors(theme_color);

                    // White leaves the gradient's colours untinted.
                    page_rawImage.color = Color.white;

                    Color topColor = colors[0];
                    Color bottomColor;
                    if (colors.Length > 1) {
                        /*If there are two at least.*/
                        bottomColor = colors[1];
                    }
                    else {
                        /*If there is only one colour.*/
                        bottomColor = topColor;
                    }
                    page_gradient = page_gameObect.GetComponent<Gradient>();
                    if (page_gradient == null) {
                        page_gradient = page_gameObect.AddComponent<Gradient>();
                    }
                    page_gradient.ColorTop = topColor;
                    page_gradient.ColorBottom = bottomColor;

                    if (page_rawImage != null) {
                        // Clears any texture left on a pooled page, so only the gradient shows.
                        page_rawImage.texture = null;
                    }

                    if (complete != null) {
                        complete();
                    }
                } else {
                    complete?.Invoke();
                }
            } else {
                page_gradient = page_gameObect.GetComponent<Gradient>();

                if (page_gradient != null) {
                    // DestroyImmediate removes the gradient at once, so no gradient from a pooled
                    // colour page remains on this picture page.
                    Object.DestroyImmediate(page_gradient);
                }

                //图片
                theme_url = model.theme_url;

                // An empty theme_url, or a failed load, leaves the page without a picture and still
                // completes.
                if (!string.IsNullOrEmpty(theme_url)) {

                    // The texture is cached per theme_url and page id, the same pair that Delete
                    // later passes to Clear.
                    SingletonNotMono<LtextureResourePool>.Instance.Get(theme_url, model.page_id, new LResourceArgs<Texture2D>((Texture2D t2d) => {
                        if (page_rawImage != null) {
                            page_rawImage.texture = t2d;
                        }

                        // Resets any colour the pooled page kept, so the picture shows untinted.
                        page_rawImage.color = Color.white;

                        if (complete != null) {
                            complete();
                        }
                    }, (string err) => {                   
                                      

                        Debug.LogError(err);
                        complete?.Invoke();
                    }));
                } else {
                    complete?.Invoke();
                }

            }

        }
        #endregion

        #region 打开关闭页 - 隐藏页-隐藏页Element

        /// <summary>
        /// 隐藏页
        /// </summary>
        public void Hide() {
            // The page object is deactivated first; then each image, textbox and group, and the
            // doodle, are hidden one by one.
            page_gameObect.SetActive(false);

            foreach (var image in lImageGameObjects) {
                image.Hide();
            }

            foreach (var textbox in lTextboxGameObjects) {
                textbox.Hide();
            }

            foreach (var group in lGroupGameObjects) {
                group.Hide();
            }

            if (lDrawGameObject != null) {
                lDrawGameObject.Hide();
            }
        }

        /// <summary>
        /// 显示页
        /// </summary>
        /// <param name="complete"></param>
        public void Show(UnityAction complete) {

            //背景
            page_gameObect.SetActive(true);

            // The theme texture is fetched from the pool again on every show. Creat does not set
            // theme_url on colour pages, so those complete at once. complete tracks only the
            // background, not the element Show calls below.
            if (!string.IsNullOrEmpty(theme_url)) {

                SingletonNotMono<LtextureResourePool>.Instance.Get(theme_url, page_id, new LResourceArgs<Texture2D>((Texture2D t2d) => {
                    if (page_rawImage != null) {
                        page_rawImage.texture = t2d;
                    }

                    if (complete != null) {
                        complete();
                    }
                }, (string err) => {
                    Debug.LogError(err);
                    complete?.Invoke();
                }));


            }
            else {
                if (complete != null) {
                    complete.Invoke();
                }
            }

            //素材
            foreach (var image in lImageGameObjects) {
                image.Show();
            }

            //文本
            foreach (var textbox in lTextboxGameObjects) {
                textbox.Show();
            }

            //组
            foreach (var group in lGroupGameObjects) {
                group.Show();
            }

            // 涂鸦
            if (lDrawGameObject != null) {
                lDrawGameObject.Show();
            }
        }
        #endregion

        #region 清除对象

        public void Delete() {

            // Clears the background before release, so the pooled page object no longer shows this
            // page's picture.
            page_rawImage.texture = null;

            //背景清理
            if (!string.IsNullOrEmpty(theme_url)) {
                // Clear uses the same theme_url and page_id pair as the Get calls in Creat and
                // Show.
                SingletonNotMono<LtextureResourePool>.Instance.Clear(theme_url, page_id);
            }

            foreach (var group in lGroupGameObjects) {
                group.Delete();
            }

            foreach (var image in lImageGameObjects) {
                image.Delete();
            }

            foreach (var textbox in lTextboxGameObjects) {
                textbox.Delete();
            }

            foreach (var dynamic in lEDynamicObjects) {
                dynamic.Delete();
            }

            // The doodle object is emptied through DeleteElement but stays attached to this page.
            if (lDrawGameObject != null) {
                lDrawGameObject.DeleteElement();
            }

            // The page object goes back to the pool with its gradient or texture state; Creat
            // resets that state when the object is reused.
            LGameobjectPool.Instance.Release(ObjectType.RevievPageItem, page_gameObect);

            // The lists are emptied only after all deletions, so this instance keeps no references
            // to released elements.
            lGroupGameObjects.Clear();
            lImageGameObjects.Clear();
            lEDynamicObjects.Clear();
            lTextboxGameObjects.Clear();
        }
        #endregion
    }
}
