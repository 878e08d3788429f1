using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELREDOR.Misc;
using BELREDOR.Service;
using MEC;
using UniRx;
using UnityEngine;

namespace BELREDOR.PB
{
    /// <summary>
    /// 图片资源包：按 oss id 读取包内的图片(姿态)
    /// </summary>
    public static class ABHelper
    {
        /// <summary>
        /// A texture's place in its bundle is the number its name starts with: "12-a" gives 12.
        /// A name with no leading number makes int.Parse throw.
        /// </summary>
        public static int GetOrderName(string texName)
        {
            if (texName.Contains("-"))
            {
                texName = texName.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries)[0];
            }
            return int.Parse(texName);
        }

        /// <summary>
        /// Reads the bundle of an oss id from the bundle folder (ABs/{ossId}.assetbundle), first
        /// downloading it from the same key of the cloud storage, as the figures' bundles are, when
        /// it is not there yet; then hands back every asset of type T in it, ordered by
        /// GetOrderName. A missing or unreadable bundle, or one without such assets, is reported
        /// through errorCallback.
        /// </summary>
        public static IEnumerator<float> MECLoaaAssetBuncle<T>(int ossId, Action<T[]> callback, Action<string> errorCallback) where T : UnityEngine.Object
        {
            string path = Config.ABDirectory + "/" + ossId + ".assetbundle";
            string url = OssServices.ObjectUrl("ABs/" + ossId + ".assetbundle");
            if (!File.Exists(path) && url != null)
            {
                // Each load downloads into a file of its own, so two loads of one bundle at once
                // never write into the same file.
                string part = path + "." + Guid.NewGuid().ToString("N");
                bool done = false;
                OssServices.RxDownloadInThread(url, part).Subscribe(_ => done = true, error => done = true);
                while (!done)
                {
                    yield return 0f;
                }
                if (File.Exists(part))
                {
                    File.Move(part, path, true);
                }
            }
            if (!File.Exists(path))
            {
                errorCallback("AssetBundle " + ossId + " does not exist");
                yield break;
            }
            WWW www = WWW.LoadFromCacheOrDownload(OMUtil.ABUrl(path), 0);
            yield return Timing.WaitUntilDone(www);
            AssetBundle ab = string.IsNullOrEmpty(www.error) ? www.assetBundle : null;
            if (ab == null)
            {
                errorCallback(www.error ?? "AssetBundle is Null");
                yield break;
            }
            T[] assets = ab.LoadAllAssets<T>().OrderBy(t => GetOrderName(t.name)).ToArray();
            ab.Unload(false);
            if (assets.Length == 0)
            {
                errorCallback("AssetBundle " + ossId + " holds no " + typeof(T).Name);
            }
            else
            {
                callback(assets);
            }
        }
    }
}
