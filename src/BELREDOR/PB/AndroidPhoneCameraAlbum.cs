/*
 * Implements ICameraAlbumBase for Android by fetching the AndroidAlbumCamera singleton on first
 * use and asking it for the crop variants of album and camera picking.
 */
namespace BELREDOR.PB
{
    public class AndroidPhoneCameraAlbum : ICameraAlbumBase
    {
        private AndroidAlbumCamera androidAC;

        public void OpenAlbumMethod()
        {
            Init();
            if (androidAC != null)
            {
                androidAC.OpenAndroidPhotoAlbumCrop();
            }
        }

        public void OpenCameraMethod()
        {
            Init();
            if (androidAC != null)
            {
                androidAC.OpenAndroidCameraCrop();
            }
        }

        private void Init()
        {
            // The component is fetched once and cached, and later calls reuse it.
            if (androidAC == null)
            {
                androidAC = AndroidAlbumCamera.GetInstance();
            }
        }
    }
}
