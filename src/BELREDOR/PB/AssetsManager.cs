/*
 * Fetches asset listings from the server, caches them in static lists and dictionaries, and hands
 * them to callers through callbacks. Search and the paged load methods first check their cache. If
 * the requested page or the whole set is already held, they report EnumLoadState.More with the
 * known total. Otherwise they build a query URL, LoadModels sends it through HttpHelper, and
 * FillUpModels appends the returned page to the cached Result. The lookups for categories,
 * searches, theme backgrounds and colors only read those caches and return null until a load has
 * made an entry. Upload, collect and delete calls post to the server and, on success, patch the
 * cached user lists or totals so later page checks stay in step without a reload.
 */
using BELREDOR.Misc;
using BELREDOR.Net.Http;
using BELREDOR.Net.Json;
using BELREDOR.Service;
using System.Collections.Generic;
using UnityEngine.Events;
using BestHTTP;
using System;
using LitJson;
using UnityEngine;

namespace BELREDOR.PB
{
    /// <summary>
    /// All state is static and shared by every caller, and no member takes a lock around the
    /// dictionaries or lists it reads and writes.
    /// </summary>
    public static class AssetsManager
    {
        /// <summary>
        /// Page size for requests and for the cache checks: page n counts as held once n * 30 items
        /// are cached.
        /// </summary>
        private const int PerPage = 30;
        /// <summary>
        /// Category pages keyed by GetKey of type, deep, parent and theme type; the same dictionary
        /// also holds theme materials under GetKey(Theme, 4, parentId) and the user's collected
        /// materials under UserCollectKey.
        /// </summary>
        private static Dictionary<int, Result<CategoryAssetModel>> categoryDic;
        /// <summary>
        /// Theme background pages keyed by the parent category id passed to LoadThemeBg.
        /// </summary>
        private static Dictionary<int, Result<ThemeModel>> themeBgDic;
        /// <summary>
        /// Color pages keyed by the parentId that LoadThemeColor sends as its type query value.
        /// </summary>
        private static Dictionary<int, Result<ColorModel>> themeColorDic;
        /// <summary>
        /// Search pages keyed by the search text as given; the default string comparer makes keys
        /// that differ in case or spacing separate entries.
        /// </summary>
        private static Dictionary<string, Result<CategoryAssetModel>> searchDic;

        /// <summary>
        /// Text box styles and graffiti each hold one fetched page of 30 and are replaced whole,
        /// never appended to.
        /// </summary>
        private static List<TextBoxModel> textBoxList;
        private static List<GraffitiModel> graffitiModels;

        /// <summary>
        /// The user's uploads (type 3) and graffiti (type 4) live outside categoryDic, each as one
        /// Result that pages append to and new uploads are inserted at the front of.
        /// </summary>
        public static Result<UserUploadModel> UserUploadMaterials { get; private set; }
        public static Result<UserUploadModel> UserGraffitiMaterials { get; private set; }
        public static List<TextBoxModel> TextBoxList
        {
            // Reading starts a fetch when the list is missing or empty but returns at once, so the
            // first read gets null or the empty list and only a read after the response sees the
            // styles.
            get
            {
                if (textBoxList == null || textBoxList.Count == 0)
                {
                    InitializeTextbox();
                }
                return textBoxList;
            }
        }

        public static List<GraffitiModel> GraffitiModels
        {
            // Like TextBoxList: a read while the list is empty starts InitializeGraffiti and
            // returns the current value without waiting for it.
            get
            {
                if (graffitiModels == null || graffitiModels.Count==0)
                {
                    InitializeGraffiti();
                }
                return graffitiModels;
            }
        }

        /// <summary>
        /// Related categories per category id; filled only from non-empty responses and never
        /// paged.
        /// </summary>
        private static Dictionary<int, List<CategoryAssetModel>> relationDic;
        /// <summary>
        /// Dynamic category list, kept for every later call once a non-empty one has arrived.
        /// </summary>
        private static List<CategoryAssetModel> dynamicCategory;
        /// <summary>
        /// Dynamic info keyed by task id, and the next field keyed by category id; neither Dispose
        /// nor ClearUserAssets touches these entries.
        /// </summary>
        private static Dictionary<int, DynamicInfoModel> dynamicDic;
        private static Dictionary<int, DynamicInfoModel> dynamicCategoryDic;
        public static int UserCollectKey
        {
            get
            {
                // With User's enum value u, the key is the digits 1, u, 4, 0, 0 read as one
                // number, because parent and theme type default to 0.
                return GetKey(EnumAssetType.User, 4);
            }
        }

        public static void Initialize()
        {
            // Preloads the top theme level into the cache and ignores the outcome, and the text
            // box styles that the voice-input box reads at once.
            LoadCategory(EnumAssetType.Theme, 1, (state, count) => { });
            InitializeTextbox();
        }

