// Stand-ins for engine parts that are devices or effects here: AndroidJavaClass/AndroidJavaObject
// (calls into Java are logged and answer defaults), ParticleSystem, ParticleSystemRenderer and
// Animation (components that show nothing).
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
