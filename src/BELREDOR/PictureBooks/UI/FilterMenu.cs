/*
 * Bottom menu that lists image filters as toggles, each previewing the current page texture
 * through its filter material. When the toggle parent is active, OpenMenu builds one toggle per
 * FilterModel and subscribes a handler to it. CloseMenu deactivates that parent, so later opens
 * only reactivate it and refresh the previews. Selecting a toggle stores the material in
 * currentSelect, hands it to filterCamera, and saves a "shader:value" string on the page through
 * LpageCtrl. If the filter has an adjustable value, it also binds the bottom slider. GetMaterial
 * maps a saved shader name back to a material.
 */
using BELREDOR.PB;
using BELREDOR.Misc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
using System;
using UniRx;
using BELREDOR.Courseware;

namespace BELREDOR.PictureBooks.UI
{
    public class FilterMenu : BottomMenuBase {
        /// <summary>
        /// Guards OpenMenu and CloseMenu against running twice in a row.
        /// </summary>
        bool active = false;
        [SerializeField] Text showText;
        public List<FilterModel> FilterModelList;
        [SerializeField] GameObject FilterPrefable;
        [SerializeField] Transform FilterPrefableParent;
        [SerializeField] FilterCamera filterCamera;
        [SerializeField]
        ToggleGroup filterToggleGroup;
        [SerializeField] BottomSlider bottomSlider;
        Image Imagess;
        public static FilterMenu Instance;
        /// <summary>
        /// Material of the selected filter, or null when none is selected. Each toggle compares it
        /// with its own material to detect reselection.
        /// </summary>
        public Material currentSelect;

        public void Awake()
        {
            Instance = this;
        }

        public override void CloseMenu()
        {
            if (!active)
                return;
            active = false;
            RightToolsMenu.Instance.ActiveSelectBg(false, 0f);

            showText.color = RightToolsMenu.Instance.unSelectColor;
            FilterPrefableParent.gameObject.SetActive(false);
            // The bottom slider is left as it is while AssetsOperateManager reports SetingAlpha.
            if (!Singleton<AssetsOperateManager>.Instance.SetingAlpha)
            {
                bottomSlider.UnActiveSlider();
            }
            base.CloseMenu();
        }

        public override void OpenMenu()
        {
            if (active)
                return;
            active = true;
            base.OpenMenu();
            RightToolsMenu.Instance.ActiveSelectBg(true, showText.transform.parent.localPosition.y);
            showText.color = Color.white;
            Texture pageTexture = SingletonNotMono<LPageManage>.Instance.current_pageObject.page_rawImage.texture;
            // Toggles are built only while the parent is active. CloseMenu deactivates it, so
            // later opens take the else branch and reuse the children already built.
            if (FilterPrefableParent.gameObject.activeInHierarchy)
            {
                foreach (FilterModel model in FilterModelList)
                {
                    GameObject obj = Instantiate(FilterPrefable, FilterPrefableParent);
                    UIExtensions.ResetAll(obj.GetComponent<RectTransform>(), ConstValues.ZoomRatio);
                    Text nameText = obj.GetComponentInChildren<Text>();
                    nameText.text = model.Name;

                    // Each item's own FilletImage previews the page through the filter, and its
                    // child "backgroud" is the selection highlight.
                    var bg = obj.transform.Find("backgroud").GetComponent<FilletImage>();
                    var preview = obj.transform.GetComponent<FilletImage>();
                    Material material = null;
                    if (model.MmMaterial)
                    {
                        // Each toggle gets its own copy of the model's material. A model without
                        // one gives a null material, which shows the plain texture.
                        material = new Material(model.MmMaterial);
                    }
                    preview.texture = pageTexture;
                    preview.material = material;

                    Toggle toggle = obj.GetComponent<Toggle>();
                    toggle.group = filterToggleGroup;
                    // Runs on every on and off change of this toggle within filterToggleGroup.
                    toggle.OnValueChangedAsObservable().Subscribe(isOn =>
                    {
                        if (isOn)
                        {
                            bg.enabled = true;
                            // Reselecting the toggle whose material is already current clears the
                            // selection instead of reapplying it. The toggle without a material
                            // always applies, as the old toggle's off has already cleared
                            // currentSelect to null.
                            if (currentSelect != material || material == null)
                            {
                                currentSelect = material;
                                CoursewareManager.IsAlter = true;
                                filterCamera.materal = material;
                                // A value of -1 means the filter has no adjustable value, so the
                                // slider is hidden.
                                float filterValue = filterCamera.GetFilerValue();
                                // The page keeps its filter as "shader:value", which opening the
                                // page reads back through GetMaterial.
                                Singleton<LpageCtrl>.Instance.SetFilter(material == null ? null : material.shader.name + ":" + filterValue);
                                if (filterValue != -1f)
                                {
                                    bottomSlider.SetValue(filterValue);
                                    // Each slider move updates the camera and saves the new
                                    // "shader:value" string on the page. The share argument is not
                                    // read.
                                    bottomSlider.ActiveSlider((value, share) =>
                                    {
                                        filterCamera.SetFilerValue(value);
                                        CoursewareManager.IsAlter = true;
                                        Singleton<LpageCtrl>.Instance.SetFilter(material.shader.name + ":" + value);
                                    });
                                }
                                else
                                {
                                    bottomSlider.UnActiveSlider();
                                }
                            }
                            else
                            {
                                // The filter stays on the camera; only the selection and the
                                // slider are cleared.
                                currentSelect = null;
                                bottomSlider.UnActiveSlider();
                            }
                        }
                        else
                        {
                            bottomSlider.UnActiveSlider();
                            bg.enabled = false;
                            currentSelect = null;
                        }
                    });
                }
            }
            else
            {
                FilterPrefableParent.gameObject.SetActive(true);

                // Refreshes every preview with the current page's texture and clears each
                // highlight. Toggle states are left as they were.
                for (int i = 0; i < FilterPrefableParent.childCount; i++)
                {
                    GameObject obj = FilterPrefableParent.GetChild(i).gameObject;

                    var bg = obj.transform.Find("backgroud").GetComponent<FilletImage>();
                    var preview = obj.transform.GetComponent<FilletImage>();
                    preview.texture = pageTexture;
                    bg.enabled = false;
                }

            }
        }
        /// <summary>
        /// Returns a material for a saved shader name and also stores it in currentSelect. An empty
        /// name or the default UI shader name gives a new copy of the first model's material. A
        /// match returns that model's own material, not a copy. No match returns currentSelect
        /// unchanged.
        /// </summary>
        public Material GetMaterial(string name)
        {

            if (String.IsNullOrEmpty(name) || name.Equals(Graphic.defaultGraphicMaterial.shader.name))
            {
                currentSelect = new Material(Instance.FilterModelList[0].MmMaterial);
                return currentSelect;
            }

            var found = Instance.FilterModelList.Find(m =>
            {
                if (m.MmMaterial != null)
                {
                    return m.MmMaterial.shader.name.Equals(name);
                }
                return false;
            });
            if (found != null)
            {
                currentSelect = found.MmMaterial;
                return currentSelect;
            }
            return currentSelect;
        }
    }
}
