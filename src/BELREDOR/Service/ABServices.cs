/*
 * Loads per-task asset bundles and hands them to callers through callbacks. A request is served
 * from the in-memory cache if the bundle is there. Otherwise the task id is marked as loading, and
 * a bundle file already under the dynamic directory is opened directly. If there is no file, the
 * platform's URL is fetched from AssetsManager, the file is downloaded, and then it is opened by
 * the same MEC coroutine. Successful loads are cached, and a delayed check unloads the whole cache
 * once it holds more than ten bundles. SortAB orders a bundle's assets by the integer at the start
 * of each name.
 */
namespace BELREDOR.Service
{
    using System.Collections.Generic;
    using BELREDOR.PB;
    using UnityEngine;
    using System.IO;
    using UnityEngine.Events;
    using BELREDOR.Net.Json;
    using System;
    using UniRx;
    using MEC;
    using Misc;

	public static class ABServices
	{
        /// <summary>
        /// Bundles keyed by task id. The dictionary is created on the first successful load and is
        /// emptied by DelayUnloadAB.
        /// </summary>
        private static Dictionary<int, AssetBundle> abDic;
        /// <summary>
        /// Task ids with a load in flight. A second request for the same id gets the "点击频繁" error
        /// instead of starting a parallel load, so every exit path of a load must remove the id.
        /// </summary>
        private static List<int> loadingList;

        /// <summary>
        /// 根据任务ID获取动态数据
        /// </summary>
        /// <param name="taskId">Task identifier.</param>
        /// <param name="callback">Callback.</param>
        /// <param name="errorCallback">Error callback.</param>
        public static void LoadBynamicAB(int taskId, UnityAction<AssetBundle> callback, UnityAction<string> errorCallback)
        {
            // Ids of zero or below skip both the cache and the loading list and only get the
            // error.
            if (taskId > 0)
            {
                if (abDic != null && abDic.ContainsKey(taskId))
                {
                    callback(abDic[taskId]);
                }
                else
                {
                    if (loadingList == null)
                    {
                        loadingList = new List<int>();
                    }
                    if (loadingList.Contains(taskId))
                    {
						errorCallback ("点击频繁");
						return;
                    }
                    loadingList.Add(taskId);
                    //以任务ID为文件夹
                    var dir = Config.DynamicDirectory + "/" + taskId;
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    //.assetbundle
                    var abName = taskId + "-" + (int)Config.Platform;
                    var abPath = dir + "/" + abName + ".assetbundle";
                    // A file already on disk skips the info request and the download.
                    if (File.Exists(abPath))
                    {
                        Timing.RunCoroutine(MECLoadAB(taskId, abPath, callback, errorCallback));
                    }
                    else
                    {
						AssetsManager.DynamicInfo (taskId,delegate(DynamicInfoModel model) {
							var url = "";
							// Linux and Window share win_url. Any other platform value leaves url
							// empty.
							switch (Config.Platform) {
							case EnumPlatform.IOS:
								url = model.ios_url;
								break;
							case EnumPlatform.Android:
								url = model.android_url;
								break;
							case EnumPlatform.Linux:
							case EnumPlatform.Window:
								url = model.win_url;
								break;
							}
							// After the download, this follows the same load path as the
							// existing-file case. Both failure paths free the slot before
							// reporting.
							OssServices.RxDownloadInThread(url, abPath).Subscribe(_ =>
							{
								Timing.RunCoroutine(MECLoadAB(taskId, abPath, callback, errorCallback));
							},error =>{
								if (loadingList != null && loadingList.Contains(taskId))
								{
									loadingList.Remove(taskId);
								}
								errorCallback(error.Message);
							});
						},delegate(string error) {
							if (loadingList != null && loadingList.Contains(taskId))
							{
								loadingList.Remove(taskId);
							}
							errorCallback(error);
						});
                    }
                }

            }
            else
            {
                errorCallback("AB not exist!");
            }
        }

