/*
 * Keeps the signed-in user and the list of remembered users in PlayerPrefs, and wraps the account
 * HTTP calls. Storage uses four kinds of keys: USERS_KEY holds the id list, "<id>base" holds each
 * user's JSON, the phone number holds that user's encrypted password, and RECENT_USER holds the
 * last signed-in id. Users stays null until InitializeUsers or AddUser sets it, and several
 * methods dereference it. A successful login passes through Login into AddUser, which saves the
 * user, then to the caller's callback, then to OnUserChanged(true).
 */
using BestHTTP;
using LitJson;
using BELREDOR.Misc;
using BELREDOR.Net.Http;
using BELREDOR.Net.Json;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;

namespace BELREDOR.Service
{
	public static class UserServices
	{
		/// <summary>
		/// Holds ids joined with a trailing pipe, for example "12|57|".
		/// </summary>
		private const string USERS_KEY = "OMUSERS";

		/// <summary>
		/// Holds the last signed-in id as a string; InitializeUsers uses it for automatic sign-in.
		/// </summary>
		private const string RECENT_USER = "OMRECENTUSER";

		/// <summary>
		/// Raised with true after a login or a user switch, and with false after sign-out.
		/// </summary>
		public static event UnityAction<bool> OnUserChanged;

		public static Dictionary<int, UserBaseModel> Users
		{
			get;
			private set;
		}

		public static UserBaseModel CurrentUser
		{
			get;
			private set;
		}

		public static UserInfoModel CurrentUserInfo
		{
			get;
			private set;
		}

		public static bool IsLogin => CurrentUser != null;

		/// <summary>
		/// Zero when nobody is signed in.
		/// </summary>
		public static int UserId => (CurrentUser == null) ? 0 : CurrentUser.user_id;

		/// <summary>
		/// False when no user info has been fetched, as right after sign-out.
		/// </summary>
		public static bool IsCertified => (CurrentUserInfo != null) ? CurrentUserInfo.is_certified : false;

		/// <summary>
		/// Example: "12|57|" splits into 12 and 57, with the empty tail dropped, and these are read
		/// from keys "12base" and "57base"; an id with no such key, or one already loaded, is
		/// skipped, and a non-numeric id makes int.Parse throw.
		/// </summary>
		public static void InitializeUsers()
		{
			if (PlayerPrefs.HasKey(USERS_KEY))
			{
				Users = new Dictionary<int, UserBaseModel>();
				string usersStr = PlayerPrefs.GetString(USERS_KEY);
				string[] userIds = usersStr.Split(new char[1] { '|' }, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < userIds.Length; i++)
				{
					string key = userIds[i] + "base";
					if (PlayerPrefs.HasKey(key))
					{
						UserBaseModel model = JsonUtil.JsonToObject<UserBaseModel>(PlayerPrefs.GetString(key));
						int userId = int.Parse(userIds[i]);
						if (!Users.ContainsKey(userId))
						{
							Users.Add(userId, model);
						}
					}
				}
			}
			else
			{
				Users = new Dictionary<int, UserBaseModel>();
				CurrentUser = null;
			}
			// Automatic sign-in needs the recent id to be among the loaded users; the info request
			// then runs with no callback.
			if (!PlayerPrefs.HasKey(RECENT_USER))
			{
				return;
			}
			int recentUserId = int.Parse(PlayerPrefs.GetString(RECENT_USER));
			if (Users != null && Users.ContainsKey(recentUserId))
			{
				CurrentUser = Users[recentUserId];
				UnityEngine.Debug.Log("自动登录：" + CurrentUser.user_id + " / " + CurrentUser.username);
				GetUserInfo(UserId);
			}
		}

		/// <summary>
		/// Returns the stored Encrypt output, not the plain password, or null when the phone is
		/// empty or has nothing stored.
		/// </summary>
		public static string GetUserPwd(string phone)
		{
			if (!string.IsNullOrEmpty(phone) && PlayerPrefs.HasKey(phone))
			{
				return PlayerPrefs.GetString(phone);
			}
			return null;
		}

		/// <summary>
		/// Throws if Users is still null; an unknown id gives null.
		/// </summary>
		public static string GetUserPwd(int userId)
		{
			if (Users.ContainsKey(userId))
			{
				UserBaseModel userBaseModel = Users[userId];
				return GetUserPwd(userBaseModel.phone);
			}
			return null;
		}

