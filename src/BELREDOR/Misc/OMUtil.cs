/*
 * Loads prefabs from Resources and instantiates them under an optional parent at a local position
 * and rotation, computes a file's MD5 as hex text, and builds file URLs. Every creation overload
 * funnels into the four-argument GameObject version. The generic versions then return the
 * requested component from the new object through GetComment. The class keeps no state, so calls
 * can be made in any order.
 */
using UnityEngine;
using UniRx;
using DG.Tweening;
using System.Security.Cryptography;
using System.IO;
using System;

namespace BELREDOR.Misc
{
    /// <summary>
    /// 一些工具方法
    /// </summary>
    public class OMUtil
    {
        #region ***动态创建物体***

        /// <summary>
        /// 创建GameObject
        /// </summary>
        /// <param name="prefabName">名</param>
        /// <returns></returns>
        public static GameObject CreateGameObject(string prefabName)
        {
            // The defaults are the origin and no rotation, relative to no parent, which makes them
            // world values here.
            return CreateGameObject(prefabName, Vector3.zero, Quaternion.identity);
        }

        /// <summary>
        /// 创建物体
        /// </summary>
        /// <param name="prefabName">名</param>
        /// <param name="position">位置</param>
        /// <param name="rotation">角度</param>
        /// <returns></returns>
        public static GameObject CreateGameObject(string prefabName, Vector3 position, Quaternion rotation)
        {
            return CreateGameObject(prefabName, position, rotation, null);
        }

        /// <summary>
        /// 创建GameObject
        /// </summary>
        /// <param name="prefabName">名</param>
        /// <param name="position">位置</param>
        /// <param name="rotation">角度</param>
        /// <param name="parent">父节点</param>
        /// <returns></returns>
        public static GameObject CreateGameObject(string prefabName, Vector3 position, Quaternion rotation, Transform parent)
        {
            // Resources.Load yields null when nothing of that path loads as a GameObject, and the
            // method then returns null rather than throwing.
            GameObject prefab = Resources.Load<GameObject>(prefabName);
            if (prefab != null)
            {
                GameObject obj = GameObject.Instantiate(prefab);
                Transform objTransform = obj.transform;
                // The parent is set before the transform values, so the position and rotation
                // below are read relative to it. For example, (1,0,0) under an unrotated, unscaled
                // parent at (5,0,0) lands at world (6,0,0). With a null parent, local equals
                // world.
                objTransform.SetParent(parent);
                objTransform.localPosition = position;
                objTransform.localRotation = rotation;
                return obj;
            }
            return null;
        }

        /// <summary>
        /// 创建物体
        /// </summary>
        /// <typeparam name="T">组件类型</typeparam>
        /// <param name="prefabName">名</param>
        /// <returns></returns>
        public static T CreateGameObject<T>(string prefabName) where T : Component
        {
            // This uses the same defaults as the non-generic overload: origin and identity
            // rotation.
            return CreateGameObject<T>(prefabName, Vector3.zero, Quaternion.identity);
        }

        /// <summary>
        /// 创建物体
        /// </summary>
        /// <typeparam name="T">组件类型</typeparam>
        /// <param name="prefabName">名</param>
        /// <param name="position">位置</param>
        /// <param name="rotation">角度</param>
        /// <returns></returns>
        public static T CreateGameObject<T>(string prefabName, Vector3 position, Quaternion rotation) where T : Component
        {
            return CreateGameObject<T>(prefabName, position, rotation, null);
        }

        /// <summary>
        /// 创建物体
        /// </summary>
        /// <typeparam name="T">组件类型</typeparam>
        /// <param name="prefabName">名</param>
        /// <param name="position">位置</param>
        /// <param name="rotation">角度</param>
        /// <param name="parent">父节点</param>
        /// <returns></returns>
        public static T CreateGameObject<T>(string prefabName, Vector3 position, Quaternion rotation, Transform parent) where T : Component
        {
            // A missing prefab yields null here, and that null is passed on below instead of an
            // exception.
            GameObject gameObject = CreateGameObject(prefabName, position, rotation, parent);
            if (gameObject != null)
            {
                // GetComment returns a T already on the instance's root if there is one, otherwise
                // it adds one, so the result is non-null whenever the object was created.
                return gameObject.GetComment<T>();
            }
            // For component types default(T) is null, so callers must check the result.
            return default(T);
        }

        #endregion
        #region ***计算文件MD5***

        /// <summary>
        /// 计算文件md5码
        /// </summary>
        /// <param name="fileName">本地文件路径</param>
        /// <returns></returns>
        public static string GetMD5HashFromFile(string fileName)
        {
            // Both the hasher and the stream are disposed by the using blocks, even when hashing
            // throws. A missing file makes File.OpenRead throw rather than return a value.
            using (MD5 md5 = MD5.Create())
            {
                using (FileStream fileStream = File.OpenRead(fileName))
                {
                    // BitConverter.ToString writes uppercase byte pairs joined by dashes, such as
                    // "9E-10-7D…". Stripping the dashes leaves a 32-character uppercase hex
                    // string.
                    return BitConverter.ToString(md5.ComputeHash(fileStream)).Replace("-", string.Empty);
                }

            }
        }
        #endregion
        #region ***AB包管理***
        /// <summary>
        /// 获取AB包路径
        /// </summary>
        /// <param name="localPath"></param>
        /// <returns></returns>
        public static string ABUrl(string localPath)
        {
            return "file:///" + localPath;
        }
        #endregion
    }
}
