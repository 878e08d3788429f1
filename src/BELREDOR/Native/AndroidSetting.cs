using UnityEngine;

namespace BELREDOR.Native
{
    /// <summary>
    /// Opens an Android system settings page ("SETTINGS" is android.settings.SETTINGS) from the
    /// current activity.
    /// </summary>
    public class AndroidSetting : INativeSetting
    {
        public void NativeSet(string location)
        {
            AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", "android.settings." + location);
            activity.Call("startActivity", intent);
        }
    }
}
