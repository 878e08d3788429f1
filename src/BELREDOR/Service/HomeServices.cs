/*
 * Wraps the home-screen HTTP endpoints as static calls that report back through callbacks, and
 * keeps most results in static fields so later calls can be answered from memory. Int-coded
 * callbacks pass 0 or the server's code when a response is parsed, and negative values for local
 * failures. The three paged loaders append each fetched page to a shared list and answer
 * EnumLoadState.More when the cached count already covers the requested page. Copy and delete
 * patch those lists in place, and OnUserChange drops the user-specific caches. BrowseCourseware
 * sets CurrentCM, which the rename and share UI read.
 */
using LitJson;
using BELREDOR.Dialogue;
using BELREDOR.Misc;
using BELREDOR.Net.Http;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using BestHTTP;

namespace BELREDOR.Service {
    public static class HomeServices {
        public static EnumHomeSpace EnumHomeSpace = EnumHomeSpace.Activity;
        public static EnumHomeItem CurrentItem;

        /// <summary>
        /// Set only by a successful BrowseCourseware; the rename field and the share panel read it.
        /// </summary>
        public static CoursewareModel CurrentCM { get; private set; }

        public static ActivityBookModel activityBookModel { get; set; }

        /// <summary>
        /// Page size for the three paged loaders. Their cache checks also multiply the page index
        /// by it, so changing it changes which pages count as already loaded.
        /// </summary>
        private static readonly int PerPage = 30;

        /// <summary>
        /// 浏览课件
        /// </summary>
        /// <param name="cmId">课件ID</param>
        /// <param name="callback">成功回调</param>
        public static void BrowseCourseware(string cmId, UnityAction<int, string> callback) {
            // The courseware id goes into the path, not the query string.
            string url = Config.Url(Config.API.coursewareInfo) + "/" + cmId;
            HttpHelper.SendRequest<CoursewareModel>(url, delegate (JsonModel<CoursewareModel> jsonModel) {
                if (jsonModel.result != null) {
                    // CurrentCM is replaced only when a result arrives; on -2 or -1 the previous
                    // courseware stays current.
                    CurrentCM = jsonModel.result;
                    callback(0, "Completed");
                }
                else {
                    callback(-2, "Data is Null");
                }
            }, delegate (string error) {
                Debug.LogError("BrowseCM : " + error);
                callback(-1, error);
            });
        }

        #region 首页Banner
        /// <summary>
        /// 首页Banner
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="errorCallback"></param>
        public static void HomeBanner(UnityAction<List<BannerModel>> callback, UnityAction<string> errorCallback) {
            // A cached non-empty list is returned without a request; an absent or empty one
            // triggers a fetch of up to 10 banners.
            if (homeBannerList != null && homeBannerList.Count > 0) {
                callback(homeBannerList);
                return;
            }
            string url = Config.Url(Config.API.homeBanner) + "?per_page=10";
            HttpHelper.SendRequestPageList<BannerModel>(url, delegate (JsonModelPageList<BannerModel> jsonModel) {
                if (jsonModel.result != null && jsonModel.result.data != null) {
                    // Kept in the static field with no force option, and OnUserChange does not
                    // clear it.
                    homeBannerList = jsonModel.result.data;
                    callback(homeBannerList);
                }
                else {
                    errorCallback("Data is Null");
                }
            }, errorCallback);
        }
        private static List<BannerModel> homeBannerList;
        #endregion

        #region 获取“每日推荐”
        /// <summary>
        /// “每日推荐”
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="errorCallback"></param>
        /// <param name="isForce">是否强制更新</param>
        public static void EveryDayRecommend(UnityAction<RecommendModel> callback, UnityAction<string> errorCallback, bool isForce = false) {
            // isForce skips the cache. OnUserChange leaves this recommendation in place, so it
            // carries over across logins.
            if (!isForce && everydayRecommend != null) {
                callback(everydayRecommend);
                return;
            }
            Recommend(Config.Url(Config.API.homeRecommend), delegate (RecommendModel rec) {
                // The cache is updated only on success; a failure keeps the older recommendation.
                everydayRecommend = rec;
                callback(rec);
            }, errorCallback);
        }
        private static RecommendModel everydayRecommend;
        #endregion