        /// <summary>
        /// Empties the list inside each cached Result before dropping its dictionary, so a Result a
        /// caller still holds from a lookup reads as empty rather than stale. The next load
        /// recreates each dictionary lazily.
        /// </summary>
        public static void Dispose()
        {
            if (textBoxList != null)
            {
                textBoxList.Clear();
                textBoxList = null;
            }
            if (categoryDic != null)
            {
                foreach (var list in categoryDic.Values)
                {
                    if (list != null && list.data != null)
                    {
                        list.data.Clear();
                    }
                }
                categoryDic.Clear();
                categoryDic = null;
            }
            if (themeBgDic != null)
            {
                foreach (var list in themeBgDic.Values)
                {
                    if (list != null && list.data != null)
                    {
                        list.data.Clear();
                    }
                }
                themeBgDic.Clear();
                themeBgDic = null;
            }
            if (themeColorDic != null)
            {
                foreach (var list in themeColorDic.Values)
                {
                    if (list != null && list.data != null)
                    {
                        list.data.Clear();
                    }
                }
                themeColorDic.Clear();
                themeColorDic = null;
            }
            if (searchDic != null)
            {
                foreach (var list in searchDic.Values)
                {
                    if (list != null && list.data != null)
                    {
                        list.data.Clear();
                    }
                }
                searchDic.Clear();
                searchDic = null;
            }
            if (UserUploadMaterials != null)
            {
                // Cleared and then nulled: LoadUserUploadMaterial builds a fresh Result, and code
                // still holding the old one sees it empty.
                UserUploadMaterials.data.Clear();
                UserUploadMaterials = null;
            }
        }
        /// <summary>
        /// The callback gets 0 when the styles are loaded or already present, -2 when the reply has
        /// no data list, and -1 with the error text when the request fails.
        /// </summary>
        public static void InitializeTextbox(UnityAction<int, string> callback = null)
        {
            if (textBoxList != null && textBoxList.Count > 0)
            {
                callback?.Invoke(0, "Initialized");
            }
            else
            {
                string url = Config.Url(Config.API.textboxList) + "?per_page=30";
                LoadModels<TextBoxModel>(url, (result) =>
                {
                    if (result.data != null)
                    {
                        // The list made here is replaced at once by the reply's own list, which
                        // becomes the cache itself.
                        textBoxList = new List<TextBoxModel>();
                        textBoxList = result.data;
                        callback?.Invoke(0, "Initialized");
                    }
                    else
                    {
                        callback?.Invoke(-2, "Data is Null");
                    }
                },
                (error) =>
                {
                    // Reset to null so that the next TextBoxList read or InitializeTextbox call
                    // fetches again.
                    if (textBoxList != null)
                    {
                        textBoxList.Clear();
                        textBoxList = null;
                    }
                    callback?.Invoke(-1, error);
                });
            }
        }
        /// <summary>
        /// Same flow and result codes as InitializeTextbox, for the graffiti list.
        /// </summary>
        public static void InitializeGraffiti(UnityAction<int, string> callback = null)
        {
            if (graffitiModels != null && graffitiModels.Count > 0)
            {
                callback?.Invoke(0, "Initialized");
            }
            else
            {
                string url = Config.Url(Config.API.graffitiList) + "?per_page=30";
                LoadModels<GraffitiModel>(url, (result) =>
                {
                    if (result.data != null)
                    {
                        graffitiModels = new List<GraffitiModel>();
                        graffitiModels = result.data;
                        callback?.Invoke(0, "Initialized");
                    }
                    else
                    {
                        callback?.Invoke(-2, "Data is Null");
                    }
                },
                (error) =>
                {
                    if (graffitiModels != null)
                    {
                        graffitiModels.Clear();
                        graffitiModels = null;
                    }
                    callback?.Invoke(-1, error);
                });
            }
        }

        /// <summary>
        /// Reads the cached search Result without fetching. Search adds the entry before its
        /// request, so this can return an empty Result while that request is still pending.
        /// </summary>
        public static Result<CategoryAssetModel> GetSearch(string key)
        {
            if (searchDic != null && searchDic.ContainsKey(key))
            {
                return searchDic[key];
            }
            return null;
        }

        /// <summary>
        /// The callback gets Fail with 0 for an empty key or a failed request, and More with the
        /// cached total when no request is needed. After a page is appended it gets OK with the
        /// server's total, or OK with 0 if the page came back empty.
        /// </summary>
        public static void Search(string key, UnityAction<EnumLoadState, int> callback, int page = 1)
        {
            if (string.IsNullOrEmpty(key))
            {
                callback(EnumLoadState.Fail, 0);
                return;
            }
            if (searchDic == null)
            {
                searchDic = new Dictionary<string, Result<CategoryAssetModel>>();
            }
            // An existing entry is skipped only when the page is covered; an entry with no items
            // always leads to a request.
            if (searchDic.ContainsKey(key))
            {
                Result<CategoryAssetModel> searchResult = searchDic[key];
                if (searchResult != null && searchResult.data.Count > 0)
                {
                    // Example: with 30 held and a total of 75, page 1 is served from the cache
                    // because 30 >= 30, while page 2 is fetched because 30 < 60 and 30 != 75. With
                    // 45 held and a total of 45, any page returns at once.
                    if (searchResult.data.Count >= page * PerPage || searchResult.data.Count == searchResult.total)
                    {
                        Debug.Log("本地已经存在，或者数据已经取完，直接返回");
                        callback(EnumLoadState.More, searchResult.total);
                        return;
                    }
                }
            }
            else
            {
                // The entry is made before the request so the success handler can append to
                // searchDic[key], and so GetSearch and LoadSearch find the key.
                Result<CategoryAssetModel> searchResult = new Result<CategoryAssetModel>()
                {
                    data = new List<CategoryAssetModel>()
                };
                searchDic.Add(key, searchResult);
            }
            string url = Config.Url(Config.API.search) + "?name=" + key + "&page=" + page + "&per_page=" + PerPage;
            LoadModels<CategoryAssetModel>(url, (result) =>
            {
                // Pages are appended in the order their responses arrive, and count is the
                // server's total, not the size of this page.
                int count = FillUpModels(searchDic[key], result);
                callback(EnumLoadState.OK, count);
            }, (error) =>
            {
                Debug.LogError("加载错误：" + error);
                callback(EnumLoadState.Fail, 0);
            });
        }
        /// <summary>
        /// Lookup only, with the same key as LoadCategory, so all four arguments must match those
        /// that loaded the data.
        /// </summary>
        public static Result<CategoryAssetModel> GetCategory(EnumAssetType assetType, int deep, int parentId = 0, int themeType = 0)
        {
            int key = GetKey(assetType, deep, parentId, themeType);
            if (categoryDic != null && categoryDic.ContainsKey(key))
            {
                return categoryDic[key];
            }
            return null;
        }

