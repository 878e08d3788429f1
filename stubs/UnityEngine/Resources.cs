// Stand-in for UnityEngine.Resources, TextAsset and JsonUtility. Resources.Load reads
// <output>/Resources/<path>.*: a Texture2D from .png/.jpg, a TextAsset from .txt/.json/.bytes, a
// ScriptableObject subclass filled from <path>.json by JsonUtility's rules. Prefabs are engine
// assets that are not written here: a GameObject loads as null, unless a test has provided one
// (Resources.Provide) that it built in code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// TextAsset keeps the raw bytes and decodes them as UTF-8 on each read of text. Load looks
    /// first at assets a test provided, then at a cache keyed by path and requested type, and only
    /// then reads the first file, in ordinal name order, whose extension fits that type.
    /// JsonUtility fills public and [SerializeField] fields from a JSON document, recursing into
    /// nested objects, arrays and lists.
    /// </summary>
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            m_Bytes = Encoding.UTF8.GetBytes(text ?? "");
        }

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        public string text => Encoding.UTF8.GetString(m_Bytes);

        public override string ToString() => text;
    }

    public static class Resources
    {
        private static readonly Dictionary<(string, Type), Object> s_Loaded = new Dictionary<(string, Type), Object>();
        private static readonly Dictionary<string, Object> s_Provided = new Dictionary<string, Object>();

        static Resources()
        {
            EngineLoop.ResetRequested += s_Provided.Clear;
        }

        /// <summary>
        /// Stand-in: a test puts an asset it built at a Resources path, as the engine's build would
        /// have; a GameObject becomes a prefab, out of the scene. Reset forgets these.
        /// </summary>
        public static void Provide(string path, Object asset)
        {
            (asset as GameObject)?.MakeAsset();
            s_Provided[path] = asset;
        }

        public static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (s_Provided.TryGetValue(path, out Object provided) && systemTypeInstance.IsInstanceOfType(provided))
            {
                return provided;
            }
            if (s_Loaded.TryGetValue((path, systemTypeInstance), out Object cached) && cached)
            {
                return cached;
            }
            Object asset = Read(path, systemTypeInstance);
            if (asset != null)
            {
                asset.name = Path.GetFileName(path);
                s_Loaded[(path, systemTypeInstance)] = asset;
            }
            return asset;
        }

        private static Object Read(string path, Type type)
        {
            string dir = Path.GetDirectoryName(Path.Combine(Root, path));
            string stem = Path.GetFileName(path);
            if (!Directory.Exists(dir))
            {
                return null;
            }
            foreach (string file in Directory.GetFiles(dir, stem + ".*").OrderBy(f => f, StringComparer.Ordinal))
            {
                string ext = Path.GetExtension(file).ToLowerInvariant();
                if (typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(ScriptableObject) && ext == ".json")
                {
                    var so = ScriptableObject.CreateInstance(type);
                    JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                    return so;
                }
                if ((ext == ".png" || ext == ".jpg" || ext == ".jpeg") && type.IsAssignableFrom(typeof(Texture2D)))
                {
                    var tex = new Texture2D(2, 2);
                    return tex.LoadImage(File.ReadAllBytes(file)) ? tex : null;
                }
                if ((ext == ".txt" || ext == ".json" || ext == ".bytes" || ext == ".xml" || ext == ".csv") && type.IsAssignableFrom(typeof(TextAsset)))
                {
                    return new TextAsset(File.ReadAllBytes(file));
                }
            }
            return null;
        }

        /// <summary>
        /// Returns an operation that is already done and frees nothing, so loaded assets stay in
        /// the cache; Unity unloads assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => AsyncOperation.Done();
    }

    /// <summary>The engine's JSON rules: public and [SerializeField] fields; enums as numbers.</summary>
    public static class JsonUtility
    {
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return;
            }
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                Fill(doc.RootElement, objectToOverwrite);
            }
        }

        private static void Fill(JsonElement e, object target)
        {
            if (e.ValueKind != JsonValueKind.Object)
            {
                return;
            }
            foreach (FieldInfo f in CloneFields.SerializedFields(target.GetType()))
            {
                if (e.TryGetProperty(f.Name, out JsonElement v))
                {
                    f.SetValue(target, Read(v, f.FieldType, f.GetValue(target)));
                }
            }
        }

        private static object Read(JsonElement v, Type t, object existing)
        {
            if (t == typeof(string))
            {
                return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ToString();
            }
            if (t == typeof(bool))
            {
                return v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.Number && v.GetDouble() != 0);
            }
            if (t.IsEnum)
            {
                return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
            }
            if (t.IsPrimitive)
            {
                return Convert.ChangeType(v.ValueKind == JsonValueKind.String ? (object)v.GetString() : v.GetDouble(), t, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                return existing;
            }
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
                if (v.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement item in v.EnumerateArray())
                    {
                        list.Add(Read(item, et, null));
                    }
                }
                if (!t.IsArray)
                {
                    return list;
                }
                Array arr = Array.CreateInstance(et, list.Count);
                list.CopyTo(arr, 0);
                return arr;
            }
            object inner = existing ?? CloneFields.Create(t);
            Fill(v, inner);
            return inner;
        }
    }
}