        #region 获取用户空间(用户ID)
        /// <summary>
        /// Keyed by courseware type, with -1 being LoadCourseware's default type. Each value
        /// accumulates pages in the order they arrive.
        /// </summary>
        public static Dictionary<int, Result<RecCoursewareModel>> CoursewareDic { get; private set; }
        public static Result<RecCoursewareModel> CollectList { get; private set; }
        public static Result<RecVideoModel> VideoList { get; private set; }

        /// <summary>
        /// One cached space, not one per userId.
        /// </summary>
        private static RecommendModel userRecommend;

        /// <summary>
        /// 登录状态更改时调用
        /// </summary>
        public static void OnUserChange(bool IsLogin) {
            // Clearing these makes the next UserRecommend and paged loads fetch again. The banner,
            // daily recommendation, kindergarten, template and cover caches are kept.
            userRecommend = null;
            CoursewareDic = null;
            CollectList = null;
            VideoList = null;
        }
        /// <summary>
        /// “个人空间”
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="callback"></param>
        /// <param name="errorCallback"></param>
        /// <param name="isForce">是否强制更新</param>
        public static void UserRecommend(int userId, UnityAction<RecommendModel> callback, UnityAction<string> errorCallback, bool isForce = false) {
            // Because the cache is not keyed by userId, any userId is answered from it until
            // isForce is passed or OnUserChange clears it.
            if (!isForce && userRecommend != null) {
                callback(userRecommend);
                return;
            }

            string url = Config.Url(Config.API.homeUserSpace) + "?user_id=" + userId;
            Recommend(
                url,
                delegate (RecommendModel rec) {
                    userRecommend = rec;
                    callback(rec);
                },
                errorCallback);
        }

        #endregion

        #region 加载指定分页的课件和素材
        /// <summary>
        /// 加载指定分页的课件
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="page">页索引</param>
        /// <param name="callback"></param>
        /// <param name="type">课件分类</param>
        public static void LoadCourseware(int userId, int page, UnityAction<EnumLoadState, int> callback, int type = -1) {
            // type -1 is sent as courseware_type=-1, and the same value keys CoursewareDic.
            string url =
                Config.Url(Config.API.homeCoursewareList) + "?user_id=" + userId +
                "&courseware_type=" + type +
                "&page=" + page +
                "&per_page=" + PerPage;

            if (CoursewareDic == null) {
                CoursewareDic = new Dictionary<int, Result<RecCoursewareModel>>();
            }
            if (CoursewareDic.ContainsKey(type)) {
                var cached = CoursewareDic[type];
                if (cached != null && cached.data.Count > 0) {
                    // With PerPage 30, 60 cached items answer page 2 from memory (60 ≥ 2 × 30). 30
                    // cached out of a total of 100 send a request for page 2. 45 cached out of a
                    // total of 45 answer any page, since everything is loaded. A hit passes More
                    // and the stored total, not the items, which callers read from CoursewareDic.
                    if (cached.data.Count >= page * PerPage || cached.data.Count == cached.total) {
                        Debug.Log("本地已经存在，或者数据已经取完，直接返回");
                        callback(EnumLoadState.More, cached.total);
                        return;
                    }
                }
            }
            else {
                // A new type gets an empty entry before the request so the success handler can
                // append to CoursewareDic[type]. An entry left empty by a failed request is
                // fetched again on the next call, because the cache check needs Count > 0.
                Result<RecCoursewareModel> rec = new Result<RecCoursewareModel>();
                rec.data = new List<RecCoursewareModel>();
                CoursewareDic.Add(type, rec);
            }

            HttpHelper.SendRequestPageList<RecCoursewareModel>(url, delegate (JsonModelPageList<RecCoursewareModel> jsonModel) {
                if (jsonModel != null && jsonModel.result != null) {
                    if (jsonModel.result.data != null && jsonModel.result.data.Count > 0) {
                        // Items are appended after those already cached, and total is overwritten
                        // with the server's count.
                        CoursewareDic[type].data.AddRange(jsonModel.result.data);
                        CoursewareDic[type].total = jsonModel.result.total;
                        callback(EnumLoadState.OK, jsonModel.result.total);
                    }
                    else {
                        // An empty page reports OK with total 0 and leaves the cache and its
                        // stored total unchanged.
                        callback(EnumLoadState.OK, 0);
                    }
                }
                else {
                    callback(EnumLoadState.Fail, 0);
                    Debug.LogError("加载错误：Data is null");
                }
            },
            (string error) => {
                Debug.LogError("加载错误：" + error);
                callback(EnumLoadState.Fail, 0);
            });
        }

