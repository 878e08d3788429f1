/*
 * Drives the editor's top bar: quit, save, share, undo/redo and toggling a few side menus. Saving
 * asks the user to log in if needed, shows a type dialog on a first save, and then calls Save.
 * Save uploads a fresh thumbnail only when CoursewareManager.IsAlter says the courseware changed.
 * Share reuses the save path with isShare set, so a save that returns code 1 replaces the save
 * dialog with the share panel. Undo/redo button state is set through static methods that use
 * static copies of the serialized buttons.
 */
using UnityEngine;
using BELREDOR.Misc;
using BELREDOR.PB;
using BELREDOR.Dialogue;
using UnityEngine.UI;
using BELREDOR.Service;
using BELREDOR.Courseware;
using UnityEngine.Events;
using System;
using UniRx;

namespace BELREDOR.PictureBooks.UI
{
	public class TopMenus : UITouchBase
	{
		[SerializeField]
		private Button reDo;
		[SerializeField]
		private Button unDo;
		/// <summary>
		/// Static copies made in Start so the static Show and Hide methods work without an
		/// instance; SetState ignores them while they are still null.
		/// </summary>
		private static Button reDoBtn;
		private static Button unDoBtn;
		/// <summary>
		/// Set by OnOpenShare and cleared once a save result arrives.
		/// </summary>
		private bool isShare;
		private YThemeManager themeManager;
		private YAssetTitle assetTitle;

		void Start()
		{
			reDoBtn = reDo;
			unDoBtn = unDo;
		}

		public void OnQuiteButtonClick()
		{
			OnTouchDetect(compatiblePanel);
			// Unchanged courseware leaves at once; changed courseware asks first, and
			// OnQuiteCompleted handles the answer.
			if(CoursewareManager.IsAlter)
			{
				DialogueManager.Instance.OpenDialogue(EnumDialogue.Quite, OnQuiteCompleted);
			}
			else
			{
				CoursewareManager.LoadWeb();
			}
		}

		public void OnSaveButtonClick()
		{
			OnTouchDetect(compatiblePanel);
			if (UserServices.IsLogin)
			{
				SaveCourseware();
			}
			else
			{
				// Waits for the login result; OnLogin unsubscribes itself, so one login triggers
				// at most one save.
				UserServices.OnUserChanged += OnLogin;
				LoginDialogue login = (LoginDialogue)DialogueManager.Instance.GetDialogue(EnumDialogue.Login);
				login.CodeLogin();
			}
		}

		void OnLogin(bool isLogin)
		{
			UserServices.OnUserChanged -= OnLogin;
			if (isLogin)
			{
				SaveCourseware();
			}
			else
			{
				Debug.LogWarning("取消登录，或者登录失败");
			}
		}

		/// <summary>
		/// 课件保存前处理
		/// </summary>
		void SaveCourseware()
		{
			// Courseware not saved before must first go through the type-selection dialog, and
			// only its Operate result continues to Save.
			if (!CoursewareManager.IsSaved)
			{
				DialogueManager.Instance.OpenDialogue(EnumDialogue.SelectedType, (result) =>
				{
					if (result == EnumDialogueResult.Operate)
					{
						Save();
					}
				});
				DialogueManager.CloseMask();
			}
			else
			{
				Save();
			}
		}

