using System.Collections.Generic;
using BELREDOR.Misc;
using BELREDOR.PB;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// Operations on placed assets beyond the one selection. In multi-select a tap adds or removes a
    /// framed asset, dragging a chosen one moves them all and GroupMultiSelect groups them; in alpha
    /// mode a tap makes the asset the bottom slider's target. activeTranform is the asset the pose
    /// menu acts on. A touch that closes the MultiSelect or AssetAlpha panel ends that mode.
    /// </summary>
    public class AssetsOperateManager : Singleton<AssetsOperateManager>
    {
        public bool MultiSelect;
        public bool SetingAlpha;
        public List<Transform> mulSelectObject = new List<Transform>();
        public Transform activeTranform;
        [SerializeField] BottomSlider bottomSlider;
        Transform alphaTransform;

        public void AddMulSelectList(Transform target)
        {
            if (mulSelectObject.Remove(target))
            {
                SingletonNotMono<LFram>.Instance.DelteFrame(target);
            }
            else
            {
                mulSelectObject.Add(target);
                SingletonNotMono<LFram>.Instance.CreatFrame(target);
            }
        }

        public void MoveAll(Vector2 delta)
        {
            foreach (Transform item in mulSelectObject)
            {
                item.position += (Vector3)delta;
            }
        }

        /// <summary>
        /// The slider starts at the asset's alpha and sets the alpha of all its graphics, which the
        /// page saves as the element's transparency.
        /// </summary>
        public void ActiveAlphaTransform(Transform target)
        {
            alphaTransform = target;
            bottomSlider.SetValue(target.GetComponentInChildren<Graphic>().color.a);
            bottomSlider.ActiveSlider((value, share) =>
            {
                foreach (Graphic graphic in alphaTransform.GetComponentsInChildren<Graphic>())
                {
                    Color color = graphic.color;
                    color.a = value;
                    graphic.color = color;
                }
                BELREDOR.Courseware.CoursewareManager.IsAlter = true;
            });
        }

        public void SetMultiSelect(bool on)
        {
            if (!on)
            {
                EndMultiSelect();
                return;
            }
            MultiSelect = true;
            MenuPanelManager.Opened(MenuPanelType.MultiSelect, EndMultiSelect);
        }

        public void GroupMultiSelect()
        {
            if (mulSelectObject.Count > 1)
            {
                // GroupManay takes the frames away.
                SingletonNotMono<LElementManage>.Instance.GroupManay(new List<Transform>(mulSelectObject));
                mulSelectObject.Clear();
            }
            EndMultiSelect();
        }

        void EndMultiSelect()
        {
            MenuPanelManager.Closed(EndMultiSelect);
            MultiSelect = false;
            foreach (Transform item in mulSelectObject)
            {
                if (item != null)
                {
                    SingletonNotMono<LFram>.Instance.DelteFrame(item);
                }
            }
            mulSelectObject.Clear();
        }

        public void SetAlpha(bool on)
        {
            if (!on)
            {
                EndAlpha();
                return;
            }
            SetingAlpha = true;
            MenuPanelManager.Opened(MenuPanelType.AssetAlpha, EndAlpha);
            if (activeTranform != null)
            {
                ActiveAlphaTransform(activeTranform);
            }
        }

        void EndAlpha()
        {
            MenuPanelManager.Closed(EndAlpha);
            SetingAlpha = false;
            alphaTransform = null;
            bottomSlider.UnActiveSlider();
        }
    }
}