        public static void LoadCollectCourseware(int userId, int page, UnityAction<EnumLoadState, int> callback) {
            string url =
                Config.Url(Config.API.homeCoursewareList) + "?user_id=" + userId +
                "&collect=1" +
                "&page=" + page +
                "&per_page=" + PerPage;

            if (CollectList == null) {
                // Unlike CoursewareDic, there is a single collected list, not one per type.
                CollectList = new Result<RecCoursewareModel>();
                CollectList.data = new List<RecCoursewareModel>();
            }
            else {
                // Same page-coverage check as LoadCourseware. On the first call the list is
                // created empty and the request always goes out; a list still empty fetches again.
                if (CollectList.data.Count > 0 && (CollectList.data.Count >= page * PerPage || CollectList.data.Count == CollectList.total)) {
                    Debug.Log("本地已经存在，或者数据已经取完，直接返回");
                    callback(EnumLoadState.More, CollectList.total);
                    return;
                }
            }

            HttpHelper.SendRequestPageList<RecCoursewareModel>(url, delegate (JsonModelPageList<RecCoursewareModel> jsonModel) {
                if (jsonModel != null && jsonModel.result != null) {
                    if (jsonModel.result.data != null && jsonModel.result.data.Count > 0) {
                        CollectList.data.AddRange(jsonModel.result.data);
                        CollectList.total = jsonModel.result.total;
                        callback(EnumLoadState.OK, jsonModel.result.total);
                    }
                    else {
                        callback(EnumLoadState.OK, 0);
                    }
                }
                else {
                    callback(EnumLoadState.Fail, 0);
                    Debug.LogError("加载错误：Data is null");
                }
            },
            (string error) => {
                Debug.LogError("加载错误：" + error);
                callback(EnumLoadState.Fail, 0);
            });
        }

        public static void LoadVideos(int userid, int page, UnityAction<EnumLoadState, int> callback) {
            // The request asks for the page, so each call appends the next page and not the first
            // one again.
            string url = Config.Url(Config.API.homeVideoList) + "?user_id=" + userid + "&page=" + page + "&per_page=" + PerPage;

            // A single video list serves every userid, so a different userid is answered from the
            // same cache until OnUserChange clears it.
            if (VideoList == null) {
                VideoList = new Result<RecVideoModel>();
                VideoList.data = new List<RecVideoModel>();
            }
            else {
                // A list still empty (the first request failed or has not returned) fetches again.
                if (VideoList.data.Count > 0 && (VideoList.data.Count >= page * PerPage || VideoList.data.Count == VideoList.total)) {
                    Debug.Log("本地已经存在，或者数据已经取完，直接返回");
                    callback(EnumLoadState.More, VideoList.total);
                    return;
                }
            }

            HttpHelper.SendRequestPageList<RecVideoModel>(url, delegate (JsonModelPageList<RecVideoModel> jsonModel) {
                if (jsonModel != null && jsonModel.result != null) {
                    if (jsonModel.result.data != null && jsonModel.result.data.Count > 0) {
                        VideoList.data.AddRange(jsonModel.result.data);
                        VideoList.total = jsonModel.result.total;
                        callback(EnumLoadState.OK, jsonModel.result.total);
                    }
                    else {
                        callback(EnumLoadState.OK, 0);
                    }
                }
                else {
                    callback(EnumLoadState.Fail, 0);
                    Debug.LogError("加载错误：Data is null");
                }
            },
            (string error) => {
                Debug.LogError("加载错误：" + error);
                callback(EnumLoadState.Fail, 0);
            });
        }
        #endregion