        /// <summary>
        /// 获取AB内部指定类型资源 排序
        /// </summary>
        /// <returns>The AB.</returns>
        /// <param name="ab">Ab.</param>
        /// <typeparam name="T"></typeparam>
        public static T[] SortAB<T>(AssetBundle ab) where T : UnityEngine.Object
        {
            // Each pair with i < j is compared and swapped, reparsing both names every time. A
            // bundle with no assets of type T returns null rather than an empty array.
            T[] assets = ab.LoadAllAssets<T>();
            if (assets != null && assets.Length > 0)
            {
                for (int i = 0; i < assets.Length; i++)
                {
                    for (int j = i + 1; j < assets.Length; j++)
                    {
                        int orderI = GetOrderName(assets[i].name);
                        int orderJ = GetOrderName(assets[j].name);

                        if (orderI > orderJ)
                        {
                            var t = assets[i];
                            assets[i] = assets[j];
                            assets[j] = t;
                        }
                    }
                }

                return assets;
            }

            return null;
        }

        /// <summary>
        /// 加载本地AB包
        /// </summary>
        /// <param name="taskId">Task identifier.</param>
        /// <param name="localPath">Local path.</param>
        /// <param name="callback">Callback.</param>
        /// <param name="errorCallback">Error callback.</param>
        public static IEnumerator<float> MECLoadAB(int taskId,string localPath
			, UnityAction<AssetBundle> callback, UnityAction<string> errorCallback)
        {
            if (File.Exists(localPath))
            {
                var url = OMUtil.ABUrl(localPath);
                WWW www = WWW.LoadFromCacheOrDownload(url, version: 0);
                yield return Timing.WaitUntilDone(www);
                // The slot is freed right after the wait and before the result is checked, so the
                // success and failure branches both release it.
                if (loadingList != null && loadingList.Contains(taskId))
                {
                    loadingList.Remove(taskId);
                }
                if (www.isDone && string.IsNullOrEmpty(www.error))
                {
                    var ab = www.assetBundle;
                    if (ab != null)
                    {
                        if (abDic == null)
                        {
                            abDic = new Dictionary<int, AssetBundle>();
                        }
                        // The bundle is cached before the callback runs, so later requests for
                        // this id are answered from the cache.
                        abDic.Add(taskId, ab);
                        callback(ab);
                        // Every successful load schedules its own cache check.
                        Timing.RunCoroutine(DelayUnloadAB());
                    }
                    else
                    {
						// The file is removed so the next request downloads it again instead of
						// reopening a file that failed to load.
						DeleteLocalAB(localPath);
                        errorCallback("AssetBundle is Null");
                    }

                }
                else
                {
					DeleteLocalAB(localPath);
					errorCallback(www.error);
                }
            }
            else
            {
                // This exit frees the task's slot too, as every exit must.
                loadingList?.Remove(taskId);
                errorCallback("File does not exist");
            }
        }

        /// <summary>
        /// 延时卸载
        /// </summary>
        private static IEnumerator<float> DelayUnloadAB()
        {
            yield return Timing.WaitForSeconds(1f);
            // The check runs one second after a load. For example, once an eleventh bundle is
            // cached, all eleven are unloaded with false, which keeps already loaded assets in
            // memory, and the cache is cleared so later requests reload from disk.
            if (abDic != null && abDic.Count > 10)
            {
                foreach (var ab in abDic.Values)
                {
                    ab.Unload(false);
                }
                abDic.Clear();
            }

            yield return 0;
        }


		/// <summary>
		/// Does nothing when the file is absent.
		/// </summary>
		public static void DeleteLocalAB(string localPath){
			if (File.Exists(localPath))
			{
				File.Delete(localPath);
			}
		}

        /// <summary>
        /// 根据本地AB包 名称 排序
        /// </summary>
        private static int GetOrderName(string abName)
        {
            // Only the text before the first '-' is parsed, so "3-intro" gives 3 and "12" gives
            // 12. A name without a leading integer makes int.Parse throw.
            if(abName.Contains("-")){
                var strArr = abName.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                abName = strArr[0];
            }
            return int.Parse(abName);
        }
	}
}
