/*
 * LoadActivityWork and LoadActivityVideo share LoadPage, which appends each fetched page to a
 * per-user Result list and reports through an EnumLoadState callback. LoadActivity is a single
 * request that hands back its parsed result. A user id's list is made empty on first use and only
 * grows. Callers read the items through ActivityWork and ActivityVideos after OK or More.
 */
using BELREDOR.Misc;
using BELREDOR.Net.Http;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace BELREDOR.Service
{
    /// <summary>
    /// The activity space: the activity with its entries, and the paged lists of entered books and
    /// videos, cached per user id like HomeServices' paged lists.
    /// </summary>
    public static class ActivityServices
    {
        /// <summary>
        /// Used both in the request and in the cache test, so the two agree on page size.
        /// </summary>
        private static readonly int PerPage = 30;

        public static Dictionary<int, Result<ActivityBookModel>> ActivityWork { get; private set; } = new Dictionary<int, Result<ActivityBookModel>>();
        public static Dictionary<int, Result<ActivityVideoModel>> ActivityVideos { get; private set; } = new Dictionary<int, Result<ActivityVideoModel>>();

        /// <summary>
        /// 活动：回调活动(无活动时为 null)
        /// </summary>
        public static void LoadActivity(int userId, UnityAction<ActivityModel> callback, UnityAction<string> errorCallback)
        {
            string url = Config.Url(Config.API.activityInfo) + "?user_id=" + userId;
            HttpHelper.SendRequest<ActivityModel>(url, jsonModel => callback(jsonModel.result), errorCallback);
        }

        /// <summary>
        /// 加载指定分页的参赛绘本
        /// </summary>
        public static void LoadActivityWork(int userId, UnityAction<EnumLoadState, int> callback, int page = 1)
        {
            LoadPage(ActivityWork, Config.API.activityWork, userId, page, callback);
        }

        /// <summary>
        /// 加载指定分页的参赛视频
        /// </summary>
        public static void LoadActivityVideo(int userId, UnityAction<EnumLoadState, int> callback, int page = 1)
        {
            LoadPage(ActivityVideos, Config.API.activityVideo, userId, page, callback);
        }

        /// <summary>
        /// Appends the page to the user's list; answers More with the total at once when the list
        /// already covers the page or holds every item.
        /// </summary>
        private static void LoadPage<T>(Dictionary<int, Result<T>> lists, string api, int userId, int page, UnityAction<EnumLoadState, int> callback) where T : BaseJson
        {
            if (lists.ContainsKey(userId))
            {
                Result<T> cached = lists[userId];
                // Example: with 30 of 45 cached, page 1 gives More (30 ≥ 30) and page 2 sends a
                // request (30 < 60, 30 ≠ 45). With all 45 cached, any page gives More. An empty
                // list always sends a request.
                if (cached.data.Count > 0 && (cached.data.Count >= page * PerPage || cached.data.Count == cached.total))
                {
                    callback(EnumLoadState.More, cached.total);
                    return;
                }
            }
            else
            {
                // Made before the request so the response has a list to append to.
                lists.Add(userId, new Result<T>() { data = new List<T>() });
            }

            string url = Config.Url(api) + "?user_id=" + userId + "&page=" + page + "&per_page=" + PerPage;
            HttpHelper.SendRequestPageList<T>(url, jsonModel =>
            {
                if (jsonModel.result == null)
                {
                    Debug.LogError("加载错误：Data is null");
                    callback(EnumLoadState.Fail, 0);
                }
                else if (jsonModel.result.data != null && jsonModel.result.data.Count > 0)
                {
                    // Pages are appended in the order responses arrive, and total follows the
                    // latest one.
                    lists[userId].data.AddRange(jsonModel.result.data);
                    lists[userId].total = jsonModel.result.total;
                    callback(EnumLoadState.OK, jsonModel.result.total);
                }
                else
                {
                    // An empty page reports OK with 0 and leaves the list and total as they were.
                    callback(EnumLoadState.OK, 0);
                }
            }, error =>
            {
                // A request error, like a null result, reports Fail with 0 and leaves the cache
                // unchanged.
                Debug.LogError("加载错误：" + error);
                callback(EnumLoadState.Fail, 0);
            });
        }
    }
}