        #region create or cancel my collect
        /// <summary>
        /// 编辑 收藏/取消收藏 课件
        /// </summary>
        /// <param name="cmId">课件ID(courseware_id)</param>
        /// <param name="callback"></param>
        /// <param name="isCollect">0:取消收藏，1:收藏</param>
        public static void SetMySelectedCM(string cmId, UnityAction<int, string> callback, int isCollect = 1) {
            // The fields go out as a POST through SetSelected. Neither collect setter touches
            // CollectList, so the cached collection keeps its old contents after a change.
            List<KeyValuePair<string, string>> fieldList = new List<KeyValuePair<string, string>>();
            KeyValuePair<string, string> collectField = new KeyValuePair<string, string>("collect", isCollect.ToString());
            KeyValuePair<string, string> coursewareIdField = new KeyValuePair<string, string>("courseware_id", cmId);
            fieldList.Add(collectField);
            fieldList.Add(coursewareIdField);
            SetSelected(Config.Url(Config.API.homeSeletedCM), fieldList, callback);
        }
        /// <summary>
        /// 编辑 收藏/取消收藏 素材
        /// </summary>
        /// <param name="videoId">素材ID(page_material_id)</param>
        /// <param name="callback"></param>
        /// <param name="isCollect">0:取消收藏，1:收藏</param>
        public static void SetMySelectedVideo(string videoId, UnityAction<int, string> callback, int isCollect = 1) {
            List<KeyValuePair<string, string>> fieldList = new List<KeyValuePair<string, string>>();
            KeyValuePair<string, string> collectField = new KeyValuePair<string, string>("collect", isCollect.ToString());
            KeyValuePair<string, string> materialIdField = new KeyValuePair<string, string>("page_material_id", videoId);
            fieldList.Add(collectField);
            fieldList.Add(materialIdField);
            SetSelected(Config.Url(Config.API.homeSeletedVideo), fieldList, callback);
        }
        #endregion

        #region 复制课件(courseware_id)
        /// <summary>
        /// 复制课件，成功之后会加到本地的List里面去
        /// </summary>
        /// <param name="sourceId"></param>
        /// <param name="userId"></param>
        /// <param name="callback"></param>
        /// <param name="errorCallbak"></param>
        /// <param name="type"></param>
        public static void CopyCourseware(string sourceId, int userId, UnityAction<RecCoursewareModel> callback, UnityAction<string> errorCallbak, int type) {
            // The source courseware id and the user id go in the query string.
            string url = Config.Url(Config.API.copyCourseware) + "?courseware_id=" + sourceId + "&user_id=" + userId;
            HttpHelper.SendRequest<RecCoursewareModel>(url, delegate (JsonModel<RecCoursewareModel> jsonModel) {
                if (jsonModel.result != null) {
                    // The copy is appended only to a type list that was loaded before, and total
                    // rises by one so the paging check stays in step; CollectList is not touched.
                    if (CoursewareDic != null && CoursewareDic.ContainsKey(type)) {
                        CoursewareDic[type].data.Add(jsonModel.result);
                        CoursewareDic[type].total++;
                    }
                    callback(jsonModel.result);
                }
                else {
                    // A missing result goes to the same error callback as a transport failure.
                    errorCallbak("Data is Null");
                }
            }, errorCallbak);
        }

        #endregion

        #region 删除课件(courseware_id)
        public static void DeleteCourseware(string coursewareId, UnityAction<int, string> callback, int type) {
            string url = Config.Url(Config.API.deleteCourseware) + "?courseware_id=" + coursewareId;
            // The raw response string is parsed here with LitJson, and its code and msg reach the
            // callback whether or not the deletion succeeded.
            HttpHelper.SendRequest(url,
            delegate (string jsonStr) {
                if (!string.IsNullOrEmpty(jsonStr)) {
                    // The local lists change only when the server reports the deletion done.
                    JsonModel<RecCoursewareModel> jsonModel = LitJson.JsonMapper.ToObject<JsonModel<RecCoursewareModel>>(jsonStr);
                    // type 2 selects CollectList; any other type selects the CoursewareDic entry
                    // for that type, if it was loaded. The item is matched by courseware_id and
                    // its list's total is lowered by one.
                    if (jsonModel.code == 0 && type == 2 && CollectList != null && CollectList.data != null) {
                        CollectList.data.Remove(CollectList.data.Find(model => model.courseware_id == coursewareId));
                        CollectList.total--;
                    }
                    else if (jsonModel.code == 0 && type != 2 && CoursewareDic != null && CoursewareDic.ContainsKey(type)) {
                        CoursewareDic[type].data.Remove(CoursewareDic[type].data.Find(model => model.courseware_id == coursewareId));
                        CoursewareDic[type].total--;
                    }
                    callback(jsonModel.code, jsonModel.msg);
                }
                else {
                    // An empty response body is reported as -1, the same code as a transport
                    // failure.
                    callback(-1, "Data is Null");
                }
            },
            (string error) => {
                callback(-1, error);
            });
        }
        #endregion

