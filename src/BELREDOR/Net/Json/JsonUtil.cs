using LitJson;
using System;
using UnityEngine.Events;

namespace BELREDOR.Net.Json
{
    /// <summary>
    /// JSON conversions over LitJson. Field names of the models are the JSON names.
    /// </summary>
    public static class JsonUtil
    {
        /// <summary>
        /// Throws LitJson's JsonException when json is empty or not valid for T.
        /// </summary>
        public static T JsonToObject<T>(string json)
        {
            return JsonMapper.ToObject<T>(json);
        }

        /// <summary>
        /// 解析为 JsonModel，解析失败时调用 errorCallback
        /// </summary>
        public static void JsonToObject<T>(string json, UnityAction<JsonModel<T>> callback, UnityAction<string> errorCallback)
        {
            JsonModel<T> model;
            if (TryParse(json, out model, errorCallback))
            {
                callback(model);
            }
        }

        /// <summary>
        /// 解析为 JsonModelList，解析失败时调用 errorCallback
        /// </summary>
        public static void JsonToObject<T>(string json, UnityAction<JsonModelList<T>> callback, UnityAction<string> errorCallback)
        {
            JsonModelList<T> model;
            if (TryParse(json, out model, errorCallback))
            {
                callback(model);
            }
        }

        /// <summary>
        /// 解析为 JsonModelPageList，解析失败时调用 errorCallback
        /// </summary>
        public static void JsonToObject<T>(string json, UnityAction<JsonModelPageList<T>> callback, UnityAction<string> errorCallback)
        {
            JsonModelPageList<T> model;
            if (TryParse(json, out model, errorCallback))
            {
                callback(model);
            }
        }

        /// <summary>
        /// 解析为 JsonModelList，并把 tag 传回
        /// </summary>
        public static void JsonToObject<T>(string json, object tag, UnityAction<JsonModelList<T>, object> callback, UnityAction<string> errorCallback)
        {
            JsonModelList<T> model;
            if (TryParse(json, out model, errorCallback))
            {
                callback(model, tag);
            }
        }

        /// <summary>
        /// 解析为 JsonModelPageList，并把 tag 传回
        /// </summary>
        public static void JsonToObject<T>(string json, object tag, UnityAction<JsonModelPageList<T>, object> callback, UnityAction<string> errorCallback)
        {
            JsonModelPageList<T> model;
            if (TryParse(json, out model, errorCallback))
            {
                callback(model, tag);
            }
        }

        public static string ObjectToString<T>(T obj)
        {
            return JsonMapper.ToJson(obj);
        }

        /// <summary>
        /// 深拷贝：经 JSON 往返得到一个新对象，对它的修改不会影响原对象
        /// </summary>
        public static T Copy<T>(T obj)
        {
            if (obj == null)
            {
                return obj;
            }
            return JsonMapper.ToObject<T>(JsonMapper.ToJson(obj));
        }

        /// <summary>
        /// Only parsing is guarded; an exception thrown by the caller's callback is not reported
        /// as a parse error.
        /// </summary>
        private static bool TryParse<TModel>(string json, out TModel model, UnityAction<string> errorCallback)
        {
            try
            {
                model = JsonMapper.ToObject<TModel>(json);
                return true;
            }
            catch (Exception ex)
            {
                model = default(TModel);
                errorCallback?.Invoke("Json Error: " + ex.Message);
                return false;
            }
        }
    }
}
