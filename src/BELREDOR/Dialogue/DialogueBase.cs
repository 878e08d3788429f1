/*
 * Enumerations for the dialogue layer. EnumDialogue names each dialogue or popup kind, LoginType
 * and ForgetpwdType pick the login or password-reset flow, and EnumDialogueResult reports how a
 * dialogue ended.
 */
using UnityEngine;

namespace BELREDOR.Dialogue
{
    public enum ForgetpwdType
    {
        LoginSetpwd,
        ChangeSetpwd
    }
    public enum LoginType
    {
        CodeLogin,
        PasswordLogin, FindPwdFirst, FindPwdSed,
    }
    /// <summary>
    /// Members take implicit values from 0 in declaration order, so inserting or reordering one
    /// shifts every value after it.
    /// </summary>
    public enum EnumDialogue
    {
        Setting,
        /// <summary>
        /// 自动连接
        /// </summary>
        AutoConnect,
        /// <summary>
        /// 退出
        /// </summary>
        Quite,
        /// <summary>
        /// 保存
        /// </summary>
        Save,
        /// <summary>
        /// 错误弹出框
        /// </summary>
        ShowError,
        Loading,
        /// <summary>
        /// 场景切换退出
        /// </summary>
        ScenesQuite, 
        /// <summary>
        /// 内存不足
        /// </summary>
        LowMemory,
        LoadingScene,
        /// <summary>
        /// 更新APK
        /// </summary>
        UpdateAPP,
        SelectedType,
Login,

      SetPassword,
      SetSystem,
      SetPerson,
      Recommend,
      UserDelete, ShowVideoDialogue,
      SharePanle,
      ParentalLock,
      ShowErrorDialogueTwo,
      UserRecommend,
      OverLook,
      Choice,
      EyeProtection,
      UserFeedback,
      MaskDialogue,
      QRCodeDialogue
    }
    /// <summary>
    /// Close is fixed at -1 while Hide and Operate take the implicit 0 and 1, so
    /// default(EnumDialogueResult) is Hide.
    /// </summary>
    public enum EnumDialogueResult
    {
        Hide,
        Operate,
        Close = -1
    }
}