        #region 幼儿园推荐
        /// <summary>
        /// 幼儿园推荐
        /// </summary>
        /// <param name="kgId"></param>
        /// <param name="callback"></param>
        /// <param name="errorCallback"></param>
        /// <param name="isForce"></param>
        public static void KindergartenRecommend(int kgId, UnityAction<KindergartenModel> callback, UnityAction<string> errorCallback, bool isForce = false) {
            // Cached per kindergarten id; isForce refetches even when an entry exists.
            if (!isForce && kgDic != null && kgDic.ContainsKey(kgId)) {
                callback(kgDic[kgId]);
                return;
            }

            string url = Config.Url(Config.API.homeKGSpace) + "?kg_id=" + kgId;
            HttpHelper.SendRequest<KindergartenModel>(url, delegate (JsonModel<KindergartenModel> jsonModel) {
                KindergartenModel rec = jsonModel.result;
                if (rec != null) {
                    if (kgDic == null) {
                        kgDic = new Dictionary<int, KindergartenModel>();
                    }
                    // Dictionary.Add throws on an existing key, so a forced reload removes the old
                    // entry first.
                    if (kgDic.ContainsKey(kgId)) {
                        kgDic.Remove(kgId);
                    }
                    kgDic.Add(kgId, rec);
                    callback(rec);
                }
                else {
                    errorCallback("Data is Null");
                }
            }, errorCallback);
        }
        private static Dictionary<int, KindergartenModel> kgDic;
        #endregion

        #region 模板数据
        /// <summary>
        /// 获取模板数据
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="errorCallback"></param>
        public static void LoadTemplate(UnityAction<List<TemplateModel>> callback, UnityAction<string> errorCallback) {
            // A non-empty template list is served from memory. Unlike banners, an empty response
            // is reported as an error and is not stored.
            if (templateModels != null && templateModels.Count > 0) {
                callback(templateModels);
                return;
            }

            // A single request for up to 100 templates; no further pages are fetched.
            string url = Config.Url(Config.API.templateList) + "?per_page=100";

            HttpHelper.SendRequestPageList<TemplateModel>(url, delegate (JsonModelPageList<TemplateModel> jsonModel) {
                if (jsonModel.result != null && jsonModel.result.data != null && jsonModel.result.data.Count > 0) {
                    templateModels = jsonModel.result.data;
                    callback(templateModels);
                }
                else {
                    errorCallback("Data is Null");
                }
            }, errorCallback);
        }
        private static List<TemplateModel> templateModels;
        #endregion

        #region 封面
        /// <summary>
        /// 获取封面列表
        /// </summary>
        /// <param name="coverType">封面类型(1:文字封面，2:图片封面)</param>
        /// <param name="callback"></param>
        /// <param name="errorCallback"></param>
        public static void GetCover(int coverType, UnityAction<List<CoverModel>> callback, UnityAction<string> errorCallback) {
            // Covers are cached per coverType with no force option. Only non-empty responses are
            // stored, so an empty or failed fetch is retried on the next call.
            if (coverDic == null) {
                coverDic = new Dictionary<int, List<CoverModel>>();
            }
            if (coverDic.ContainsKey(coverType)) {
                callback(coverDic[coverType]);
                return;
            }
            string url = Config.Url(Config.API.coverList) + "?type=" + coverType;
            HttpHelper.SendRequestPageList<CoverModel>(url, delegate (JsonModelPageList<CoverModel> jsonModel) {
                if (jsonModel.result != null && jsonModel.result.data != null && jsonModel.result.data.Count > 0) {
                    List<CoverModel> covers = jsonModel.result.data;
                    coverDic.Add(coverType, covers);
                    callback(covers);
                }
                else {
                    errorCallback("Data is Null");
                }
            }, errorCallback);
        }
        private static Dictionary<int, List<CoverModel>> coverDic;

