/*
 * Runs the user profile panel. Show releases leftover user heads to the pool and builds one head
 * per entry in UserServices.Users, marking the current user's head as logged in. SetUserInfo then
 * sizes and scrolls the head strip and, when logged in, fetches the profile into the sex, birthday
 * and introduction controls. Loaded values are kept in userOld* so the Midify* methods send only
 * changed fields. Close refreshes the home screen avatar and name and releases the heads. The
 * static userAvatars and deleteGame hold the current head list and an object hidden on close or
 * login.
 */
using System.Collections.Generic;
using DG.Tweening;
using BELREDOR.Misc;
using BELREDOR.Net;
using BELREDOR.Net.Http;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Service;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BELREDOR.Dialogue
{
    public class SetPersonDialogue : Dialogue
    {
        private const string userHead = "Prefabs/Settings/User Head";

        /// <summary>
        /// 用户内容
        /// </summary>
        [SerializeField] public RectTransform userContent;

        /// <summary>
        /// 新增用户按钮
        /// </summary>
        [SerializeField] public RectTransform addBtnRect;

        /// <summary>
        /// 用户列表滚动
        /// </summary>
        [SerializeField] private ScrollRect scrollRect;

        [SerializeField] private HorizontalLayoutGroup group;

        /// <summary>
        /// 用户信息物体
        /// </summary>
        [SerializeField] private GameObject userInfoMask;

        /// <summary>
        /// 用户头像
        /// </summary>
        public static List<YUserHead> userAvatars;

        /// <summary>
        /// Last loaded or sent values, which the Midify* methods compare against; sex is 0 for "女"
        /// and 1 otherwise.
        /// </summary>
        private int userOldSex;
        private string userOldBirthday;
        private string userOldProfile;

        /// <summary>
        /// 用户性别
        /// </summary>
        [SerializeField] private Dropdown userSex;

        /// <summary>
        /// 用户生日
        /// </summary>
        [SerializeField] private Button userAgeBtn;

        [SerializeField] private Text userAge;

        /// <summary>
        /// 教师界面
        /// </summary>
        [SerializeField] private RectTransform teacher;

        [SerializeField] private Text userCerName;
        [SerializeField] private Text userkgName;

        /// <summary>
        /// 普通用户界面
        /// </summary>
        [SerializeField] private RectTransform common;

        /// <summary>
        /// 用户介绍
        /// </summary>
        [SerializeField] private InputField introduce;


        //删除物体
        public static GameObject deleteGame = null;

        public override void Show()
        {
            base.Show();
            var rt = transform as RectTransform;
            rt.SetAnchor(0.0f, 0.0f, 0.0f, 0.0f);
            // More than one child means heads remain beside the add button, so they are released
            // first to avoid duplicates.
            if (userContent.childCount > 1)
            {
                DestroyItem();
            }

            LoadUsers();
        }

        public override void Close()
        {
            base.Close();
            if (deleteGame != null)
            {
                deleteGame.SetActive(false);
            }

            // The home avatar is loaded from the user's URL. It falls back to a fixed default URL
            // when the check fails, and to ConstValues.DefaultTexture when loading fails.
            if (UserServices.CurrentUser != null)
            {
                var avaterUrl = UserServices.CurrentUser.avatar;
                if (!NetUtil.CheckURLValid(avaterUrl))
                {
                    avaterUrl = "http://assets.example/init/courseware_default_log.jpg";
                }

                HttpHelper.LoadTexture(
                    avaterUrl,
                    (tex) =>
                    {
                        Singleton<HomeManager>.Instance.userAvatar.texture = tex;
                        Singleton<HomeManager>.Instance.userAvatar.color = Color.white;
                    }, (err) =>
                    {
                        Debug.LogWarning("图片加载失败！");
                        Singleton<HomeManager>.Instance.userAvatar.texture = ConstValues.DefaultTexture;
                        Singleton<HomeManager>.Instance.userAvatar.color = Color.white;
                    }
                );
                Singleton<HomeManager>.Instance.userName.text = UserServices.CurrentUser.username;
            }
            else
            {
                // With no user, the home screen gets its stored avatar texture and the
                // not-logged-in label.
                Singleton<HomeManager>.Instance.userAvatar.texture = Singleton<HomeManager>.Instance.userAvatarTexture;
                Singleton<HomeManager>.Instance.userName.text = "未登录";
            }


            // Heads are released after the home refresh, so the next Show starts from only the add
            // button.
            if (userContent.childCount > 1)
            {
                DestroyItem();
            }
        }

        /// <summary>
        /// 新建用户
        /// </summary>
        public void PersonLogin()
        {
            var loginDialogue = DialogueManager.Instance.GetDialogue(EnumDialogue.Login) as LoginDialogue;
            // Switches the login dialogue to code login with an emptied phone field for adding
            // another account.
            loginDialogue.CodeLogin();
            if (!string.IsNullOrEmpty(loginDialogue.phoneNum.text))
            {
                loginDialogue.phoneNum.text = string.Empty;
            }

            if (deleteGame != null)
            {
                deleteGame.SetActive(false);
            }
        }

        public void SetPwd()
        {
            var pwdDialogue =
                DialogueManager.Instance.GetDialogue(EnumDialogue.SetPassword) as SetPasswordDialogue;
            // User info is fetched first so is_password is current: users with a password get the
            // change form (0), and others get the reset form (1).
            UserServices.GetUserInfo(UserServices.UserId,
                (code, msg) =>
                {
                    if (UserServices.CurrentUser.is_password)
                    {
                        pwdDialogue.ShowDetail(0);
                    }

                    else
                    {
                        pwdDialogue.ShowDetail(1);
                    }
                });
        }

        /// <summary>
        /// 加载用户
        /// </summary>
        public void LoadUsers()
        {
            //每次修改都会生成一个新数组
            userAvatars = new List<YUserHead>();
            foreach (var user in UserServices.Users.Values)
            {
                var gameObject = LGameobjectPool.Instance.Get(ObjectType.UserHead);
                gameObject.transform.SetParent(userContent);
                var userHead = gameObject.GetComment<YUserHead>();
                // Each head is first set UnLogin and set again as Login only when its user_id
                // equals UserServices.UserId.
                userHead.IniteItem(user, UserState.UnLogin);
                if (userHead.userModel.user_id == UserServices.UserId)
                {
                    userHead.IniteItem(user, UserState.Login);
                }

                userHead.Inite();
                userAvatars.Add(userHead);
            }

            SetUserInfo();
            // Keeps the add button after every head, so DestroyItem finds a head at index 0.
            addBtnRect.SetAsLastSibling();
        }

        public void SetContentWidth()
        {
            // Runs only with more than two children. Example: 4 children, spacing 20 and button
            // width 240 give (4-1)*(20+240)+316 = 1096.
            if (userContent.childCount > 2)
            {
                //用户内容的长度
                float contentWidth = (userContent.childCount - 1) * (group.spacing + addBtnRect.rect.width) + 316;
                userContent.sizeDelta = new Vector2(contentWidth, userContent.rect.height);
                var vRight = Vector2.zero;
                for (int i = 0; i < userAvatars.Count; i++)
                {
                    if (userAvatars[i].userModel.user_id == UserServices.UserId)
                    {
                        vRight = userAvatars[i].transform.localPosition;
                        // Scrolls toward the current user's head: indices 0 and 1 keep position 0,
                        // and index 3 moves to (3-1)*-260 = -520.
                        if (i < 2)
                        {
                            userContent.DOAnchorPosX(0, 0.2f);
                        }
                        else
                        {
                            userContent.DOAnchorPosX((i - 1) * (-260), 0.2f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 设置用户信息
        /// </summary>
        public void SetUserInfo()
        {
            SetContentWidth();
            if (UserServices.IsLogin)
            {
                UserServices.GetUserInfo(UserServices.UserId, (code, msg) =>
                {
                    // The mask stays hidden while a profile is shown and is shown again when no
                    // profile came back.
                    userInfoMask.SetActive(false);
                    var info = UserServices.CurrentUserInfo;
                    if (info == null)
                    {
                        DefaultUserInfo();
                        userInfoMask.SetActive(true);
                    }
                    else
                    {
                        // Option 0 is set to the stored sex and option 1 to the other, then value
                        // 0 is selected, so the current sex stays selected.
                        userSex.captionText.text = info.sex == 1 ? "男" : "女";
                        userSex.options[0].text = userSex.captionText.text;
                        userSex.options[1].text = info.sex == 1 ? "女" : "男";
                        userSex.value = 0;
                        if (!string.IsNullOrEmpty(info.birthday))
                        {
                            userAge.text = info.birthday;
                        }
                        else
                        {
                            userAge.text = "1990/02/02";
                        }

                        if (!string.IsNullOrEmpty(info.personal_profile))
                        {
                            introduce.text = info.personal_profile;
                        }
                        else
                        {
                            introduce.text = string.Empty;
                        }

                        // Certified users cannot edit sex or birthday and see the teacher block,
                        // with names filled when certified_msg exists. Others get editable
                        // controls and the common block.
                        if (info.is_certified)
                        {
                            userSex.interactable = false;
                            userSex.captionText.color = ConstValues.TextCerColor;
                            userAgeBtn.interactable = false;
                            userAge.color = ConstValues.TextCerColor;
                            teacher.gameObject.SetActive(true);
                            common.gameObject.SetActive(false);
                            if (info.certified_msg != null)
                            {
                                userCerName.text = info.certified_msg.teacher_name;
                                userkgName.text = info.certified_msg.kg_name;
                            }
                        }
                        else
                        {
                            userSex.interactable = true;
                            userSex.captionText.color = ConstValues.TextUnCerColor;
                            userAgeBtn.interactable = true;
                            userAge.color = ConstValues.TextUnCerColor;
                            teacher.gameObject.SetActive(false);
                            common.gameObject.SetActive(true);
                        }
                    }

                    // Snapshot taken after the controls are filled, including the default path, so
                    // later edits compare against what was shown.
                    userOldSex = userSex.captionText.text == "女" ? 0 : 1;
                    userOldBirthday = userAge.text;
                    userOldProfile = introduce.text;
                });
            }
        }


        /// <summary>
        /// 退出登录
        /// </summary>
        public void SignOut()
        {
            // The confirmation is opened with a callback and then given its message. Only an
            // Operate result signs out, sets every head to UnLogin and restores default info.
            DialogueManager.Instance.OpenDialogue(EnumDialogue.UserDelete,
                (result) =>
                {
                    if (result == EnumDialogueResult.Operate)
                    {
                        UserServices.SignOut();
                        Debug.Log("退出登录");
                        for (int i = 0; i < userAvatars.Count; i++)
                        {
                            userAvatars[i].userState = UserState.UnLogin;
                            userAvatars[i].Inite();
                        }

                        DefaultUserInfo();
                    }
                });
            DialogueManager.Instance.ShowDetail(EnumDialogue.UserDelete, 1, "是否退出此账户");
        }


        public void DestroyItem()
        {
            // Releases childCount - 1 objects, each taken from index 0; with the add button last,
            // these are the heads. userAvatars stays null until the next LoadUsers.
            var length = userContent.childCount;
            for (int i = 1; i < length; i++)
            {
                var user = userContent.GetChild(0);
                if (user != null)
                {
                    LGameobjectPool.Instance.Release(ObjectType.UserHead, user.gameObject);
                }
            }

            userAvatars = null;
        }

        public void DefaultUserInfo()
        {
            // Resets the controls and shows the mask; the userOld* snapshot is left unchanged.
            userInfoMask.SetActive(true);
            userSex.captionText.text = "女";
            userAge.text = "1990/02/02";
            teacher.gameObject.SetActive(false);
            common.gameObject.SetActive(true);
            introduce.text = string.Empty;
        }

        public void MidifyUserSex()
        {
            var sex = userSex.captionText.text == "女" ? 0 : 1;
            // The request is sent only on a change, and the snapshot is updated at once without
            // waiting for the result.
            if (!userOldSex.Equals(sex))
            {
                UserServices.MidifyUserSex(UserServices.UserId, userSex.captionText.text == "女" ? 0 : 1,
                    (code, result) => { });
                userOldSex = sex;
            }
        }

        public void MidifyUserBirthday()
        {
            // Same pattern as the sex update: compare with the snapshot, send on change, then
            // update the snapshot.
            if (!userOldBirthday.Equals(userAge.text))
            {
                UserServices.MidfyUserBirthday(UserServices.UserId, userAge.text, (code, result) =>
                {
                });
                userOldBirthday = userAge.text;
            }
        }

        public void MidifyUserProfile()
        {
            if (!userOldProfile.Equals(introduce.text))
            {
                UserServices.MidifyUserProfile(UserServices.UserId, introduce.text, (code, result) => { });
                userOldProfile = introduce.text;
            }
        }
    }
}
