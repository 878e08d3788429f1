/*
 * Runs the home screen's top-level UI. OnEnable subscribes to scene-load and user-change events,
 * syncs the user and everyday toggles, and starts the activity tab's loading. When the Home scene
 * finishes loading, ScenceInit sets the frame rate, makes the avatar round, selects the saved tab,
 * and fills in the avatar and name; it then unsubscribes, so it runs once per subscription. The
 * remaining public methods are button handlers that open dialogues or load other scenes.
 */
using BELREDOR.PictureBooks.UI;
using BELREDOR.Dialogue;
using BELREDOR.Misc;
using UnityEngine;
using UnityEngine.UI;
using BELREDOR.Service;
using BELREDOR.Net.Http;
using BELREDOR.Net;

namespace BELREDOR.PB
{
    public class HomeManager : Singleton<HomeManager>
    {
        [SerializeField]
        public Texture userAvatarTexture;
        public FilletImage userAvatar;
        public Text userName;

        public Toggle userToggle;
        public Toggle everydayToggle;
        public Toggle activityToggle;
        public HomeActivityContent activitySpace;
        public RectTransform userRect;
        public RectTransform contentRect;
        public GameObject userSpaceToggle;

        /// <summary>
        /// Static, so it outlives this instance. It ensures OpenUserAccount adds the SetPerson
        /// refresh handler to UserServices.OnUserChanged only once.
        /// </summary>
        private static bool isBindingLogin = false;
        
        private void OnEnable()
        {
            OMScenesManager.OnLoadedScene += ScenceInit;
            UserServices.OnUserChanged += OnChangeUser;
            // Called right away so the toggles match whoever is logged in before any change event
            // arrives. The argument is not read, because OnChangeUser checks CurrentUser instead.
            OnChangeUser(false);

            //一定早于ScenceInit，必须等UserServicesInit
            activitySpace.activityBtn.SetActive(true);
            activitySpace.ActivitySpaceInit();
        }

        private void OnDestroy()
        {
            OMScenesManager.OnLoadedScene -= ScenceInit;
            UserServices.OnUserChanged -= OnChangeUser;
        }

        public void ScenceInit(EnumSceneType sceneType)
        {
            // The same handler sees every scene load. Non-Home scenes return early and leave the
            // subscription in place, so it keeps waiting for Home.
            if (sceneType != EnumSceneType.Home)
            {
                return;
            }
            #region 设置

            Application.targetFrameRate = 30;
            // An equal radius on all four corners, at half the width, gives a circle. The float
            // width is cast to int before integer division, so a width of 121 yields a radius of
            // 60.
            int r = (int)userAvatar.GetComponent<RectTransform>().rect.width / 2;
            userAvatar.Radius = new int[] {r,r,r,r };
            // None and EveryDay both select the everyday tab. KindergartenSpace and unknown values
            // leave the toggles as OnChangeUser set them.
            switch (HomeServices.EnumHomeSpace)
            {
                case EnumHomeSpace.None:
                case EnumHomeSpace.EveryDay:
                    everydayToggle.isOn = true;
                    break;
                case EnumHomeSpace.UserSpace:
                    userToggle.isOn = true;
                    break;
                case EnumHomeSpace.Activity:
                    activityToggle.isOn = true;
                    break;
                case EnumHomeSpace.KindergartenSpace:
                    break;
                default:
                    break;
            }

            if (UserServices.CurrentUser != null)
            {
                string url = UserServices.CurrentUser.avatar;
                if (!NetUtil.CheckURLValid(url))
                {
                    url = "http://assets.example/init/courseware_default_log.jpg";
                }
                // Loads asynchronously, so the texture appears later. Both callbacks set the
                // colour to white so the texture shows untinted, and a failed load falls back to
                // ConstValues.DefaultTexture.
                HttpHelper.LoadTexture(url, tex =>
                {
                    userAvatar.texture = tex;
                    userAvatar.color = Color.white;
                }, (err) =>
                {
                    Debug.LogWarning("图片加载失败！");
                    userAvatar.texture = ConstValues.DefaultTexture;
                    userAvatar.color = Color.white;
                });
                userName.text = UserServices.CurrentUser.username;
            }
            else
            {
                //默认头像
                userAvatar.texture = userAvatarTexture;
                userName.text = "未登录";
            }
            // Removing the handler stops later Home loads from re-running this setup until
            // OnEnable subscribes again.
            OMScenesManager.OnLoadedScene -= ScenceInit;
            #endregion
        }

