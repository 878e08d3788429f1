// Stand-in for UnityEngine's rendering objects: Camera, Material, Shader, Mesh, Graphics and GL.
// Nothing renders. They keep what they are told; Graphics.Blit and GL.Clear do their pixel work on
// the RenderTexture's kept pixels, and a camera maps world to screen points one to one.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        [SerializeField] private RenderTexture m_TargetTexture;

        public RenderTexture targetTexture
        {
            get => m_TargetTexture;
            set => m_TargetTexture = value;
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => position;

        public Vector3 ScreenToWorldPoint(Vector3 position) => position;

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
        }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        /// <summary>The shader of that name, the same object on every call.</summary>
        public static Shader Find(string name)
        {
            if (!s_Shaders.TryGetValue(name, out Shader shader) || !shader)
            {
                s_Shaders[name] = shader = new Shader { name = name };
            }
            return shader;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        public Material(Shader shader)
        {
            this.shader = shader ?? throw new ArgumentNullException(nameof(shader));
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            color = source.color;
            m_Floats = new Dictionary<string, float>(source.m_Floats);
        }

        public Shader shader { get; set; }

        public Color color { get; set; } = Color.white;

        public void SetFloat(string name, float value) => m_Floats[name] = value;

        public float GetFloat(string name) => m_Floats.TryGetValue(name, out float value) ? value : 0f;

        public void SetTexture(string name, Texture value)
        {
        }
    }

    public sealed class Mesh : Object
    {
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) => Copy(source, dest);

        /// <summary>The material's pass is not run: the pixels are copied as they are.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) => Copy(source, dest);

        /// <summary>Copies the source's pixels into the destination's, nearest pixel when the sizes differ; a null destination is the screen, which keeps nothing.</summary>
        private static void Copy(Texture source, RenderTexture dest)
        {
            Texture2D src = source as Texture2D ?? (source as RenderTexture)?.m_Texture;
            Texture2D dst = dest?.m_Texture;
            if (src == null || dst == null || src.width == 0 || src.height == 0)
            {
                return;
            }
            int sw = src.width, sh = src.height, dw = dst.width, dh = dst.height;
            for (int y = 0; y < dh; y++)
            {
                for (int x = 0; x < dw; x++)
                {
                    dst.m_Pixels[y * dw + x] = src.m_Pixels[y * sh / dh * sw + x * sw / dw];
                }
            }
        }
    }

    public static class GL
    {
        /// <summary>Fills the active RenderTexture with the colour when clearColor is set.</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            Texture2D target = RenderTexture.active?.m_Texture;
            if (clearColor && target != null)
            {
                Array.Fill(target.m_Pixels, (Color32)backgroundColor);
            }
        }
    }
}