        /// <summary>
        /// 加载列表信息
        /// </summary>
        public static void LoadCategory(EnumAssetType assetType, int deep, UnityAction<EnumLoadState, int> callback, int parentId = 0, int page = 1, int themeType = 0)
        {
            // Reports through the callback as Search does, except that LoadCategoryModels turns a
            // reply with no items into Fail with 0.
            if (categoryDic == null)
            {
                categoryDic = new Dictionary<int, Result<CategoryAssetModel>>();
            }
            int key = GetKey(assetType, deep, parentId, themeType);
            if (categoryDic.ContainsKey(key))
            {
                Result<CategoryAssetModel> result = categoryDic[key];
                if (result != null && result.data.Count > 0)
                {
                    if (result.data.Count >= page * PerPage || result.data.Count == result.total)
                    {
                        callback(EnumLoadState.More, result.total);
                        return;
                    }
                }
            }
            else
            {
                Result<CategoryAssetModel> result = new Result<CategoryAssetModel>()
                {
                    data = new List<CategoryAssetModel>()
                };
                categoryDic.Add(key, result);
            }
            // Only Theme and Category map to a type value; any other asset type sends type= with
            // nothing after it.
            string type = string.Empty;
            switch (assetType)
            {
                case EnumAssetType.Theme:
                    type = "theme"; break;
                case EnumAssetType.Category:
                    type = "material"; break;
            }
            string url = Config.Url(Config.API.categoryList) + "?is_show=1&type=" + type + "&deep=" + deep;
            // A parent filter is added only below the top level and only for a positive id.
            if (deep > 1 && parentId > 0)
            {
                url += "&parent_id=" + parentId;
            }
            // Example: Theme, deep 2, parent 7, theme type 1 and page 1 produce the query
            // ?is_show=1&type=theme&deep=2&parent_id=7&theme_type=1&page=1&per_page=100.
            if (assetType == EnumAssetType.Theme && deep == 2)
            {
                url += "&theme_type=" + themeType;
            }
            // The first two levels are requested 100 at a time, and deeper levels PerPage (30) at
            // a time.
            int perPage = deep <= 2 ? 100 : PerPage;
            url += "&page=" + page + "&per_page=" + perPage;
            LoadCategoryModels(url, key, callback);
        }
        /// <summary>
        /// Lookup only, for LoadThemeBg's cache; the parent id is used as the key unchanged.
        /// </summary>
        public static Result<ThemeModel> GetThemeBg(int parentId)
        {
            int key = parentId;
            if (themeBgDic != null && themeBgDic.ContainsKey(key))
            {
                return themeBgDic[key];
            }
            return null;
        }
        /// <summary>
        /// Same cache check and callback states as Search, against themeBgDic; OK can carry 0 when
        /// the page is empty.
        /// </summary>
        public static void LoadThemeBg(int parentId, UnityAction<EnumLoadState, int> callback, int page = 1)
        {
            if (themeBgDic == null)
            {
                themeBgDic = new Dictionary<int, Result<ThemeModel>>();
            }
            if (themeBgDic.ContainsKey(parentId))
            {
                Result<ThemeModel> result = themeBgDic[parentId];
                if (result != null && result.data.Count > 0)
                {
                    if (result.data.Count >= page * PerPage || result.data.Count == result.total)
                    {
                        Debug.Log("本地已经存在，或者数据已经取完，直接返回");
                        callback(EnumLoadState.More, result.total);
                        return;
                    }
                }
            }
            else
            {
                Result<ThemeModel> result = new Result<ThemeModel>()
                {
                    data = new List<ThemeModel>()
                };
                themeBgDic.Add(parentId, result);
            }
            // Backgrounds are always requested at deep 3 under the given category id.
            string url = Config.Url(Config.API.themeList) + "?deep=3&category_id=" + parentId + "&page=" + page + "&per_page=" + PerPage;
            LoadModels<ThemeModel>(url, (result) =>
            {
                int count = FillUpModels(themeBgDic[parentId], result);
                callback(EnumLoadState.OK, count);
            }, (error) =>
            {
                Debug.LogError("加载错误：" + error);
                callback(EnumLoadState.Fail, 0);
            });
        }
        /// <summary>
        /// Theme materials share categoryDic under GetKey(Theme, 4, parentId) instead of having
        /// their own dictionary. As in LoadCategory, an empty reply is reported as Fail.
        /// </summary>
        public static void LoadThemeMaterial(int parentId, UnityAction<EnumLoadState, int> callback, int page = 1)
        {
            if (categoryDic == null)
            {
                categoryDic = new Dictionary<int, Result<CategoryAssetModel>>();
            }
            int key = GetKey(EnumAssetType.Theme, 4, parentId);
            if (categoryDic.ContainsKey(key))
            {
                Result<CategoryAssetModel> result = categoryDic[key];
                if (result != null && result.data.Count > 0)
                {
                    if (result.data.Count >= page * PerPage || result.data.Count == result.total)
                    {
                        callback(EnumLoadState.More, result.total);
                        return;
                    }
                }
            }
            else
            {
                Result<CategoryAssetModel> result = new Result<CategoryAssetModel>()
                {
                    data = new List<CategoryAssetModel>()
                };
                categoryDic.Add(key, result);
            }
            string url = Config.Url(Config.API.themeMaterialList) + "?type=2&deep=3&category_id=" + parentId + "&page=" + page + "&per_page=" + PerPage;
            LoadCategoryModels(url, key, callback);
        }
        /// <summary>
        /// Lookup only, for LoadThemeColor's cache.
        /// </summary>
        public static Result<ColorModel> GetThemeColor(int parentId)
        {
            if (themeColorDic != null && themeColorDic.ContainsKey(parentId))
            {
                return themeColorDic[parentId];
            }
            return null;
        }
        /// <summary>
        /// Same pattern as LoadThemeBg, against themeColorDic.
        /// </summary>
        public static void LoadThemeColor(int parentId, UnityAction<EnumLoadState, int> callback, int page = 1)
        {
            if (themeColorDic == null)
            {
                themeColorDic = new Dictionary<int, Result<ColorModel>>();
            }
            if (themeColorDic.ContainsKey(parentId))
            {
                Result<ColorModel> result = themeColorDic[parentId];
                if (result != null && result.data.Count > 0)
                {
                    if (result.data.Count >= page * PerPage || result.data.Count == result.total)
                    {
                        Debug.Log("本地已经存在，或者数据已经取完，直接返回");
                        callback(EnumLoadState.More, result.total);

                        return;
                    }
                }
            }
            else
            {
                Result<ColorModel> result = new Result<ColorModel>()
                {
                    data = new List<ColorModel>()
                };
                themeColorDic.Add(parentId, result);
            }
            // parentId goes out as the type query value, not as a category id.
            string url = Config.Url(Config.API.colorList) + "?type=" + parentId + "&page=" + page + "&per_page=" + PerPage;
            LoadModels<ColorModel>(url, (result) =>
            {
                int count = FillUpModels(themeColorDic[parentId], result);
                callback(EnumLoadState.OK, count);
            }, (error) =>
            {
                Debug.LogError("加载错误：" + error);
                callback(EnumLoadState.Fail, 0);
            });
        }
        /// <summary>
        /// Every user shares the one key UserCollectKey, and userId appears only in the URL. After
        /// a change of user, ClearUserAssets has to run, or the earlier user's items are served
        /// from the cache.
        /// </summary>
        public static void LoadUserCollectMaterial(int userId, UnityAction<EnumLoadState, int> callback, int page = 1)
        {
            if (categoryDic == null)
            {
                categoryDic = new Dictionary<int, Result<CategoryAssetModel>>();
            }
            int key = UserCollectKey;
            if (categoryDic.ContainsKey(key))
            {
                Result<CategoryAssetModel> result = categoryDic[key];
                if (result != null && result.data.Count > 0)
                {
                    // This check uses >= total. Example: with 30 held and a total of 30,
                    // collecting one item raises the total to 31; page 1 is still served because
                    // 30 >= 30, while page 2 is fetched.
                    if (result.data.Count >= page * PerPage || result.data.Count >= result.total)
                    {
                        Debug.Log("本地已经存在，或者数据已经取完，直接返回");
                        callback(EnumLoadState.More, result.total);
                        return;
                    }
                }
            }
            else
            {
                Result<CategoryAssetModel> result = new Result<CategoryAssetModel>()
                {
                    data = new List<CategoryAssetModel>()
                };
                categoryDic.Add(key, result);
            }
            string url = Config.Url(Config.API.getCollectionMaterial) + "?user_id=" + userId + "&page=" + page + "&per_page=" + PerPage;
            LoadCategoryModels(url, key, callback);
        }
        /// <summary>
        /// Uploads of type 3 for the user. The Result is made up front, so on the first call the
        /// check below sees an empty list and goes on to the request.
        /// </summary>
        public static void LoadUserUploadMaterial(int userId, UnityAction<EnumLoadState, int> callback, int page = 1)
        {
            if (UserUploadMaterials == null)
            {
                UserUploadMaterials = new Result<UserUploadModel>() { data = new List<UserUploadModel>(), total = 0 };
            }
            if (UserUploadMaterials != null && UserUploadMaterials.data.Count > 0)
            {
                if (UserUploadMaterials.data.Count >= page * PerPage || UserUploadMaterials.data.Count >= UserUploadMaterials.total)
                {
                    Debug.Log("本地已经存在，或者数据已经取完，直接返回");
                    callback(EnumLoadState.More, UserUploadMaterials.total);
                    return;
                }
            }
            string url = Config.Url(Config.API.getMyUpload) + "?user_id=" + userId + "&type=3" +"&page=" + page + "&per_page=" + PerPage;
            Debug.Log("Url:" + url);
            LoadModels<UserUploadModel> (url, (result) =>
            {
                int count = FillUpModels(UserUploadMaterials, result);
                callback(EnumLoadState.OK, count);
            }, (error) =>
            {
                Debug.LogError("加载错误：" + error);
                callback(EnumLoadState.Fail, 0);
            });
        }
        /// <summary>
        /// Graffiti uploads of type 4, with the same flow as LoadUserUploadMaterial, into
        /// UserGraffitiMaterials.
        /// </summary>
        public static void LoadUserGraffitiMaterial(int userId, UnityAction<EnumLoadState, int> callback, int page = 1)
        {
            if (UserGraffitiMaterials == null)
            {
                UserGraffitiMaterials = new Result<UserUploadModel>() { data = new List<UserUploadModel>(), total = 0 };
            }
            if (UserGraffitiMaterials != null && UserGraffitiMaterials.data.Count > 0)
            {
                if (UserGraffitiMaterials.data.Count >= page * PerPage || UserGraffitiMaterials.data.Count >= UserGraffitiMaterials.total)
                {
                    Debug.Log("本地已经存在，或者数据已经取完，直接返回");
                    callback(EnumLoadState.More, UserGraffitiMaterials.total);
                    return;
                }
            }
            string url = Config.Url(Config.API.getMyUpload) + "?user_id=" + userId + "&type=4" + "&page=" + page + "&per_page=" + PerPage;
            LoadModels<UserUploadModel>(url, (result) =>
            {
                int count = FillUpModels(UserGraffitiMaterials, result);
                callback(EnumLoadState.OK, count);
            }, (error) =>
            {
                Debug.LogError("加载错误：" + error);
                callback(EnumLoadState.Fail, 0);
            });
        }
        /// <summary>
        /// Served from relationDic when present. Otherwise the list is fetched, and only a
        /// non-empty one is cached and passed on; an empty one goes to errorCallback as "Data is
        /// Null".
        /// </summary>
        public static void GetReationCategory(int categoryId, UnityAction<List<CategoryAssetModel>> callback, UnityAction<string> errorCallback)
        {
            if (relationDic != null && relationDic.ContainsKey(categoryId))
            {
                callback(relationDic[categoryId]);
                return;
            }
            string url = Config.Url(Config.API.relationList) + "?category_id=" + categoryId;
            HttpHelper.SendRequestPageList<CategoryAssetModel>(url, (jsonModel) =>
            {
                if (jsonModel.result != null && jsonModel.result.data != null && jsonModel.result.data.Count > 0)
                {
                    if (relationDic == null)
                    {
                        relationDic = new Dictionary<int, List<CategoryAssetModel>>();
                    }
                    // Set, not added: two requests for one category may both answer.
                    relationDic[categoryId] = jsonModel.result.data;
                    callback(jsonModel.result.data);
                }
                else
                {
                    errorCallback("Data is Null");
                }
            }, errorCallback);
        }

