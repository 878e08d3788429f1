// Stand-in for UnityEngine.Rendering.CommandBuffer and CameraEvent: a named list of draw commands
// that a camera would run; nothing draws, so the commands are dropped.
namespace UnityEngine.Rendering
{
    public enum CameraEvent
    {
        AfterEverything = 20
    }

    public class CommandBuffer
    {
        public string name { get; set; } = "";

        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material)
        {
        }

        public void Clear()
        {
        }
    }
}
