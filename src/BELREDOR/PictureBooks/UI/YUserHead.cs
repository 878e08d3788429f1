/*
 * Shows one saved account as an avatar and name in the SetPersonDialogue list and handles its
 * gestures. IniteItem stores the model and state, and Inite must follow it. Inite loads the
 * avatar, then after a short MEC delay ChangeUserUI restyles the head for Login or UnLogin. A tap
 * on an UnLogin head logs in or switches to that account, a long press reveals a delete button,
 * and ChangeName renames through UserServices. Heads share SetPersonDialogue's static userAvatars
 * list and its single deleteGame slot.
 */
using System.Collections.Generic;
using MEC;
using BELREDOR.Dialogue;
using BELREDOR.Misc;
using BELREDOR.Net;
using BELREDOR.Net.Http;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using BELREDOR.Service;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace BELREDOR.PictureBooks.UI
{
  public class YUserHead : MonoBehaviour, ILongPressHandler, ISingleClickHander
  {
    /// <summary>
    /// Login draws the head large and opaque. UnLogin draws it small and half transparent, and it
    /// is the only state a tap acts on.
    /// </summary>
    public UserState userState;
    [SerializeField]
    private LInputField userName;
    [SerializeField]
    private Button editBtn;
    [SerializeField]
    private FilletImage filletImage;
    [SerializeField]
    private Button deleteBtn;
    [SerializeField]
    private GameObject loading;
    public UserBaseModel userModel;
    /// <summary>
    /// Name recorded when the rename callback runs; an edit equal to it is not sent.
    /// </summary>
    private string userOldName;
    public void IniteItem(UserBaseModel info, UserState state)
    {
      this.userState = state;
      this.userModel = info;
    }
    public void Inite()
    {
      string url = this.userModel.avatar;
      // An invalid avatar URL is replaced by a fixed default image address, and a failed download
      // falls back to ConstValues.DefaultTexture.
      if (!NetUtil.CheckURLValid(url))
        url = "http://assets.example/init/courseware_default_log.jpg";
      HttpHelper.LoadTexture(url, tex => this.filletImage.texture = tex, err =>
      {
        Debug.LogWarning("图片加载失败！");
        this.filletImage.texture = ConstValues.DefaultTexture;
      }, 0);
      Timing.Instance.RunCoroutineOnInstance(this.ChangeUserUI());
      this.transform.localScale = Vector3.one;
    }

    private IEnumerator<float> ChangeUserUI()
    {
      yield return Timing.WaitForSeconds(0.2f);
      this.loading.SetActive(false);
      this.userName.text = this.userModel.username;
      RectTransform userNameRect = this.userName.GetComponent<RectTransform>();
      // Width is estimated as characters times font size, e.g. 5 characters at size 40 give 200.
      // The edit button is placed from this width.
      userNameRect.sizeDelta = new Vector2((float) this.userName.text.Length * this.userName.m_TextComponent.fontSize, userNameRect.rect.height);
      switch (this.userState)
      {
        case UserState.Login:
          // The edit button is hidden for a certified current user and shown when no user info is
          // loaded.
          if (UserServices.CurrentUserInfo != null)
            this.editBtn.gameObject.SetActive(!UserServices.CurrentUserInfo.is_certified);
          else
            this.editBtn.gameObject.SetActive(true);
          this.filletImage.rectTransform.sizeDelta = new Vector2(316f, 316f);
          // Radii of half the 316 size make the image a circle; the UnLogin case does the same
          // with 90 for 180.
          this.filletImage.Radius = new int[4]
          {
            158,
            158,
            158,
            158
          };
          this.filletImage.color = Color.white;
          this.userName.m_TextComponent.color = new Color(this.userName.m_TextComponent.color.r, this.userName.m_TextComponent.color.g, this.userName.m_TextComponent.color.b, 1f);
          RectTransform editBtnRect = this.editBtn.GetComponent<RectTransform>();
          // The button sits half the name width plus its own width right of center, e.g. 100 + 40
          // = 140 for a 200-wide name and a 40-wide button.
          editBtnRect.localPosition = new Vector3(userNameRect.rect.width / 2f + editBtnRect.rect.width, editBtnRect.localPosition.y);
          break;
        case UserState.UnLogin:
          this.editBtn.gameObject.SetActive(false);
          this.filletImage.rectTransform.sizeDelta = new Vector2(180f, 180f);
          this.filletImage.Radius = new int[4]
          {
            90,
            90,
            90,
            90
          };
          this.filletImage.color = new Color(1f, 1f, 1f, 0.5f);
          this.userName.m_TextComponent.color = new Color(this.userName.m_TextComponent.color.r, this.userName.m_TextComponent.color.g, this.userName.m_TextComponent.color.b, 0.5f);
          break;
      }
    }

    public void OnLongPress(PointerEventData eventData)
    {
      if (this.userState == UserState.UnLogin)
        return;
      this.deleteBtn.gameObject.SetActive(true);
      // deleteGame holds the one delete button shown across all heads, so opening this one hides
      // any other.
      if (SetPersonDialogue.deleteGame != null && SetPersonDialogue.deleteGame != this.deleteBtn.gameObject)
        SetPersonDialogue.deleteGame.SetActive(false);
      SetPersonDialogue.deleteGame = this.deleteBtn.gameObject;
    }

    public void DeleteClick()
    {
      // Nothing changes unless the dialogue returns Operate. Then the account with
      // UserServices.CurrentUser's id is deleted, this head returns to the pool with its model
      // cleared, and the list width is recomputed.
      DialogueManager.Instance.OpenDialogue(EnumDialogue.UserDelete, result =>
      {
        if (result != EnumDialogueResult.Operate)
          return;
        UserServices.DeleteUser(UserServices.CurrentUser.user_id);
        Debug.Log("删除账户!!!");
        LGameobjectPool.Instance.Release(ObjectType.UserHead, this.gameObject);
        this.userModel = null;
        SetPersonDialogue.userAvatars.Remove(this.transform.GetComponent<YUserHead>());
        ((SetPersonDialogue) DialogueManager.Instance.GetDialogue(EnumDialogue.SetPerson)).SetContentWidth();
      });
    }

    public void ChangeName()
    {
      this.userName.ActivateInputField();
      // Listeners are cleared first so repeated calls do not stack handlers.
      this.userName.onEndEdit.RemoveAllListeners();
      this.userName.onEndEdit.AddListener(text =>
      {
        // Empty or unchanged text sends nothing. The layout and userOldName update whenever the
        // rename callback runs, whatever its code.
        if (string.IsNullOrEmpty(this.userName.text) || !(this.userOldName != this.userName.text))
          return;
        UserServices.MidifyUserName(this.userModel.user_id, this.userName.text, (code, result) =>
        {
          this.userOldName = this.userName.text;
          RectTransform userNameRect = this.userName.GetComponent<RectTransform>();
          userNameRect.sizeDelta = new Vector2((float) this.userName.text.Length * this.userName.m_TextComponent.fontSize, userNameRect.rect.height);
          RectTransform editBtnRect = this.editBtn.GetComponent<RectTransform>();
          editBtnRect.localPosition = new Vector3(userNameRect.rect.width / 2f + editBtnRect.rect.width, editBtnRect.localPosition.y);
        });
      });
    }

    public void OnSingleClick(PointerEventData eventData)
    {
      // Any tap closes the delete button that is showing, even a tap on a logged-in head.
      if (SetPersonDialogue.deleteGame != null)
        SetPersonDialogue.deleteGame.SetActive(false);
      if (this.userState != UserState.UnLogin)
        return;
      if (UserServices.CurrentUser == null)
      {
        Debug.Log("Phone:" + this.userModel.phone);
        // With no stored password for this phone, the code-login dialogue opens with the phone
        // filled in; a failed password login ends in the same place. A stored password is kept
        // encrypted and is sent as it is.
        if (string.IsNullOrEmpty(UserServices.GetUserPwd(this.userModel.phone)))
        {
          LoginDialogue loginDialogue = (LoginDialogue) DialogueManager.Instance.GetDialogue(EnumDialogue.Login);
          loginDialogue.CodeLogin();
          loginDialogue.phoneNum.text = this.userModel.phone;
        }
        else
        {
          UserServices.PassLogin(this.userModel.phone, UserServices.GetUserPwd(this.userModel.phone), result =>
          {
            this.userState = UserState.Login;
            this.Inite();
          }, error =>
          {
            LoginDialogue loginDialogue = (LoginDialogue) DialogueManager.Instance.GetDialogue(EnumDialogue.Login);
            loginDialogue.CodeLogin();
            loginDialogue.phoneNum.text = this.userModel.phone;
            Debug.Log("Error:" + error);
          }, true);
        }
      }
      else
      {
        // Every other head still in Login is set to UnLogin and restyled, then this head becomes
        // Login. Inite hides the loading indicator again after its 0.2 s delay.
        this.loading.SetActive(true);
        UserServices.ChangeUser(this.userModel.user_id);
        for (int index = 0; index < SetPersonDialogue.userAvatars.Count; ++index)
        {
          if (SetPersonDialogue.userAvatars[index].userModel.user_id != this.userModel.user_id && SetPersonDialogue.userAvatars[index].userState == UserState.Login)
          {
            SetPersonDialogue.userAvatars[index].userState = UserState.UnLogin;
            SetPersonDialogue.userAvatars[index].Inite();
          }
        }
        this.userState = UserState.Login;
        this.Inite();
      }
    }
  }
}
