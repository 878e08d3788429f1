using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// Slider in the bottom bar, lent to one operation at a time (a filter's strength, an asset's
    /// alpha). ActiveSlider shows it and hands each change on as the value and its 0-1 share of the
    /// slider's range; SetValue moves it without handing anything on.
    /// </summary>
    public class BottomSlider : MonoBehaviour
    {
        [SerializeField] Slider slider;
        UnityAction<float, float> onChange;

        void Awake()
        {
            slider.onValueChanged.AddListener(OnValueChanged);
        }

        void OnValueChanged(float value)
        {
            if (onChange != null)
            {
                onChange(value, Mathf.InverseLerp(slider.minValue, slider.maxValue, value));
            }
        }

        public void SetValue(float value)
        {
            slider.SetValueWithoutNotify(value);
        }

        public void ActiveSlider(UnityAction<float, float> onChange)
        {
            this.onChange = onChange;
            gameObject.SetActive(true);
        }

        public void UnActiveSlider()
        {
            onChange = null;
            gameObject.SetActive(false);
        }
    }
}
