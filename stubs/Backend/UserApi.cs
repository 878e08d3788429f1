// Stands in for the app's user service and its OAuth/SMS sign-in steps: SMS codes (6 digits per
// phone and type: 1 register, 2 login, 3 reset), SMS and password login, register, password reset
// and change, user info, and the OAuth2 authorize/token steps of the four API modules.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Backend
{
    internal static class UserApi
    {
        private static readonly string[] Modules = { "elmetor2", "courseware2", "activity", "user2" };

        public static void Map(WebApplication app, BackendServer s)
        {
            app.Post(s, "api/v2/user/sms", SendSms);
            app.Post(s, "api/v2/user/login/sms", SmsLogin);
            app.Post(s, "api/v2/user/login", PasswordLogin);
            app.Post(s, "api/v2/user/register", Register);
            app.Post(s, "api/v2/user/password/reset", ResetPassword);
            app.Post(s, "api/v2/user/password/change", ChangePassword);
            app.Get(s, "api/v2/user/info/{user_id}", Info);
            app.Post(s, "api/v2/user/info/modify", Modify);
            app.Post(s, "{module}/oauth2/authorize", Authorize);
            app.Post(s, "{module}/oauth2/token", Token);
        }

        private static IResult SendSms(Req r)
        {
            string phone = r["phone"];
            int type = r.Int("type");
            if (string.IsNullOrEmpty(phone) || type < 1 || type > 3)
            {
                return Api.Fail(Codes.BadParameter, "缺少手机号或类型");
            }
            User user = r.Store.FindUserByPhone(phone);
            if (type == 1 && user != null)
            {
                return Api.Fail(Codes.SmsRefused, "该手机号已注册");
            }
            if (type == 3 && user == null)
            {
                return Api.Fail(Codes.SmsRefused, "该手机号未注册");
            }
            string code = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
            r.Store.SmsCodes[phone + "/" + type] = code;
            r.Store.LastSms[phone] = code;
            r.Server.Log("SMS " + phone + " type " + type + ": " + code);
            return Api.Ok(null, "验证码已发送");
        }

        /// <summary>True and used up when code is the one last sent to the phone for this type.</summary>
        private static bool TakeCode(Req r, string phone, int type)
        {
            string key = phone + "/" + type;
            if (r.Has("code") && r.Store.SmsCodes.TryGetValue(key, out string code) && code == r["code"])
            {
                r.Store.SmsCodes.Remove(key);
                return true;
            }
            return false;
        }

        private static User NewUser(Req r, string phone, string name, string password)
        {
            User user = new User
            {
                UserId = r.Store.Users.Count + 1,
                Phone = phone,
                Username = name ?? "用户" + phone.Substring(Math.Max(0, phone.Length - 4)),
                Avatar = r.Server.AssetsUrl + "/img/avatar.png",
                Password = password,
            };
            r.Store.Users.Add(user);
            return user;
        }

        private static IResult SmsLogin(Req r)
        {
            string phone = r["phone"];
            if (string.IsNullOrEmpty(phone))
            {
                return Api.Fail(Codes.BadParameter, "缺少手机号");
            }
            if (!TakeCode(r, phone, 2))
            {
                return Api.Fail(Codes.WrongSmsCode, "验证码错误");
            }
            return Api.Ok(r.Store.FindUserByPhone(phone) ?? NewUser(r, phone, null, null), "登录成功");
        }

        private static IResult PasswordLogin(Req r)
        {
            User user = r.Store.FindUserByPhone(r["phone"] ?? string.Empty);
            if (user == null || !r.Has("password") || user.Password != r["password"])
            {
                return Api.Fail(Codes.WrongPassword, "手机号或密码错误");
            }
            return Api.Ok(user, "登录成功");
        }

        private static IResult Register(Req r)
        {
            string phone = r["phone"];
            if (string.IsNullOrEmpty(phone) || !r.Has("password"))
            {
                return Api.Fail(Codes.BadParameter, "缺少手机号或密码");
            }
            if (r["password"] != r["password_confirmation"])
            {
                return Api.Fail(Codes.BadParameter, "两次密码不一致");
            }
            if (r.Store.FindUserByPhone(phone) != null)
            {
                return Api.Fail(Codes.AlreadyRegistered, "该手机号已注册");
            }
            if (!TakeCode(r, phone, 1))
            {
                return Api.Fail(Codes.WrongSmsCode, "验证码错误");
            }
            return Api.Ok(NewUser(r, phone, r.Has("name") ? r["name"] : null, r["password"]), "注册成功");
        }

        private static IResult ResetPassword(Req r)
        {
            string phone = r["phone"];
            if (string.IsNullOrEmpty(phone) || !r.Has("password") || r["password"] != r["password_confirmation"])
            {
                return Api.Fail(Codes.BadParameter, "密码为空或两次密码不一致");
            }
            User user = r.Store.FindUserByPhone(phone);
            if (user == null)
            {
                return Api.Fail(Codes.NotFound, "用户不存在");
            }
            if (!TakeCode(r, phone, 3))
            {
                return Api.Fail(Codes.WrongSmsCode, "验证码错误");
            }
            user.Password = r["password"];
            return Api.Ok(null, "密码已重置");
        }

        private static IResult ChangePassword(Req r)
        {
            if (!r.Has("password") || r["password"] != r["password_confirmation"])
            {
                return Api.Fail(Codes.BadParameter, "密码为空或两次密码不一致");
            }
            User user = r.Store.FindUserByPhone(r["phone"] ?? string.Empty);
            if (user == null)
            {
                return Api.Fail(Codes.NotFound, "用户不存在");
            }
            if (user.Password == null || user.Password != r["old_password"])
            {
                return Api.Fail(Codes.WrongPassword, "原密码错误");
            }
            user.Password = r["password"];
            return Api.Ok(null, "密码已修改");
        }

        private static IResult Info(Req r)
        {
            User user = r.Store.FindUser(r.Int("user_id", -1));
            return user == null ? Api.Fail(Codes.NotFound, "用户不存在") : Api.Ok(user);
        }

        private static IResult Modify(Req r)
        {
            User user = r.Store.FindUser(r.Int("user_id", -1));
            if (user == null)
            {
                return Api.Fail(Codes.NotFound, "用户不存在");
            }
            if (r["username"] != null)
            {
                user.Username = r["username"];
            }
            else if (r["sex"] != null && int.TryParse(r["sex"], out int sex))
            {
                user.Sex = sex;
            }
            else if (r["birthday"] != null)
            {
                user.Birthday = r["birthday"];
            }
            else if (r["personal_profile"] != null)
            {
                user.PersonalProfile = r["personal_profile"];
            }
            else
            {
                return Api.Fail(Codes.BadParameter, "没有可修改的字段");
            }
            return Api.Ok(user, "修改成功");
        }

        /// <summary>
        /// Answers {"redirect_uri": ".../callback?code=CODE"}; the app takes what follows the '='.
        /// </summary>
        private static IResult Authorize(Req r)
        {
            string module = r["module"];
            if (!Modules.Contains(module))
            {
                return Results.NotFound();
            }
            string code = Api.Secret(16).ToLowerInvariant();
            r.Store.AuthCodes[code] = module;
            return Api.Reply(new JsonObject { ["redirect_uri"] = r.Server.BaseUrl + module + "/oauth2/callback?code=" + code });
        }

        /// <summary>
        /// grant_type authorization_code (with code) or refresh_token (with refresh_token): answers
        /// a TokenModel, or HTTP 400 for an unknown or used code or token.
        /// </summary>
        private static IResult Token(Req r)
        {
            string module = r["module"];
            if (!Modules.Contains(module))
            {
                return Results.NotFound();
            }
            bool valid = r["grant_type"] switch
            {
                "authorization_code" => Take(r.Store.AuthCodes, r["code"], module),
                "refresh_token" => Take(r.Store.RefreshTokens, r["refresh_token"], module),
                _ => false,
            };
            if (!valid)
            {
                return Results.Text("{\"error\":\"invalid_grant\"}", "application/json", statusCode: 400);
            }
            string access = Api.Secret(16).ToLowerInvariant();
            string refresh = Api.Secret(16).ToLowerInvariant();
            r.Store.AccessTokens[access] = module;
            r.Store.RefreshTokens[refresh] = module;
            return Api.Reply(new JsonObject
            {
                ["access_token"] = access,
                ["refresh_token"] = refresh,
                ["token_type"] = "bearer",
                ["expires_in"] = 7200,
            });
        }

        private static bool Take(System.Collections.Generic.Dictionary<string, string> map, string key, string module)
        {
            return key != null && map.TryGetValue(key, out string owner) && owner == module && map.Remove(key);
        }
    }
}
