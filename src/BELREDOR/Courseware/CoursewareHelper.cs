using BELREDOR.Misc;
using BELREDOR.Net.Http;
using BELREDOR.Net.Json;
using BestHTTP;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Events;

namespace BELREDOR.Courseware
{
    /// <summary>
    /// Server side of the deck being edited: save the deck and its pages, copy and delete a deck,
    /// and the local copy of a saved deck. A reply counts only with code 0 and a result; anything
    /// else reaches errorCallback as "code:msg".
    /// </summary>
    public static class CoursewareHelper
    {
        /// <summary>
        /// 保存课件：字段 courseware 为课件的 JSON，返回服务器保存后的课件
        /// </summary>
        public static void Courseware(string url, CoursewareModel cm, UnityAction<CoursewareModel> callback, UnityAction<string> errorCallback)
        {
            Save(url, "courseware", JsonUtil.ObjectToString(cm), callback, errorCallback);
        }

        /// <summary>
        /// 保存页：字段 page 为页的 JSON；temp 为 2 或 -1 时服务器删除该页
        /// </summary>
        public static void SavePage(PageModel pm, UnityAction<PageModel> callback, UnityAction<string> errorCallback)
        {
            Save(Config.Url(Config.API.pageSave), "page", JsonUtil.ObjectToString(pm), callback, errorCallback);
        }

        /// <summary>
        /// 复制课件给用户，返回新课件(新的 courseware_id 与 page_ids)
        /// </summary>
        public static void CopyCourseware(string cmId, int userId, UnityAction<CoursewareModel> callback, UnityAction<string> errorCallback)
        {
            string url = Config.Url(Config.API.copyCourseware) + "?courseware_id=" + cmId + "&user_id=" + userId;
            HttpHelper.SendRequest<CoursewareModel>(url, jsonModel => Reply(jsonModel, callback, errorCallback), errorCallback);
        }

        /// <summary>
        /// 删除课件：回调服务器的 code 与 msg，请求失败为 -1
        /// </summary>
        public static void DeleteCourseware(string cmId, UnityAction<int, string> callback)
        {
            string url = Config.Url(Config.API.deleteCourseware) + "?courseware_id=" + cmId;
            HttpHelper.SendRequest<CoursewareModel>(url, jsonModel => callback(jsonModel.code, jsonModel.msg), error => callback(-1, error));
        }

        /// <summary>
        /// 课件写入本地：Config.CMDirectory/课件ID.json，回调 (true, 路径) 或 (false, 错误)
        /// </summary>
        public static void SaveCoursewareToLocal(CoursewareModel cm, UnityAction<bool, string> callback)
        {
            try
            {
                string path = Config.CMDirectory + "/" + cm.courseware_id + ".json";
                File.WriteAllText(path, JsonUtil.ObjectToString(cm));
                callback(true, path);
            }
            catch (Exception e)
            {
                callback(false, e.Message);
            }
        }

        private static void Save<T>(string url, string field, string json, UnityAction<T> callback, UnityAction<string> errorCallback)
        {
            List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(field, json) };
            HttpHelper.SendRequest(url, fields, jsonStr =>
            {
                JsonUtil.JsonToObject<T>(jsonStr, jsonModel => Reply(jsonModel, callback, errorCallback), errorCallback);
            }, errorCallback, HTTPMethods.Post);
        }

        private static void Reply<T>(JsonModel<T> jsonModel, UnityAction<T> callback, UnityAction<string> errorCallback)
        {
            if (jsonModel.code == 0 && jsonModel.result != null)
            {
                callback(jsonModel.result);
            }
            else
            {
                errorCallback(jsonModel.code + ":" + jsonModel.msg);
            }
        }
    }
}