		/// <summary>
		/// Removes only the id list; each "&lt;id&gt;base" entry, the stored passwords and the
		/// in-memory Users are kept.
		/// </summary>
		public static bool CleanUsersCache()
		{
			if (PlayerPrefs.HasKey(USERS_KEY))
			{
				PlayerPrefs.DeleteKey(USERS_KEY);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Throws KeyNotFoundException when userId is not in Users.
		/// </summary>
		private static bool DeleteUserPwd(int userId)
		{
			// Passwords are saved under the user's phone, so that is the key deleted.
			string phone = Users[userId].phone;
			if (PlayerPrefs.HasKey(phone))
			{
				PlayerPrefs.DeleteKey(phone);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Runs for every successful login, and the profile JSON is rewritten even when the id is
		/// already listed, so each login refreshes the stored copy.
		/// </summary>
		private static void AddUser(UserBaseModel model)
		{
			CurrentUser = model;
			PlayerPrefs.SetString(RECENT_USER, CurrentUser.user_id.ToString());
			if (Users == null)
			{
				Users = new Dictionary<int, UserBaseModel>();
			}
			if (!Users.ContainsKey(CurrentUser.user_id))
			{
				Users.Add(CurrentUser.user_id, CurrentUser);
			}
			UpdateUser(model);
			UpdateUsers();
		}

		private static void UpdateUser(UserBaseModel model)
		{
			string key = model.user_id + "base";
			PlayerPrefs.SetString(key, JsonUtil.ObjectToString(model));
		}

		private static void UpdateUsers()
		{
			// Writes an empty string when Users is empty, which InitializeUsers reads back as no
			// users.
			StringBuilder stringBuilder = new StringBuilder();
			foreach (int key in Users.Keys)
			{
				stringBuilder.Append(key);
				stringBuilder.Append('|');
			}
			PlayerPrefs.SetString(USERS_KEY, stringBuilder.ToString());
		}

		public static bool DeleteUser(int userId)
		{
			// Whoever is signed in is signed out first, even when userId names another user or is
			// not listed at all; the user's "<id>base" entry is left in place.
			SignOut();
			if (Users.ContainsKey(userId))
			{
				Users.Remove(userId);
				UpdateUsers();
				UnityEngine.Debug.Log("删除用户成功");
				return true;
			}
			return false;
		}

		public static bool ChangeUser(int targetId)
		{
			// Needs a signed-in user and a different, listed target; CurrentUserInfo is not
			// fetched again here.
			if (CurrentUser != null && CurrentUser.user_id != targetId && Users.ContainsKey(targetId))
			{
				CurrentUser = Users[targetId];
				PlayerPrefs.SetString(RECENT_USER, CurrentUser.user_id.ToString());
				if (UserServices.OnUserChanged != null)
				{
					UserServices.OnUserChanged(true);
				}
				return true;
			}
			return false;
		}

		public static bool SignOut()
		{
			if (CurrentUser != null)
			{
				// Forgets the stored password and the recent id, but the user stays in Users and
				// in the saved list.
				DeleteUserPwd(CurrentUser.user_id);
				PlayerPrefs.DeleteKey(RECENT_USER);
				CurrentUser = null;
				CurrentUserInfo = null;
				UnityEngine.Debug.Log("退出登录成功");
				if (UserServices.OnUserChanged != null)
				{
					UserServices.OnUserChanged(false);
				}
				return true;
			}
			return false;
		}

		public static void Register(string phone, string name, string pwd, string repwd, string code, UnityAction<int, string> callback)
		{
			List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
			KeyValuePair<string, string> phoneField = new KeyValuePair<string, string>("phone", phone);
			KeyValuePair<string, string> nameField = new KeyValuePair<string, string>("name", name);
			// Both password fields are sent through Encrypt.
			KeyValuePair<string, string> pwdField = new KeyValuePair<string, string>("password", Encrypt(pwd));
			KeyValuePair<string, string> repwdField = new KeyValuePair<string, string>("password_confirmation", Encrypt(repwd));
			KeyValuePair<string, string> codeField = new KeyValuePair<string, string>("code", code);
			KeyValuePair<string, string> appIdField = new KeyValuePair<string, string>("app_id", Config.APPID.ToString());
			list.Add(phoneField);
			list.Add(nameField);
			list.Add(pwdField);
			list.Add(repwdField);
			list.Add(codeField);
			list.Add(appIdField);
			HttpHelper.SendRequest(Config.Url(Config.API.userRegister), list, delegate(string jsonStr)
			{
				UnityEngine.Debug.Log("注册成功：" + jsonStr);
				JsonProcess(jsonStr, callback);
			}, delegate(string error)
			{
				// A transport error reports code -1; replies go through JsonProcess.
				callback(-1, error);
			}, HTTPMethods.Post);
		}

		public static void PassLogin(string phone, string pwd, UnityAction<UserBaseModel> callback, UnityAction<string> errorCallback, bool pwdEncrypted = false)
		{
			List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
			KeyValuePair<string, string> phoneField = new KeyValuePair<string, string>("phone", phone);
			// Only the encrypted password is kept (see GetUserPwd); signing in with it again passes pwdEncrypted.
			KeyValuePair<string, string> pwdField = new KeyValuePair<string, string>("password", pwdEncrypted ? pwd : Encrypt(pwd));
			list.Add(phoneField);
			list.Add(pwdField);
			Login(Config.Url(Config.API.userPassLogin), list, delegate(UserBaseModel model)
			{
				// Runs after Login's AddUser and before OnUserChanged, and saves the sent hash
				// under the phone the server returned.
				PlayerPrefs.SetString(model.phone, pwdField.Value);
				callback(model);
			}, errorCallback);
		}

		/// <summary>
		/// No password is saved here, so a later GetUserPwd for this phone finds only one stored
		/// earlier.
		/// </summary>
		public static void SMSLogin(string phone, string code, UnityAction<UserBaseModel> callback, UnityAction<string> errorCallback)
		{
			List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
			KeyValuePair<string, string> phoneField = new KeyValuePair<string, string>("phone", phone);
			KeyValuePair<string, string> codeField = new KeyValuePair<string, string>("code", code);
			KeyValuePair<string, string> appIdField = new KeyValuePair<string, string>("app_id", Config.APPID.ToString());
			list.Add(phoneField);
			list.Add(codeField);
			list.Add(appIdField);
			Login(Config.Url(Config.API.userSMSLogin), list, callback, errorCallback);
		}

		public static void ResetPassword(string phone, string pwd, string repwd, string code, UnityAction<int, string> callback)
		{
			List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
			KeyValuePair<string, string> phoneField = new KeyValuePair<string, string>("phone", phone);
			KeyValuePair<string, string> pwdField = new KeyValuePair<string, string>("password", Encrypt(pwd));
			KeyValuePair<string, string> repwdField = new KeyValuePair<string, string>("password_confirmation", Encrypt(repwd));
			KeyValuePair<string, string> codeField = new KeyValuePair<string, string>("code", code);
			KeyValuePair<string, string> appIdField = new KeyValuePair<string, string>("app_id", Config.APPID.ToString());
			list.Add(phoneField);
			list.Add(pwdField);
			list.Add(repwdField);
			list.Add(codeField);
			list.Add(appIdField);
			HttpHelper.SendRequest(Config.Url(Config.API.resetPassword), list, delegate(string jsonStr)
			{
				if (!string.IsNullOrEmpty(jsonStr))
				{
					JsonModel jsonModel = JsonUtil.JsonToObject<JsonModel>(jsonStr);
					// The new hash is saved under the phone argument only when the server reports
					// code 0.
					if (jsonModel.code == 0)
					{
						PlayerPrefs.SetString(phone, pwdField.Value);
						callback(0, "ResetPass Completed");
					}
					else
					{
						callback(jsonModel.code, jsonModel.msg);
					}
				}
				else
				{
					callback(-1, "Data is Null");
				}
			}, delegate(string error)
			{
				UnityEngine.Debug.Log("Error:" + error);
				callback(-1, error);
			}, HTTPMethods.Post);
		}

		/// <summary>
		/// Works like ResetPassword but sends old_password in place of a code, and reports success
		/// with the same message.
		/// </summary>
		public static void ChangePassword(string phone, string oldPwd, string pwd, string repwd, UnityAction<int, string> callback)
		{
			List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
			KeyValuePair<string, string> phoneField = new KeyValuePair<string, string>("phone", phone);
			KeyValuePair<string, string> oldPwdField = new KeyValuePair<string, string>("old_password", Encrypt(oldPwd));
			KeyValuePair<string, string> pwdField = new KeyValuePair<string, string>("password", Encrypt(pwd));
			KeyValuePair<string, string> repwdField = new KeyValuePair<string, string>("password_confirmation", Encrypt(repwd));
			KeyValuePair<string, string> appIdField = new KeyValuePair<string, string>("app_id", Config.APPID.ToString());
			list.Add(phoneField);
			list.Add(oldPwdField);
			list.Add(pwdField);
			list.Add(repwdField);
			list.Add(appIdField);
			HttpHelper.SendRequest(Config.Url(Config.API.changePassword), list, delegate(string jsonStr)
			{
				if (!string.IsNullOrEmpty(jsonStr))
				{
					JsonModel jsonModel = JsonUtil.JsonToObject<JsonModel>(jsonStr);
					if (jsonModel.code == 0)
					{
						PlayerPrefs.SetString(phone, pwdField.Value);
						callback(0, "ResetPass Completed");
					}
					else
					{
						callback(jsonModel.code, jsonModel.msg);
					}
				}
				else
				{
					// An empty reply is answered like ResetPassword's, so the caller always hears back.
					callback(-1, "Data is Null");
				}
			}, delegate(string error)
			{
				callback(-1, error);
			}, HTTPMethods.Post);
		}

		public static void SendSMSCode(string phone, int type, UnityAction<int, string> callback)
		{
			List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
			KeyValuePair<string, string> phoneField = new KeyValuePair<string, string>("phone", phone);
			KeyValuePair<string, string> typeField = new KeyValuePair<string, string>("type", type.ToString());
			KeyValuePair<string, string> appIdField = new KeyValuePair<string, string>("app_id", Config.APPID.ToString());
			list.Add(phoneField);
			list.Add(typeField);
			list.Add(appIdField);
			// Replies go through JsonProcess, so the caller gets the server's code and msg, or -1.
			HttpHelper.SendRequest(Config.Url(Config.API.smsCode), list, delegate(string jsonStr)
			{
				UnityEngine.Debug.Log("发送短信验证码：" + jsonStr);
				JsonProcess(jsonStr, callback);
			}, delegate(string error)
			{
				callback(-1, error);
			}, HTTPMethods.Post);
		}

		public static void GetUserInfo(int userId, UnityAction<int, string> callback = null)
		{
			// Example: user 57 requests the userInfo URL followed by "/57".
			string url = Config.Url(Config.API.userInfo) + "/" + userId;
			HttpHelper.SendRequest(url, delegate(JsonModel<UserInfoModel> jsonModel)
			{
				// The result is stored whatever the reply's code is, before the callback runs.
				CurrentUserInfo = jsonModel.result;
				if (callback != null)
				{
					callback(jsonModel.code, jsonModel.msg);
				}
			}, delegate(string error)
			{
				if (callback != null)
				{
					callback(-1, error);
				}
			}, HTTPMethods.Get);
		}

		/// <summary>
		/// Parse failures and transport errors both go straight to errorCallback.
		/// </summary>
		private static void Login(string url, List<KeyValuePair<string, string>> fieldList, UnityAction<UserBaseModel> callback, UnityAction<string> errorCallback)
		{
			HttpHelper.SendRequest(url, fieldList, delegate(string jsonStr)
			{
				JsonUtil.JsonToObject(jsonStr, delegate(JsonModel<UserBaseModel> jsonModel)
				{
					// Success needs a parsed model, code 0 and a non-null result; otherwise
					// errorCallback gets the server's message, or "User Data is Null" when nothing
					// was parsed.
					if (jsonModel != null && jsonModel.code == 0 && jsonModel.result != null)
					{
						AddUser(jsonModel.result);
						callback(jsonModel.result);
						if (UserServices.OnUserChanged != null)
						{
							UserServices.OnUserChanged(true);
						}
					}
					else
					{
						errorCallback((jsonModel == null) ? "User Data is Null" : jsonModel.msg);
					}
				}, errorCallback);
			}, errorCallback, HTTPMethods.Post);
		}

		/// <summary>
		/// On success the new name is copied to CurrentUser, whichever userId was sent, and its
		/// stored JSON is rewritten; the other Midify methods change no local state.
		/// </summary>
		public static void MidifyUserName(int userId, string userName, UnityAction<int, UserInfoModel> callback)
		{
			MidifyUserInfo(userId, "username", userName, delegate(UserInfoModel userInfo)
			{
				CurrentUser.username = userInfo.username;
				UpdateUser(CurrentUser);
				callback(0, userInfo);
			}, delegate
			{
				callback(-1, null);
			});
		}

		public static void MidifyUserSex(int userId, int sex, UnityAction<int, UserInfoModel> callback)
		{
			MidifyUserInfo(userId, "sex", sex.ToString(), delegate(UserInfoModel userInfo)
			{
				callback(0, userInfo);
			}, delegate
			{
				callback(-1, null);
			});
		}

		public static void MidfyUserBirthday(int userid, string birthday, UnityAction<int, UserInfoModel> callback)
		{
			MidifyUserInfo(userid, "birthday", birthday, delegate(UserInfoModel userInfo)
			{
				callback(0, userInfo);
			}, delegate
			{
				callback(-1, null);
			});
		}

		public static void MidifyUserProfile(int userid, string profile, UnityAction<int, UserInfoModel> callback)
		{
			MidifyUserInfo(userid, "personal_profile", profile, delegate(UserInfoModel userInfo)
			{
				callback(0, userInfo);
			}, delegate
			{
				callback(-1, null);
			});
		}

		/// <summary>
		/// Sends user_id plus one field named by key; success is judged by a non-null result, not
		/// by the code.
		/// </summary>
		public static void MidifyUserInfo(int userid, string key, string value, UnityAction<UserInfoModel> callback, UnityAction<string> errorCallback)
		{
			List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
			KeyValuePair<string, string> userIdField = new KeyValuePair<string, string>("user_id", userid.ToString());
			KeyValuePair<string, string> valueField = new KeyValuePair<string, string>(key, value);
			list.Add(userIdField);
			list.Add(valueField);
			HttpHelper.SendRequest(Config.Url(Config.API.modifyUserInfo), list, delegate(string jsonStr)
			{
				if (!string.IsNullOrEmpty(jsonStr))
				{
					UnityEngine.Debug.Log("修改用户：" + jsonStr);
					JsonUtil.JsonToObject(jsonStr, delegate(JsonModel<UserInfoModel> jsonModel)
					{
						if (jsonModel.result != null)
						{
							callback(jsonModel.result);
						}
						else
						{
							errorCallback(jsonModel.msg);
						}
					}, errorCallback);
				}
				else
				{
					errorCallback("Data is Null");
				}
			}, delegate(string error)
			{
				errorCallback(error);
			}, HTTPMethods.Post);
		}

		/// <summary>
		/// Takes the MD5 of the password plus a fixed suffix and Base64-encodes it, so the 16 hash
		/// bytes always give 24 characters.
		/// </summary>
		public static string Encrypt(string pwd)
		{
			byte[] bytes = Encoding.Default.GetBytes(pwd + "YOUR_PASSWORD_SALT");
			MD5 md5 = new MD5CryptoServiceProvider();
			byte[] hash = md5.ComputeHash(bytes);
			return Convert.ToBase64String(hash);
		}

		private static void JsonProcess(string jsonStr, UnityAction<int, string> callback)
		{
			if (!string.IsNullOrEmpty(jsonStr))
			{
				JsonModel jsonModel = JsonUtil.JsonToObject<JsonModel>(jsonStr);
				callback(jsonModel.code, jsonModel.msg);
			}
			else
			{
				callback(-1, "Data is Null");
			}
		}

		/// <summary>
		/// Eleven digits in all: a listed three-digit prefix, then eight more; "13812345678"
		/// matches but "12812345678" does not, and null input throws.
		/// </summary>
		public static bool IsTelephone(string str_telephone)
		{
			return Regex.IsMatch(str_telephone, "^(13[0-9]|15[012356789]|17[013678]|18[0-9]|14[57])[0-9]{8}$");
		}

		/// <summary>
		/// 8 to 15 letters or digits, neither all digits nor all letters: "abc12345" passes, and
		/// "12345678" fails.
		/// </summary>
		public static bool IsPassword(string str_pwd)
		{
			return Regex.IsMatch(str_pwd, "^(?![0-9]+$)(?![a-zA-Z]+$)[0-9A-Za-z]{8,15}$");
		}

		/// <summary>
		/// Exactly six digits, for example "123456".
		/// </summary>
		public static bool IsCode(string str_code)
		{
			return Regex.IsMatch(str_code, "^\\d{6}$");
		}

		/// <summary>
		/// Two to six characters, each in the range U+4E00 to U+9FA5.
		/// </summary>
		public static bool IsName(string str_name)
		{
			return Regex.IsMatch(str_name, "^[\\u4e00-\\u9fa5]{2,6}$");
		}

		public static bool IsEmail(string str_email)
		{
			return Regex.IsMatch(str_email, "^\\w+([-+.]\\w+)*@\\w+([-.]\\w+)*\\.\\w+([-.]\\w+)*$");
		}
	}
}
