/*
 * Sets the Bugly crash agent's debug mode, starts it with the Android app ID constant on every
 * platform, then turns on its exception handler.
 */
using UnityEngine;

namespace BELREDOR.PB
{
    public static class BuglyInit
    {
        private const string IOSAppID = "YOUR_IOS_BUGLY_APP_ID";
        private const string ANDROIDAppID = "YOUR_ANDROID_BUGLY_APP_ID";

        public static void InitBuglySetting(bool debugMode = false)
        {
            BuglyAgent.ConfigDebugMode(debugMode);
            BuglyAgent.InitWithAppId(ANDROIDAppID);
            BuglyAgent.EnableExceptionHandler();
        }
    }
}
