// PLACEHOLDER, to be dropped at merge: the few members of UnityEngine.Camera, Material and Shader
// that the UI stand-in names, until the engine stand-in that owns them is merged.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;

        public Vector3 WorldToScreenPoint(Vector3 position) => position;
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
        }

        public Shader shader { get; set; }
    }
}
