/*
 * Keeps one persistent Unity object that passes photo album and camera requests to the current
 * Android activity, and sends the picked image path back to the callback stored on
 * PickerManager.Instance. GetInstance finds or creates the object and marks it to survive scene
 * loads. Each open method looks up the activity and calls a named Java method on it with no
 * arguments. The result does not come back as a return value; it arrives later through
 * PickImageCallBack.
 */
using UnityEngine;

namespace BELREDOR.PB
{
    public class AndroidAlbumCamera : MonoBehaviour
    {
        private static AndroidAlbumCamera _instance;

        public static AndroidAlbumCamera GetInstance()
        {
            // Init runs on the first call in both cases, whether the component was found in the
            // scene or added to a new GameObject.
            if (_instance == null)
            {
                _instance = FindObjectOfType<AndroidAlbumCamera>();
                if (_instance == null)
                {
                    GameObject go = new GameObject(typeof(AndroidAlbumCamera).Name);
                    _instance = go.AddComponent<AndroidAlbumCamera>();
                }
                _instance.Init();
            }
            return _instance;
        }

        private void Init()
        {
            DontDestroyOnLoad(gameObject);
        }

        public void OpenAndroidPhotoAlbum()
        {
            // Each call builds a new handle to the UnityPlayer class and reads its static
            // currentActivity; the named method is looked up on that activity when the call is
            // made.
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("choosePhotoOnly");
        }

        public void OpenAndroidPhotoAlbumCrop()
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("choosePhotoCrop");
        }

        //camera
        public void OpenAndroidCamera()
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("takePhotoOnly");
        }
        public void OpenAndroidCameraCrop()
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("takePhotoCrop");
        }

        // Android 回调
        public void PickImageCallBack(string texturePath)
        {
            if (PickerManager.Instance.callBack != null && !string.IsNullOrEmpty(texturePath))
            {
                string textpath = string.Empty;
                // A path that starts with CameraAlbum is relative to persistentDataPath, so
                // CameraAlbum/a.jpg becomes persistentDataPath/CameraAlbum/a.jpg; any other path
                // is passed on unchanged. A null or empty path, or a missing stored callback, is
                // ignored.
                if (!texturePath.StartsWith("CameraAlbum"))
                {
                    textpath = texturePath;
                }
                else
                {
                    textpath = Application.persistentDataPath + "/" + texturePath;
                }
                PickerManager.Instance.callBack(textpath);
            }
        }

        public void DeleteCachePhotos()
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("deleteCachePhotos");
        }
    }
}
