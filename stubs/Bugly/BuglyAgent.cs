// Stand-in for the Bugly crash-report agent: reports nothing; keeps the settings it is given
// and logs them.
using UnityEngine;

public static class BuglyAgent
{
    public static bool DebugMode { get; private set; }
    public static string AppId { get; private set; }
    public static bool ExceptionHandlerEnabled { get; private set; }

    public static void ConfigDebugMode(bool enable)
    {
        DebugMode = enable;
        Debug.Log("Bugly: debug mode " + enable);
    }

    public static void InitWithAppId(string appId)
    {
        AppId = appId;
        Debug.Log("Bugly: initialised with app id " + appId);
    }

    public static void EnableExceptionHandler()
    {
        ExceptionHandlerEnabled = true;
        Debug.Log("Bugly: exception handler enabled");
    }
}
