/*
 * Connects Unity to native iOS functions linked into the player for opening the photo library,
 * smart albums and camera, each with optional editing, and returns the chosen image path to the
 * callback on PickerManager.Instance. GetInstance finds or creates a single persistent component.
 * Every static open method checks _isRun first, so on other platforms these calls do nothing
 * beyond the warning logged at creation. Results come back through PickImageCallBack as a path
 * relative to persistentDataPath.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace BELREDOR.PB
{
    public class IOSAlbumCamera : MonoBehaviour
    {
        // 是否启动插件
        private bool _isRun = false;
        private static IOSAlbumCamera _instance;

        /// <summary>
        /// These entry points are resolved from the native code statically linked into the iOS
        /// build (__Internal); the save function takes a single string argument.
        /// </summary>
        [DllImport("__Internal")]
        private static extern void _iosOpenPhotoAlbums();
        [DllImport("__Internal")]
        private static extern void _iosOpenCamera();
        [DllImport("__Internal")]
        private static extern void _iosOpenPhotoAlbums_allowsEditing();
        [DllImport("__Internal")]
        private static extern void _iosOpenCamera_allowsEditing();
        [DllImport("__Internal")]
        private static extern void _iosOpenPhotoLibrary();
        [DllImport("__Internal")]
        private static extern void _iosOpenPhotoLibrary_allowsEditing();
        [DllImport("__Internal")]
        private static extern void _iosSaveImageToPhotosAlbum(string readAddr);

        private void Init()
        {
            // Only the iPhone player sets _isRun and keeps the object across scene loads; on any
            // other platform the component stays inactive.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                _isRun = true;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Debug.LogWarning("当前平台不是IOS平台");
            }
        }

        public static IOSAlbumCamera GetInstance()
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<IOSAlbumCamera>();
                // Init runs only when the component is created here, so an instance found in the
                // scene keeps whatever _isRun value it already has.
                if (_instance == null)
                {
                    GameObject go = new GameObject(typeof(IOSAlbumCamera).Name);
                    _instance = go.AddComponent<IOSAlbumCamera>();
                    _instance.Init();
                }
            }
            return _instance;
        }

        // 打开相册
        public static void OpenIOSPhotoLibrary(bool allowEdit = false)
        {
            if (GetInstance()._isRun == false) return;
            if (allowEdit == true)
            {
                _iosOpenPhotoLibrary_allowsEditing();
            }
            else
            {
                _iosOpenPhotoLibrary();
            }
        }

        // 打开智能相册
        public static void OpenIOSPhotoAlbums(bool allowEdit = false)
        {
            if (GetInstance()._isRun == false) return;
            if (allowEdit == true)
            {
                _iosOpenPhotoAlbums_allowsEditing();
            }
            else
            {
                _iosOpenPhotoAlbums();
            }
        }

        // 打开相机
        public static void OpenIOSCamera(bool allowEdit = false)
        {
            // Besides the platform check, the camera stays closed while ConstValues.IsPainting is
            // true.
            if (GetInstance()._isRun == false || BELREDOR.Misc.ConstValues.IsPainting) return;

            if (allowEdit == true)
            {
                _iosOpenCamera_allowsEditing();
            }
            else
            {
                _iosOpenCamera();
            }
        }

        // IOS 回调
        private void PickImageCallBack(string imgpath)
        {

            if (_isRun == true && PickerManager.Instance.callBack != null && !string.IsNullOrEmpty(imgpath))
            {
                // Unlike the Android callback, this treats every path as relative, so img.png
                // becomes persistentDataPath/img.png.
                string texturePath = Application.persistentDataPath + "/" + imgpath;
                PickerManager.Instance.callBack(texturePath);
            }

        }

    }
}