        /// <summary>
        /// Fetched without paging. An empty or missing result is not cached, so later calls ask
        /// again, and errorCalback receives the server's msg.
        /// </summary>
        public static void DynamicCategory(UnityAction<List<CategoryAssetModel>> callback, UnityAction<string>errorCalback)
        {
            if (dynamicCategory != null && dynamicCategory.Count > 0)
            {
                callback(dynamicCategory);
                return;
            }
            HttpHelper.SendRequestList<CategoryAssetModel>(Config.Url(Config.API.dynamicList), (jsonModel) => 
            {
                if (jsonModel.result != null && jsonModel.result.Count > 0)
                {
                    dynamicCategory = jsonModel.result;
                    callback(dynamicCategory);
                }
                else
                {
                    errorCalback(jsonModel.msg);
                }
            }, errorCalback);
        }

        /// <summary>
        /// The task id is appended as a path segment. A reply with no result reports the server's
        /// code and msg joined by "/".
        /// </summary>
        public static void DynamicInfo(int taskId, UnityAction<DynamicInfoModel> callback, UnityAction<string> errorCallback)
        {
            if (dynamicDic != null && dynamicDic.ContainsKey(taskId))
            {
                callback(dynamicDic[taskId]);
                return;
            }
            string url = Config.Url(Config.API.dynamicInfo) + "/" + taskId;
            HttpHelper.SendRequest<DynamicInfoModel>(url, (jsonModel) =>
            {
                if (jsonModel.result != null)
                {
                    if (dynamicDic == null)
                    {
                        dynamicDic = new Dictionary<int, DynamicInfoModel>();
                    }
                    dynamicDic[taskId] = jsonModel.result;
                    callback(jsonModel.result);
                }
                else
                {
                    errorCallback(jsonModel.code + "/" + jsonModel.msg);
                }
            }, errorCallback);
        }

