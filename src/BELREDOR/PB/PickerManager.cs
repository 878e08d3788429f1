/*
 * A singleton, created on first access, that stores the caller's result callback and starts a
 * camera or album pick through an ICameraAlbumBase. The platform components later read callBack
 * from Instance to deliver the image path.
 */
using System;
namespace BELREDOR.PB
{
    public class PickerManager
    {
        private ICameraAlbumBase m_CameraAlbum;
        /// <summary>
        /// This is replaced on every OpenCamera or OpenAlbum call, so only the latest request's
        /// callback receives a result.
        /// </summary>
        public Action<string> callBack;
        private static PickerManager instance;
        public static PickerManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PickerManager();
                }
                return instance;
            }

        }

        public void OpenCamera(Action<string> callBack)
        {
            Init(callBack);
            if (m_CameraAlbum != null)
            {
                m_CameraAlbum.OpenCameraMethod();
            }
        }

        public void OpenAlbum(Action<string> callBack)
        {
            Init(callBack);
            if (m_CameraAlbum != null)
            {
                m_CameraAlbum.OpenAlbumMethod();
            }
        }

        private void Init(Action<string> callBack)
        {
            if (m_CameraAlbum == null)
            {
                // The Android implementation is chosen here whatever the runtime platform.
                m_CameraAlbum = new AndroidPhoneCameraAlbum();
            }
            // The callback is written to the shared Instance rather than to this object, because
            // the platform callbacks read it from there.
            Instance.callBack = callBack;
        }

    }
}