        /// <summary>
        /// 编辑封面名称
        /// </summary>
        /// <param name="coursewareId"></param>
        /// <param name="name"></param>
        /// <param name="callback"></param>
        public static void EditCoverName(string coursewareId, string name, UnityAction<int, string> callback) {
            string url = Config.Url(Config.API.coverEdit);
            List<KeyValuePair<string, string>> fieldList = new List<KeyValuePair<string, string>>();
            KeyValuePair<string, string> coursewareIdField = new KeyValuePair<string, string>("courseware_id", coursewareId);
            KeyValuePair<string, string> nameField = new KeyValuePair<string, string>("name", name);
            fieldList.Add(coursewareIdField);
            fieldList.Add(nameField);
            HttpHelper.SendRequest(url, fieldList, delegate (string jsonStr) {
                try {
                    // A response JsonUtil cannot parse is reported here as -2, while SetSelected
                    // reports the same case as -1.
                    JsonModel jsonModel = JsonUtil.JsonToObject<JsonModel>(jsonStr);
                    callback(jsonModel.code, jsonModel.msg);
                }
                catch (System.Exception exp) {
                    callback(-2, exp.Message);
                }
            },
                (string error) => {
                    callback(-1, error);
                }, HTTPMethods.Post);
        }

        /// <summary>
        /// 编辑封面图片
        /// </summary>
        /// <param name="coursewareId"></param>
        /// <param name="coverType"></param>
        /// <param name="coverUrl"></param>
        /// <param name="callback"></param>
        public static void EditCoverImg(string coursewareId, int coverType, string coverUrl, UnityAction<int, string> callback) {
            // Same POST endpoint as EditCoverName, with cover_url and cover_type in place of name.
            // Neither method changes CurrentCM or the cached lists, so callers update their own
            // copies.
            string url = Config.Url(Config.API.coverEdit);
            List<KeyValuePair<string, string>> fieldList = new List<KeyValuePair<string, string>>();
            KeyValuePair<string, string> coursewareIdField = new KeyValuePair<string, string>("courseware_id", coursewareId);
            KeyValuePair<string, string> coverUrlField = new KeyValuePair<string, string>("cover_url", coverUrl);
            KeyValuePair<string, string> coverTypeField = new KeyValuePair<string, string>("cover_type", coverType.ToString());
            fieldList.Add(coursewareIdField);
            fieldList.Add(coverUrlField);
            fieldList.Add(coverTypeField);
            HttpHelper.SendRequest(url, fieldList, delegate (string jsonStr) {
                try {
                    JsonModel jsonModel = JsonUtil.JsonToObject<JsonModel>(jsonStr);
                    callback(jsonModel.code, jsonModel.msg);
                }
                catch (System.Exception exp) {
                    callback(-2, exp.Message);
                }
            },
                (string error) => {
                    callback(-1, error);
                }, HTTPMethods.Post);
        }
        #endregion


        #region Private Method

        /// <summary>
        /// 编辑 收藏/取消收藏 内容
        /// </summary>
        /// <param name="url"></param>
        /// <param name="fieldList"></param>
        /// <param name="callback"></param>
        private static void SetSelected(string url, List<KeyValuePair<string, string>> fieldList, UnityAction<int, string> callback) {
            // Shared by both collect setters: it POSTs the fields and passes the server's code and
            // msg through unchanged.
            HttpHelper.SendRequest(url, fieldList, delegate (string jsonStr) {
                try {
                    JsonModel jsonModel = JsonUtil.JsonToObject<JsonModel>(jsonStr);
                    callback(jsonModel.code, jsonModel.msg);
                }
                catch (System.Exception exp) {
                    callback(-1, exp.Message);
                }
            },
                (string error) => {
                    callback(-1, error);
                }, HTTPMethods.Post);
        }

        /// <summary>
        /// “每日推荐”“个人空间”,公共方法
        /// </summary>
        /// <param name="url"></param>
        /// <param name="callback"></param>
        /// <param name="errorCallback"></param>
        private static void Recommend(string url, UnityAction<RecommendModel> callback, UnityAction<string> errorCallback) {
            // Nothing is cached here; EveryDayRecommend and UserRecommend store the result in
            // their own fields.
            HttpHelper.SendRequest<RecommendModel>(url, delegate (JsonModel<RecommendModel> jsonModel) {
                if (jsonModel.result != null) {
                    callback(jsonModel.result);
                }
                else {
                    errorCallback("Data is Null");
                }
            }, errorCallback);
        }



        #endregion

    }
}