        /// <summary>
        /// Same as DynamicInfo, but keyed and addressed by category id and cached in
        /// dynamicCategoryDic.
        /// </summary>
        public static void DynamicInfoByCategory(int categoryId, UnityAction<DynamicInfoModel> callback, UnityAction<string> errorCallback)
        {
            if (dynamicCategoryDic != null && dynamicCategoryDic.ContainsKey(categoryId))
            {
                callback(dynamicCategoryDic[categoryId]);
                return;
            }
            string url = Config.Url(Config.API.dynamicCategoryInfo) + "/" + categoryId;
            HttpHelper.SendRequest<DynamicInfoModel>(url, (jsonModel) =>
            {
                if (jsonModel.result != null)
                {
                    if (dynamicCategoryDic == null)
                    {
                        dynamicCategoryDic = new Dictionary<int, DynamicInfoModel>();
                    }
                    // Set, not added: two requests for one category may both answer.
                    dynamicCategoryDic[categoryId] = jsonModel.result;
                    callback(jsonModel.result);
                }
                else
                {
                    errorCallback(jsonModel.code + "/" + jsonModel.msg);
                }
            }, errorCallback);
        }
        /// <summary>
        /// Posts user_id, material_id and asset_type as key/value pairs. When no user is logged in,
        /// nothing is sent and completed is never called, so a caller must not wait on it then.
        /// </summary>
        public static void UserCollectMaterial(int materialId, UnityAction<bool> completed, int assetType=0)
        {
            Debug.Log("收藏：" + materialId);
            if (UserServices.IsLogin)
            {
                List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
                list.Add(new KeyValuePair<string, string>("user_id", UserServices.UserId.ToString()));
                list.Add(new KeyValuePair<string, string>("material_id", materialId.ToString()));
                list.Add(new KeyValuePair<string, string>("asset_type", assetType.ToString()));

                HttpHelper.SendRequest(Config.Url(Config.API.collectMaterial), list, (jsonStr) =>
                {
                    // On success only total is raised, and only in a collected list already
                    // loaded; one not loaded yet gets the new item from the server when it is.
                    if (categoryDic != null && categoryDic.ContainsKey(UserCollectKey))
                    {
                        categoryDic[UserCollectKey].total++;
                    }
                    completed(true);
                }, (error) =>
                {
                    Debug.LogError("收藏失败：" + error);
                    // Nothing was added to the cache before the call, so a failure leaves it as it is.
                    completed(false);
                }, HTTPMethods.Post);
            }
        }
        /// <summary>
        /// Posts the file URL with type (3 by default). The reply JSON is parsed into a
        /// UserUploadModel that is cached in UserUploadMaterials. As with collecting, nothing is
        /// sent and completed is not called without a login.
        /// </summary>
        public static void UserUploadMaterial(string fileUrl, UnityAction<bool> completed, int type=3)
        {
            if (UserServices.IsLogin)
            {
                List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
                list.Add(new KeyValuePair<string, string>("user_id", UserServices.UserId.ToString()));
                list.Add(new KeyValuePair<string, string>("url", fileUrl));
                list.Add(new KeyValuePair<string, string>("type", type.ToString()));
                HttpHelper.SendRequest(Config.Url(Config.API.userUpload), list, (jsonStr) =>
                {
                    UnityAction<JsonModel<UserUploadModel>> callback = ((jsonModel) =>
                    {
                        if (jsonModel.result != null)
                        {
                            if (UserUploadMaterials == null)
                            {
                                UserUploadMaterials = new Result<UserUploadModel>() { data = new List<UserUploadModel>(), total = 0 };
                            }
                            // Inserted at index 0 so the newest upload comes first, and total
                            // rises with it. Example: with 30 held and a total of 30, the upload
                            // gives 31 held and a total of 31, so page 2 then returns More because
                            // 31 >= 31.
                            UserUploadMaterials.data.Insert(0, jsonModel.result);
                            UserUploadMaterials.total++;
                            completed(true);
                        }
                        else
                        {
                            // Only a success inserts into the cache, so a failure leaves it as it is.
                            completed(false);
                        }
                    });
                    // A reply that cannot be parsed reports false and leaves the cache unchanged.
                    JsonUtil.JsonToObject<UserUploadModel>(jsonStr, callback, (error) => 
                    {
                        completed(false);
                    });
                }, (error) =>
                {
                    Debug.LogError("上传失败：" + error);
                    completed(false);
                }, HTTPMethods.Post);
            }
        }
        /// <summary>
        /// Graffiti counterpart of UserUploadMaterial with the type fixed to 4. It reports 0 on
        /// success, -2 when the reply has no result, and -1 with the text on a request or parse
        /// error.
        /// </summary>
        public static void UserUploadGraffitiMaterial(string ossUrl, UnityAction<int, string> callback)
        {
            if (UserServices.IsLogin)
            {
                List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
                list.Add(new KeyValuePair<string, string>("user_id", UserServices.UserId.ToString()));
                list.Add(new KeyValuePair<string, string>("url", ossUrl));
                list.Add(new KeyValuePair<string, string>("type", "4"));
                HttpHelper.SendRequest(Config.Url(Config.API.userUpload), list, (jsonStr) =>
                {
                    UnityAction<JsonModel<UserUploadModel>> action = ((jsonModel) =>
                    {
                        if (jsonModel.result != null)
                        {
                            if (UserGraffitiMaterials == null)
                            {
                                UserGraffitiMaterials = new Result<UserUploadModel>() { data = new List<UserUploadModel>(), total = 0 };
                            }
                            UserGraffitiMaterials.data.Insert(0, jsonModel.result);
                            UserGraffitiMaterials.total++;
                            callback(0, "Upload Completed");
                        }
                        else
                        {
                            callback(-2, "Data is Null");
                        }
                    });
                    JsonUtil.JsonToObject<UserUploadModel>(jsonStr, action, (error) =>
                    {
                        callback(-1, error);
                    });
                }, (error) =>
                {
                    callback(-1, error);
                }, HTTPMethods.Post);
            }
        }
        /// <summary>
        /// Sends user_id and category_id in the query. On success, type picks the cache to patch: 1
        /// matches material_id among uploads, 2 among graffiti, and 0 matches category_id in the
        /// collected list. Only the first match is removed and its total lowered by one. Any other
        /// type value patches nothing but still reports true.
        /// </summary>
        public static void DeleteUserMaterial(int categoryId, UnityAction<bool> completed, int type=0)
        {
            if (UserServices.IsLogin)
            {
                string url = Config.Url(Config.API.delUserMaterial) + "?user_id=" + UserServices.UserId + "&category_id=" + categoryId;
                HttpHelper.SendRequest(url, (jsonStr) =>
                {
                    Debug.Log("删除用户素材成功：" + categoryId);
                    //删除用户素材0收藏，1上传，2涂鸦
                    switch (type)
                    {
                        case 1:
                            if (UserUploadMaterials != null)
                            {
                                for (int i = 0; i < UserUploadMaterials.data.Count; i++)
                                {
                                    if (UserUploadMaterials.data[i].material_id == categoryId)
                                    {
                                        UserUploadMaterials.data.RemoveAt(i);
                                        UserUploadMaterials.total--;
                                        break;
                                    }
                                }
                            }
                            break;
                        case 2:
                            if (UserGraffitiMaterials != null)
                            {
                                for (int i = 0; i < UserGraffitiMaterials.data.Count; i++)
                                {
                                    if (UserGraffitiMaterials.data[i].material_id == categoryId)
                                    {
                                        UserGraffitiMaterials.data.RemoveAt(i);
                                        UserGraffitiMaterials.total--;
                                        break;
                                    }
                                }
                            }
                            break;
                        case 0:
                            if (categoryDic != null && categoryDic.ContainsKey(UserCollectKey))
                            {
                                for (int i = 0; i < categoryDic[UserCollectKey].data.Count; i++)
                                {
                                    if (categoryDic[UserCollectKey].data[i].category_id == categoryId)
                                    {
                                        categoryDic[UserCollectKey].data.RemoveAt(i);
                                        categoryDic[UserCollectKey].total--;
                                        break;
                                    }
                                }
                            }
                            break;
                    }
                    completed(true);
                }, (error) =>
                {
                    Debug.LogError("删除用户素材失败：" + error);
                    completed(false);
                });
            }
        }
        /// <summary>
        /// Posts id and url. The callback gets the server's own code and msg, -2 with the exception
        /// text if the reply cannot be parsed, or -1 with the request error.
        /// </summary>
        public static void EditorUserMaterial(int categoryId, string url, UnityAction<int, string> callback)
        {
            if (UserServices.IsLogin)
            {
                List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
                list.Add(new KeyValuePair<string, string>("id", categoryId.ToString()));
                list.Add(new KeyValuePair<string, string>("url", url));
                HttpHelper.SendRequest(Config.Url(Config.API.editorMaterial), list, (jsonStr) =>
                {
                    try
                    {
                        JsonModel jsonModel = JsonUtil.JsonToObject<JsonModel>(jsonStr);
                        callback(jsonModel.code, jsonModel.msg);
                    }
                    catch (Exception e)
                    {
                        callback(-2, e.Message);
                    }
                }, (error) =>
                {
                    callback(-1, error);
                }, HTTPMethods.Post);
            }
        }

