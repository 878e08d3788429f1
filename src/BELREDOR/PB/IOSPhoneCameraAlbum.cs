/*
 * Implements ICameraAlbumBase for iOS: it fetches the IOSAlbumCamera singleton once, then calls
 * its static smart-album or camera opener without editing.
 */
namespace BELREDOR.PB
{
    public class IOSPhoneCameraAlbum : ICameraAlbumBase
    {
        private IOSAlbumCamera albumCamera;
        public void OpenAlbumMethod()
        {
            Init();
            // The static openers call GetInstance themselves, so this check only confirms that a
            // component exists; _isRun still decides whether anything opens.
            if (albumCamera != null)
            {
                IOSAlbumCamera.OpenIOSPhotoAlbums();
            }
        }

        public void OpenCameraMethod()
        {
            Init();
            if (albumCamera != null)
            {
                IOSAlbumCamera.OpenIOSCamera();
            }
        }


        private void Init()
        {
            if (albumCamera == null)
            {
                albumCamera = IOSAlbumCamera.GetInstance();
            }
        }
    }
}
