using BELREDOR.Net.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BELREDOR.PB
{
    /// <summary>
    /// The long-press menu shared by the photo cells. SetPostion shows it over one cell for its
    /// asset; its delete and modify buttons hide it and hand that cell and asset to the handlers
    /// of deleteAction and modifyAction.
    /// </summary>
    public class LLongGameObject : MonoBehaviour
    {
        public static LLongGameObject Instance;

        [SerializeField]
        private RectTransform menu;
        [SerializeField]
        private Button deleteButton;
        [SerializeField]
        private Button modifyButton;

        public event UnityAction<RectTransform, AssetModel> deleteAction;
        public event UnityAction<RectTransform, AssetModel> modifyAction;

        private RectTransform target;
        private AssetModel model;

        private void Awake()
        {
            Instance = this;
            deleteButton.onClick.AddListener(() => Raise(deleteAction));
            modifyButton.onClick.AddListener(() => Raise(modifyAction));
        }

        public void SetPostion(RectTransform rect, AssetModel asset)
        {
            target = rect;
            model = asset;
            menu.gameObject.SetActive(true);
            menu.position = rect.position;
            menu.SetAsLastSibling();
        }

        private void Raise(UnityAction<RectTransform, AssetModel> action)
        {
            menu.gameObject.SetActive(false);
            action?.Invoke(target, model);
        }
    }
}
