// Stand-ins for engine parts that are devices or effects here: AndroidJavaClass/AndroidJavaObject
// (calls into Java are logged and answer defaults; the activity's photo picker calls go to
// DevicePhotos), ParticleSystem, ParticleSystemRenderer and Animation (components that show
// nothing).
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        private readonly string m_Name;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_Name = className;
        }

        /// <summary>A Java object field: another stand-in object, or the default of T.</summary>
        public T GetStatic<T>(string fieldName)
        {
            Debug.Log("AndroidJava: get " + m_Name + "." + fieldName);
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(m_Name + "." + fieldName) : default;
        }

        public void Call(string methodName, params object[] args)
        {
            Debug.Log("AndroidJava: call " + m_Name + "." + methodName + "(" + string.Join(", ", args) + ")");
            if (m_Name.EndsWith(".currentActivity") && (methodName.StartsWith("choosePhoto") || methodName.StartsWith("takePhoto")))
            {
                DevicePhotos.Pick(methodName.EndsWith("Crop"));
            }
        }
    }

    /// <summary>
    /// The device's album and camera behind the activity's picker calls: a pick hands the next
    /// picture put here, on the next frame, to the object "AndroidAlbumCamera" by its
    /// PickImageCallBack message, as the native side does: a cropped picture is saved under
    /// persistentDataPath and given as "CameraAlbum/{file}", another by its own path. With no
    /// picture put here the user has cancelled and nothing answers.
    /// </summary>
    public static class DevicePhotos
    {
        private static readonly Queue<string> s_Pictures = new Queue<string>();

        static DevicePhotos()
        {
            EngineLoop.ResetRequested += s_Pictures.Clear;
        }

        /// <summary>The next picture the user picks or takes: a file path.</summary>
        public static void Put(string path) => s_Pictures.Enqueue(path);

        internal static void Pick(bool crop)
        {
            if (s_Pictures.Count == 0)
            {
                Debug.Log("DevicePhotos: cancelled");
                return;
            }
            string path = s_Pictures.Dequeue();
            if (crop)
            {
                string name = "CameraAlbum/" + System.Guid.NewGuid().ToString("N") + Path.GetExtension(path);
                Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "CameraAlbum"));
                File.Copy(path, Path.Combine(Application.persistentDataPath, name));
                path = name;
            }
            EngineLoop.Post(() => GameObject.Find("AndroidAlbumCamera")?.SendMessage("PickImageCallBack", path));
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }

    public sealed class ParticleSystem : Component
    {
    }

    public sealed class ParticleSystemRenderer : Component
    {
    }

    public sealed class Animation : Behaviour
    {
    }
}