		/// <summary>
		/// 保存
		/// </summary>
		void Save()
		{
			DialogueManager.Instance.OpenDialogue(EnumDialogue.Save, OnSaveCompleted);
			// Thumbnails are saved every time, before the branch on whether anything changed.
			SingletonNotMono<LThumManage>.Instance.Save();
			if (CoursewareManager.IsAlter)
			{
				LpageCtrl.Instance.Save();
				// The rendered canvas is scaled to THUM_WIDTH by THUM_HEIGHT, encoded as PNG and
				// uploaded. The returned URL becomes icon_url before the courseware and its page
				// are saved.
				var texture = RenderCanvas.Instance.GetScreenPixe();
				TextureScale.Bilinear(texture, ConstValues.THUM_WIDTH, ConstValues.THUM_HEIGHT);
				OssServices.RxPutObjectFromBytesInThread(texture.EncodeToPNG(), ".png")
					.Subscribe(imgUrl =>
					{
						CoursewareManager.CurrentPM.icon_url =  imgUrl;
						CoursewareManager.SaveCoursewareWithPage((code,msg)=> 
						{
							// Code 1 counts as success and swaps the save dialog for the share
							// panel; any other code shows msg in the save dialog.
							if (isShare)
							{
								if(code==1)
								{
									DialogueManager.Instance.HideDialogue(EnumDialogue.Save);
									DialogueManager.Instance.OpenDialogue(EnumDialogue.SharePanle);
								}
								else
								{
									DialogueManager.Instance.ShowDetail(EnumDialogue.Save, code, msg);
								}
								isShare = false;
							}
							else
							{
								DialogueManager.Instance.ShowDetail(EnumDialogue.Save, code, msg);
							}
						});
					},error=> 
					{
						// If the upload fails, the error dialog is shown with code -1 and the
						// courseware is not saved.
						DialogueManager.Instance.OpenDialogue(EnumDialogue.ShowError);
						DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, -1, "图片上传失败:" + error.Message);
					});
			}
			else
			{
				// With no changes no thumbnail is uploaded; the result is handled the same way.
				CoursewareManager.SaveCourseware((code, msg) =>
				{
					if (isShare)
					{
						if (code == 1)
						{
							DialogueManager.Instance.HideDialogue(EnumDialogue.Save);
							DialogueManager.Instance.OpenDialogue(EnumDialogue.SharePanle);
						}
						else
						{
							DialogueManager.Instance.ShowDetail(EnumDialogue.Save, code, msg);
						}
						isShare = false;
					}
					else
					{
						DialogueManager.Instance.ShowDetail(EnumDialogue.Save, code, msg);
					}
				});
			}
		}

		void OnQuiteCompleted(EnumDialogueResult result)
		{
			// Hide ignores the choice, Operate saves through the normal save path, and Close
			// leaves without saving.
			switch (result)
			{
				case EnumDialogueResult.Hide:
					Debug.Log("隐藏弹窗，误操作");
					break;
				case EnumDialogueResult.Operate:
					OnSaveButtonClick();
					break;
				case EnumDialogueResult.Close:
					CoursewareManager.LoadWeb();
					break;
			}
		}

		void OnSaveCompleted(EnumDialogueResult result)
		{
			// Operate on the save dialog leaves the editor for the user's space.
			if (result == EnumDialogueResult.Operate)
			{
				HomeServices.EnumHomeSpace = EnumHomeSpace.UserSpace;
				CoursewareManager.LoadWeb();
			}
		}

		/// <summary>
		/// Undo steps the current page back one command; redo steps it forward again.
		/// </summary>
		public void OnUndoBtnClick()
		{
			OnTouchDetect(compatiblePanel);
			CommandManager.Instance.UnDoCommand();
		}
		public void OnRedoBtnClick()
		{
			OnTouchDetect(compatiblePanel);
			CommandManager.Instance.ReDoCommand();
		}

		public static void ShowRedo()
		{
			SetState(reDoBtn, true);
		}

		public static void ShowUndo()
		{
			SetState(unDoBtn, true);
		}
		public static void HideRedo()
		{
			SetState(reDoBtn, false);
		}

		public static void HideUndo()
		{
			SetState(unDoBtn, false);
		}

		private static void SetState(Button btn, bool state)
		{
			if (btn == null)
				return;
			btn.interactable = state;
		}

		public void OnOpenShare()
		{
			isShare = true;
			OnSaveButtonClick();
		}

		#region 自定义菜单

		public void OnShowDyAssetUI()
		{
			if (DyAssetPanelManager.Instance.isOpen)
			{
				DyAssetPanelManager.Instance.OnCloseMenu();
			}
			else
			{
				DyAssetPanelManager.Instance.OnOpenMenu();
			}
		}
		public void OnShowMiddleUI()
		{
			if (MiddleManage.Instance.isOpen)
			{
				MiddleManage.Instance.OnCloseMenu();
			}
			else
			{
				MiddleManage.Instance.OnOpenMenu();
			}
		}
		public void OnShowThemeUI()
		{
			// Found on first use and cached; operate is set before each toggle so the menu works
			// in background-changing mode, and the assets menu is then pointed at theme assets.
			if (themeManager == null)
			{
				themeManager = FindObjectOfType<YThemeManager>();
			}
			themeManager.operate = ThemeOperate.ChangeThemeBg;
			if (themeManager.isOpen)
			{
				themeManager.OnCloseMenu();
			}
			else
			{
				themeManager.OnOpenMenu();
			}
			AssetsMenu.loadAssetsType = AssetsMenu.LoadAssetsType.ThemeAssets;
		}
		#endregion
	}
}