        public void CreatePictureBooks()
        {
            OMScenesManager.LoadScene(EnumSceneType.Theme, UnityEngine.SceneManagement.LoadSceneMode.Single);
        }

        public void OpenPBCover(string courseWareID, GameObject loadingObj)
        {
            // On success the loading indicator stays visible, because the whole scene is replaced.
            // It is hidden only when the callback reports a non-zero code.
            loadingObj.SetActive(true);
            HomeServices.BrowseCourseware(courseWareID, (code, msg) =>
            {
                if (code == 0)
                {
                    OMScenesManager.LoadScene(EnumSceneType.PBBrowse, UnityEngine.SceneManagement.LoadSceneMode.Single);
                }
                else
                {
                    loadingObj.SetActive(false);
                    DialogueManager.Instance.OpenDialogue(EnumDialogue.ShowError, null);
                    DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, -1, "课件打开失败，请重试");
                }
            });
        }

        //用户账户界面
        public void OpenUserAccount()
        {
            if (!UserServices.IsLogin)
            {
                OpenLoginPage();
            }
            else
            {
                var dialog = DialogueManager.Instance.GetDialogue(EnumDialogue.SetPerson) as SetPersonDialogue;
                dialog.Show();
                // Subscribes the SetPerson refresh only the first time a logged-in user opens the
                // account dialogue.
                if(!isBindingLogin)
                {
                    isBindingLogin = true;
                    UserServices.OnUserChanged += UserServices_OnUserChanged;
                }
            }
        }

        /// <summary>
        /// Keeps the SetPerson dialogue in sync with later logins and logouts: it fills in the
        /// user's info or resets it to defaults.
        /// </summary>
        public void UserServices_OnUserChanged(bool isLogin)
        {
            var dialog = DialogueManager.Instance.GetDialogue(EnumDialogue.SetPerson) as SetPersonDialogue;
            if (isLogin)
            {
                dialog.SetUserInfo();
            }
            else
            {
                dialog.DefaultUserInfo();
            }
        }

        //消息界面
        public void OpenMessageBox()
        {
        }

        //设置界面
        public void OpenSettingPage()
        {
            DialogueManager.Instance.OpenDialogue(EnumDialogue.SetSystem, (result) =>
            {

            });
        }

        //登陆界面
        public void OpenLoginPage()
        {
            var loginPage = DialogueManager.Instance.GetDialogue(EnumDialogue.Login) as LoginDialogue;
            loginPage.CodeLogin();//默认打开验证码登录
            if (!string.IsNullOrEmpty(loginPage.phoneNum.text))
            {
                loginPage.phoneNum.text = string.Empty;//需要清空输入框里的内容
            }
        }

        /// <summary>
        /// Hard-coded mirror layouts. When true, the user panel sits at x≈-923.5 and the content at
        /// x≈100.4; when false, they sit at about +923.5 and -100.6.
        /// </summary>
        public void ChangeMenuArrange(bool userToLeft)
        {
            if (userToLeft)
            {
                userRect.localPosition = new Vector3(-923.4998f, 0f, 0f);
                contentRect.localPosition = new Vector3(100.3521f, 0f, 0f);
            }
            else
            {
                userRect.localPosition = new Vector3(923.5f, 0f, 0f);
                contentRect.localPosition = new Vector3(-100.6481f, 0f, 0);
            }
        }

        public void OnChangeUser(bool isLogin)
        {
            // Whether the user space toggle is shown depends on CurrentUser, not on isLogin. With
            // no user, the everyday tab is forced on and the user tab is hidden.
            if(UserServices.CurrentUser!=null)
            {
                userSpaceToggle.SetActive(true);
                userToggle.isOn = true;
            }
            else
            {
                everydayToggle.isOn = true;
                userSpaceToggle.SetActive(false);
            }

            // A NavigationPos of 0 means the user menu goes on the left.
            ChangeMenuArrange(SystemServices.NavigationPos == 0);
        }
    }
}
