using BELREDOR.Courseware;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BELREDOR.PB
{
    /// <summary>
    /// 教学指引: a numbered note on the page, a pooled object with an input field for its text and
    /// a child "Index" showing its number. A shown guide has is_active "0", as the guide menu's
    /// items read it. onChanged reports the model after each edit.
    /// </summary>
    public class LEduGuideGameObject
    {
        public Transform parent_transform;
        public GameObject guide_gameObject;
        public RectTransform guide_rectTransform;
        public InputField inputField;
        public Text indexText;
        public EduGuideModel model;
        public UnityAction<EduGuideModel> onChanged;

        public LEduGuideGameObject(Transform parent)
        {
            parent_transform = parent;
        }

        /// <summary>
        /// A new empty guide at a screen position; callback gets its model now and, as the guide's
        /// listener on the page, after each edit until the guide menu lets its item go.
        /// </summary>
        public void Creat(Vector3 position, int number, UnityAction<EduGuideModel> callback)
        {
            model = CoursewareManager.AddElement(ElementType.EduGuide) as EduGuideModel;
            model.text = string.Empty;
            CreatGameObject(number);
            guide_rectTransform.position = position;
            SetActive(true);
            Refresh();
            SingletonNotMono<LElementManage>.Instance.AddEudGuidListern(model.element_id, callback);
            onChanged?.Invoke(model);
        }

        public void Recover(EduGuideModel model, int number)
        {
            this.model = model;
            CreatGameObject(number);
            DataConversion.GetInstance().ToUnityTrans(guide_rectTransform, model.matrix);
            inputField.text = model.text;
            SetActive(model.is_active != "1");
        }

        public void SetActive(bool active)
        {
            guide_gameObject.SetActive(active);
            model.is_active = active ? "0" : "1";
        }

        public void SetIndex(int number)
        {
            if (indexText != null)
            {
                indexText.text = number.ToString();
            }
        }

        public void Refresh()
        {
            model.matrix = DataConversion.GetInstance().ToMatrixStr(guide_rectTransform);
            model.text = inputField.text;
        }

        public void Release()
        {
            inputField.onEndEdit.RemoveListener(OnEndEdit);
            LGameobjectPool.Instance.Release(ObjectType.EduGuide, guide_gameObject);
        }

        public void Delete()
        {
            Release();
            CoursewareManager.DeleteElement(ElementType.EduGuide, model.element_id);
        }

        private void CreatGameObject(int number)
        {
            guide_gameObject = LGameobjectPool.Instance.Get(ObjectType.EduGuide);
            guide_rectTransform = guide_gameObject.GetComponent<RectTransform>();
            guide_rectTransform.SetParent(parent_transform, false);
            guide_rectTransform.sizeDelta = new Vector2(ConstValues.EduGuideWidth, guide_rectTransform.sizeDelta.y);
            inputField = guide_gameObject.GetComponentInChildren<InputField>();
            inputField.textComponent.fontSize = (int)(ConstValues.EduGuideFontSize * ConstValues.ZoomRatio);
            inputField.onEndEdit.AddListener(OnEndEdit);
            Transform index = guide_rectTransform.Find("Index");
            indexText = index != null ? index.GetComponent<Text>() : null;
            SetIndex(number);
        }

        private void OnEndEdit(string text)
        {
            model.text = text;
            onChanged?.Invoke(model);
        }
    }
}