        //Utilities

        #region Private
        public static void ClearUserAssets()
        {
            // Empties the user lists in place and zeroes their totals instead of dropping them.
            // Results held elsewhere stay valid, and the next load sees Count 0 and requests
            // again. The keys of these caches carry no user id.
            if(UserUploadMaterials != null)
            {
                UserUploadMaterials.data.Clear();
                UserUploadMaterials.total = 0;
            }
            if(UserGraffitiMaterials != null)
            {
                UserGraffitiMaterials.data.Clear();
                UserGraffitiMaterials.total = 0;
            }
            if (categoryDic != null && categoryDic.ContainsKey(UserCollectKey))
            {
                categoryDic[UserCollectKey].data.Clear();
                categoryDic[UserCollectKey].total = 0;
            }
        }
        private static int GetKey(EnumAssetType assetType, int deep, int parentId = 0, int themeType = 0)
        {
            // Concatenates decimal digits and parses them: a leading 1, the enum value, deep,
            // parent id and theme type. The leading 1 keeps an enum value of 0 from being lost as
            // a leading zero. Example: enum value 2, deep 3, parent 15 and theme type 0 give
            // "1"+"2"+"3"+"15"+"0" = 123150.
            return int.Parse("1" + ((int)assetType).ToString() + deep.ToString() + parentId.ToString()+themeType.ToString());
        }
        /// <summary>
        /// Shared success path for categoryDic pages. It appends into categoryDic[key], which the
        /// caller must already have created, and reports Fail both for a failed request and for a
        /// reply with no items.
        /// </summary>
        private static void LoadCategoryModels(string url, int key, UnityAction<EnumLoadState, int> callback)
        {
            LoadModels<CategoryAssetModel>(url, (result) =>
            {
                int count = FillUpModels(categoryDic[key], result);
                if (count > 0)
                {
                    callback(EnumLoadState.OK, count);
                }
                else
                {
                    callback(EnumLoadState.Fail, 0);
                }
            }, (error) =>
            {
                callback(EnumLoadState.Fail,0);
            });
        }
        /// <summary>
        /// Appends source's items to result and takes the server's total, returning that total. An
        /// empty page or missing list returns 0 and leaves result unchanged. Example: with 30 held,
        /// a page of 15 with a total of 45 leaves 45 held and returns 45.
        /// </summary>
        private static int FillUpModels<T>(Result<T> result, Result<T> source) where T : AssetModel
        {
            if (source.data != null && source.data.Count > 0)
            {
                result.data.AddRange(source.data);
                result.total = source.total;
                return result.total;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Unwraps the paged reply. A missing reply or result becomes the error "Data is Null", and
        /// transport errors are logged before being passed on.
        /// </summary>
        private static void LoadModels<T>(string url, UnityAction<Result<T>> callback, UnityAction<string> errorCallback) where T : AssetModel
        {
            HttpHelper.SendRequestPageList<T>(url, (jsonModel) =>
            {
                if (jsonModel != null && jsonModel.result != null)
                {
                    callback(jsonModel.result);
                }
                else
                {
                    errorCallback("Data is Null");
                }
            }, (error) =>
            {
                Debug.LogError(error);
                errorCallback(error);
            });
        }
        #endregion

        /// <summary>
        /// Delivers one search item by index: at once if it is cached, otherwise after the page
        /// that holds it loads. When the key has no entry yet, nothing happens and callback is
        /// never called, so Search must have run for that key first.
        /// </summary>
        public static void GetSearch(string key,int index,UnityAction<CategoryAssetModel> callback)
        {
            if (searchDic != null && searchDic.ContainsKey(key))
            {
                if(searchDic[key].data.Count > index)
                {
                    callback?.Invoke(searchDic[key].data[index]);
                }
                else
                {
                    // Pages count from 1: index 29 is on page 1, and index 45 on page 2.
                    int page = index / PerPage + 1;
                    LoadSearch(key, page,index, callback);
                }
            }
        }
        /// <summary>
        /// Joins callers that wait on the same key and page to one pending task. Each adds its own
        /// callback, which reads its index from searchDic once the page has been appended.
        /// </summary>
        private static void LoadSearch(string key,int page,int index,UnityAction<CategoryAssetModel> callback)
        {
            task task = null;
            if (!searchTasks.ContainsKey((key, page)))
            {
                 task = new task(key,page);
                searchTasks.Add((key, page),task);
                // The first request for a key's page sends it; later ones wait on the same task.
                task.LoadSearch();
            }
            else
            {
                task = searchTasks[(key, page)];
            }
            if (task!=null)
            {
                // Callbacks are combined with +=, so every waiter on the task runs, in the order
                // it joined.
                task.callback += ()=> { callback(searchDic[key].data[index]); };
            }
        }

        // A pending task per search key and page: another key's page is another request.
        private static Dictionary<(string, int), task> searchTasks = new Dictionary<(string, int), task>();
        /// <summary>
        /// One in-flight request for a search page, with the callbacks waiting on it.
        /// </summary>
        private class task
        {
            public task(string key, int page)
            {
                this.key = key;
                this.page = page;
            }
            private string key;
            private int page;
            /// <summary>
            /// Multicast delegate of waiters, invoked once after the page is appended.
            /// </summary>
            public UnityAction callback;
            public bool IsDone;

            /// <summary>
            /// Uses the same URL form as Search. Filling needs searchDic[key] to exist, which
            /// GetSearch checks before a task is made. On error the task is removed and the waiters
            /// added to callback are not invoked.
            /// </summary>
            public void LoadSearch()
            {
                string url = Config.Url(Config.API.search) + "?name=" + key + "&page=" + page + "&per_page=" + PerPage;
                // A finished task leaves searchTasks, so a later request for the page sends again.
                LoadModels<CategoryAssetModel>(url, (result) => 
                {
                    searchTasks.Remove((key, page));
                    FillUpModels(searchDic[key], result);
                    IsDone = true;
                    callback?.Invoke();
                },
                (error)=> 
                {
                    searchTasks.Remove((key, page));
                    Debug.LogError(error);
                });
            }
        }
    }
}
