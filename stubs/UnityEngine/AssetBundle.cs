// Stand-in for UnityEngine.AssetBundle. Bundles are built by the engine's editor, which is not here,
// so the content follows one rule: a bundle whose bytes are a PNG or JPG image holds that one
// Texture2D; any other bundle holds one blank GameObject (a prefab, outside the scene). Either asset
// is named after the bundle's file.
using System;
using System.Linq;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private Object m_Asset;

        internal static AssetBundle FromBytes(byte[] data, string name)
        {
            if (data == null || data.Length == 0)
            {
                Debug.LogError("Failed to read data for the AssetBundle '" + name + "'.");
                return null;
            }
            bool image = (data.Length > 3 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
                || (data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF);
            Object asset = null;
            if (image)
            {
                var tex = new Texture2D(2, 2);
                asset = tex.LoadImage(data) ? tex : null;
            }
            if (asset == null)
            {
                var prefab = new GameObject(name, true);
                prefab.MakeAsset();
                asset = prefab;
            }
            asset.name = name;
            return new AssetBundle { name = name, m_Asset = asset };
        }

        private string AssetPath => m_Asset.name.ToLowerInvariant() + (m_Asset is Texture2D ? ".png" : ".prefab");

        public string[] GetAllAssetNames() => new[] { AssetPath };

        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));

        public Object LoadAsset(string name, Type type) =>
            (string.Equals(name, m_Asset.name, StringComparison.OrdinalIgnoreCase) || string.Equals(name, AssetPath, StringComparison.OrdinalIgnoreCase))
            && type.IsInstanceOfType(m_Asset) ? m_Asset : null;

        public Object[] LoadAllAssets() => LoadAllAssets<Object>();

        public T[] LoadAllAssets<T>() where T : Object => new[] { m_Asset }.OfType<T>().ToArray();

        /// <summary>Frees the bundle; with true, the assets taken from it are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                DestroyImmediate(m_Asset);
            }
            DestroyNow();
        }
    }
}
