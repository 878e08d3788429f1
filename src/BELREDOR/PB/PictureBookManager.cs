/*
 * Boots the app and chains its startup. Awake sets logging and crash reporting from the API state.
 * If the network is unreachable, it opens a settings dialogue; otherwise it starts OAuth token
 * initialization. Each token result either starts the version check or shows a reconnect dialogue
 * and retries. A version code of 0 initializes the storage, user and asset services. The component
 * also turns the system timer's callback into showing or hiding the lock dialogue on FixedUpdate,
 * asks before quitting on the back key, and releases services on quit.
 */
using MEC;
using BELREDOR.Dialogue;
using BELREDOR.Misc;
using BELREDOR.Native;
using BELREDOR.Net;
using BELREDOR.Net.Http;
using BELREDOR.Service;
using BELREDOR.Tools;
using UnityEngine;

namespace BELREDOR.PB
{
    public class PictureBookManager : MonoBehaviour
    {
        /// <summary>
        /// Set only when the user leaves for the system settings from the offline dialogue; the
        /// next focus gain clears it and retries token initialization.
        /// </summary>
        private bool isShowSetting;
        /// <summary>
        /// Set by OnTimerCallback and handled by FixedUpdate, which opens the OverLook dialogue
        /// once and clears the flag.
        /// </summary>
        private bool isShowTimeLock;
        /// <summary>
        /// Set by OnTimerCallback and handled by FixedUpdate, which hides the OverLook dialogue
        /// once and clears the flag.
        /// </summary>
        private bool isCloseTimeLock;

        /// <summary>
        /// Turns true only after a version check returns code 0, so later successful token results
        /// skip the check.
        /// </summary>
        public static bool IsCheckVersion { get; private set; }

        private void Awake()
        {
            // Builds at ABTest state or above count as release, so Unity logging is turned off and
            // Bugly's debug setting is false.
            bool isRelease = Config.API.apiState >= APIState.ABTest;
            Debug.unityLogger.logEnabled = !isRelease;
            BuglyInit.InitBuglySetting(!isRelease);
            // The callback must be in place before any Initialize coroutine starts, or its first
            // result would be lost.
            OAuthTokenManager.onTokenCompleted = OnTokenCompleted;
            // Set before the network check, so the retry from OnApplicationFocus finds it too.
            Config.Root = Application.persistentDataPath;

            if (!NetUtil.IsNetworkReachable)
            {
                // Hide quits the app; Operate opens the Android settings and marks that token
                // initialization should run when focus returns.
                DialogueManager.Instance.OpenDialogue(EnumDialogue.Setting, result =>
                {
                    switch (result)
                    {
                        case EnumDialogueResult.Hide:
                            Application.Quit();
                            break;
                        case EnumDialogueResult.Operate:
                            INativeSetting nativeSetting = new AndroidSetting();
                            nativeSetting.NativeSet("SETTINGS");
                            isShowSetting = true;
                            break;
                    }
                });
            }
            else
            {
                BestHTTP.HTTPUpdateDelegator.IsThreaded = true;
                Timing.RunCoroutine(OAuthTokenManager.Initialize());
            }
        }

        private void Start()
        {
            MqttManager.MqttPush("start");
            SingletonNotMono<SaveAndRecover>.Instance.Init();
            SingletonNotMono<RecoverReview>.Instance.Init();
            // The handler is assigned before Check so any timer result it reports reaches
            // OnTimerCallback.
            SystemServices.timerHandler = OnTimerCallback;
            SystemServices.Check();
            DontDestroyOnLoad(gameObject);
        }

        private void FixedUpdate()
        {
            if (isShowTimeLock)
            {
                isShowTimeLock = false;
                DialogueManager.Instance.OpenDialogue(EnumDialogue.OverLook, null);
            }

            if (isCloseTimeLock)
            {
                isCloseTimeLock = false;
                DialogueManager.Instance.HideDialogue(EnumDialogue.OverLook);
            }
        }

        private void Update()
        {
            // The back key arrives as Escape, read once per frame.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                DialogueManager.Instance.OpenDialogue(EnumDialogue.ScenesQuite, result =>
                {
                    if (result == EnumDialogueResult.Operate)
                    {
                        Application.Quit();
                    }
                });
            }
        }

        /// <summary>
        /// Each call sets exactly one of the two flags, so the lock dialogue is either opened or
        /// hidden on the next FixedUpdate.
        /// </summary>
        private void OnTimerCallback(bool isEnd)
        {
            isShowTimeLock = isEnd;
            isCloseTimeLock = !isEnd;
        }

        private void OnApplicationFocus(bool focus)
        {
            if (focus && isShowSetting)
            {
                isShowSetting = false;
                Timing.RunCoroutine(OAuthTokenManager.Initialize());
            }
        }

        private void OnApplicationQuit()
        {
            OAuthTokenManager.StopToken();
            AssetsManager.Dispose();
            SingletonNotMono<SaveAndRecover>.Instance.Release();
            SingletonNotMono<RecoverReview>.Instance.Release();
            OssServices.Dispose();
            SystemServices.CloseTimeLock(false);
        }

        /// <summary>
        /// On success, the reconnect dialogue is hidden and the version check starts if it has not
        /// yet passed. On failure, the dialogue is shown and initialization restarts at once.
        /// </summary>
        private void OnTokenCompleted(bool result)
        {
            if (result)
            {
                DialogueManager.Instance.HideDialogue(EnumDialogue.AutoConnect);
                if (!IsCheckVersion)
                {
                    VersionChecker.OnCompleted = OnVersionCompleted;
                    VersionChecker.Checker();
                }
            }
            else
            {
                DialogueManager.Instance.OpenDialogue(EnumDialogue.AutoConnect, null);
                Timing.RunCoroutine(OAuthTokenManager.Initialize());
            }
        }

        /// <summary>
        /// Code 0 is taken as success; any other code runs the checker again, with this method
        /// still set as its callback.
        /// </summary>
        private void OnVersionCompleted(int code, string result)
        {
            if (code == 0)
            {
                IsCheckVersion = true;
                OssServices.Initialized(null);
                UserServices.InitializeUsers();
                AssetsManager.Initialize();
            }
            else
            {
                VersionChecker.Checker();
            }
        }
    }
}
