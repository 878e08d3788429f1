using UnityEngine;

namespace BELREDOR.UI
{
    /// <summary>Makes the screen-sized texture that the editor's cameras draw into and its images show.</summary>
    public class LCanvasInit : MonoBehaviour
    {
        public RenderTexture ScreenRenderTexture { get; private set; }

        private void Awake()
        {
            ScreenRenderTexture = new RenderTexture(Screen.width, Screen.height, 24);
        }
    }
}
