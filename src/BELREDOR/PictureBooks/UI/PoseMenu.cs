using BELREDOR.PB;
using UnityEngine;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// 元素的姿态菜单：双击元素时在元素处打开，显示该元素的属性
    /// </summary>
    public class PoseMenu : MonoBehaviour
    {
        public static PoseMenu Instance { get; private set; }

        /// <summary>
        /// Properties of the element the menu shows; null for a group.
        /// </summary>
        public Properties currentProperty;

        private void Awake()
        {
            Instance = this;
        }

        public void ActiveAsset(Vector3 position, AssetType type, AssetItemTrigger trigger, Properties properties)
        {
            currentProperty = properties;
            transform.position = position;
            gameObject.SetActive(true);
        }
    }
}
