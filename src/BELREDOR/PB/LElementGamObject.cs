/*
 * Base for page elements. It holds the fields its subclasses share: parent, page and element ids,
 * layer, object, image, transform, Canvas, GraphicRaycaster and a pooled loading icon. It declares
 * the build steps each subclass must supply and gives empty or null defaults for the optional
 * actions. SetTextureAddPos takes a loading icon from LGameobjectPool and CloseLoading returns it.
 * Implicit conversions let a wrapper stand wherever its Transform, RectTransform, GameObject,
 * RawImage, Canvas or GraphicRaycaster is expected.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using BELREDOR.Misc;
using BELREDOR.Net.Json;

namespace BELREDOR.PB
{
    public abstract class LElementGamObject
    {
        //元素父物体
        public Transform parent_transform;
        //所属页码
        public string page_id;
        //所属元素的id
        public int element_id;
        //所属图层的层级
        public int element_layer;
        //初始化预制物
        public GameObject element_gameObect;
        //包含的图片
        public UnityEngine.UI.RawImage element_rawImage;
        //元素物体的位置数据
        public RectTransform element_rectTransform;
        //图层组件
        public Canvas canvas;
        //点击的组件
        public GraphicRaycaster graphicRaycaster;
        //开始加载时的物体
        public GameObject LoadIng;
        //创建空物体，进行初始化
        public abstract void CreatGameObject(GameObject target = null);
        /// <summary>
        /// 根据模型构建元素
        /// </summary>
        protected abstract void CreatElement(ElementModel model, UnityAction callback, UnityAction<string> error);
        /// <summary>
        /// 恢复
        /// </summary>
        public abstract void Recover(ElementModel model, UnityAction callback, UnityAction<string> error);
        /// <summary>
        /// 创建
        /// </summary>
        public abstract void Creat(ElementModel model, UnityAction callback, UnityAction<string> error);

        //设置图层顺序
        public virtual void SetLayerOrder(int order)
        {
            // Canvas and raycaster are fetched on first use and then cached, so element_gameObect
            // must exist by then.
            if (canvas == null)
                canvas = element_gameObect.GetComment<Canvas>();
            if (graphicRaycaster == null)
                graphicRaycaster = element_gameObect.GetComment<GraphicRaycaster>();
            canvas.overrideSorting = true;
            canvas.sortingLayerName = "Element";
            // Sorting order is offset by 1000, so layer 3 draws at 1003 on the Element sorting
            // layer; element_layer keeps the unoffset value.
            canvas.sortingOrder = 1000 + order;
            element_layer = order;
            graphicRaycaster.enabled = true;
        }
        /// <summary>
        /// 正式构建图片时触发
        /// </summary>
        /// <param name="t2d"></param>
        public virtual void SetTextureAddPos(Texture t2d, Vector3 pos)
        {
            // A default object is built when none exists yet.
            if (element_gameObect == null)
            {
                CreatGameObject();
            }
            if (t2d != null)
                element_rawImage.texture = t2d;
            element_rectTransform.transform.position = pos;
            // The pooled loading icon joins the element without keeping world position and shows
            // the same texture; CloseLoading gives it back.
            LoadIng = LGameobjectPool.Instance.Get(ObjectType.Icon);
            LoadIng.transform.SetParent(element_rectTransform, false);
            RawImage raw = LoadIng.GetComment<UnityEngine.UI.RawImage>();
            if (raw != null)
                raw.texture = t2d;
            element_rectTransform.transform.position = pos;
        }
        /// <summary>
        /// 设置元素是交互 条件： 未加载
        /// </summary>
        /// <param name="isTrigger">Is trigger.</param>
        public virtual void SetTrigger(bool isTrigger)
        {
            // Does nothing until a raycaster has been found, as SetLayerOrder does.
            if (graphicRaycaster != null)
                graphicRaycaster.enabled = isTrigger;
        }
        /// <summary>
        /// 取消加载的图片
        /// </summary>
        public void CloseLoading()
        {
            if (LoadIng != null)
            {
                // The icon's texture is cleared before it goes back to the pool, so its next user
                // does not show this one.
                RawImage raw = LoadIng.GetComment<UnityEngine.UI.RawImage>();
                if (raw != null)
                    raw.texture = null;
                raw.transform.SetParent(null);
                LGameobjectPool.Instance.Release(ObjectType.Icon, LoadIng);
                // Cleared so that a second call does nothing.
                LoadIng = null;
            }
        }
        /// <summary>
        /// 设置使用与组合元素的交互
        /// </summary>
        /// <param name="isTrigger"></param>
        public virtual void SetInGroupItem(bool isTrigger) { }

        /// <summary>
        /// 锁定或解锁
        /// </summary>
        public virtual void Lock() { }
        /// <summary>
        /// 在组合元素中进行锁定或解锁
        /// </summary>
        /// <param name="islock"></param>
        public virtual void LockIngroup(bool islock) { }

        public virtual string GetSoundUrl()
        {
            // These defaults give an empty URL and sound id 0; LEDynamicGameObject overrides only
            // the id getter and the setter.
            return string.Empty;
        }

        public virtual void SetSoundUrl(string url)
        {
        }

        public virtual int GetSoundId()
        {
            return 0;
        }

        /// <summary>
        /// 镜像元素
        /// </summary>
        public virtual void MirrorElement()
        {
        }

        /// <summary>
        /// 删除元素
        /// </summary>
        public virtual void DeleteElement() { }

        //复制元素
        public virtual LElementGamObject CopyElement(Vector3 copyPostion, ElementModel model, LElementGamObject gamObject)
        {
            // The copy defaults return null; LEDynamicGameObject overrides both.
            return null;
        }
        //在新组中复制元素
        public virtual LElementGamObject CopyElementInGroup(GameObject newObj)
        {
            return null;
        }

        //刷新物体的材质，获取最新的模型
        public virtual ElementModel Refresh()
        {
            return null;
        }

        public virtual void Hide()
        {
        }

        public virtual void Show()
        {
        }

        //隐式转换
        public static implicit operator Transform(LElementGamObject gamObject)
        {
            // Each conversion reads a field of the wrapper, so converting a null wrapper throws.
            return gamObject.element_rectTransform;
        }
        public static implicit operator RectTransform(LElementGamObject gamObject)
        {
            return gamObject.element_rectTransform;
        }
        public static implicit operator GameObject(LElementGamObject gamObject)
        {
            return gamObject.element_gameObect;
        }
        public static implicit operator RawImage(LElementGamObject gamObject)
        {
            return gamObject.element_rawImage;
        }
        public static implicit operator Canvas(LElementGamObject gamObject)
        {
            return gamObject.canvas;
        }
        public static implicit operator GraphicRaycaster(LElementGamObject gamObject)
        {
            return gamObject.graphicRaycaster;
        }
    }
}
