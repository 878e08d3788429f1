/*
 * Post-effect for a camera. When a material is set, each rendered frame is blitted through it;
 * otherwise the frame is copied unchanged. The filter strength is the shader's "_Value" float, and
 * -1 stands for a filter that cannot be adjusted.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PB
{
    public class FilterCamera : MonoBehaviour
    {
        public Material materal;
        [Range(0.001f, 1)]
        public float values = 1;

        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (materal != null)
            {
                Graphics.Blit(source, destination, materal);
            }
            else
            {
                Graphics.Blit(source, destination);
            }
        }

        #region 设置与获取滤镜值

        /// <summary>
        /// 给渲染材质设置值
        /// </summary>
        /// <param name="value">滤镜设置的值</param>
        public void SetFilerValue(float value)
        {
            // -1 matches what GetFilerValue returns when there is no adjustable filter, so passing
            // that value back leaves the material unchanged.
            if (value != -1)
                materal.SetFloat("_Value", value);
        }

        public void SetMateralShader(Shader shader)
        {
            // Swaps the shader on the existing material, so materal must already be set.
            materal.shader = shader;
        }

        public float GetFilerValue()
        {
            // Returns -1 when there is no material, or when its shader is the default UI shader or
            // "BELREDOR/UI/Default".
            if (materal == null || Graphic.defaultGraphicMaterial.shader.Equals(materal.shader) || materal.shader.name.Equals("BELREDOR/UI/Default"))
                return -1;

            return materal.GetFloat("_Value");
        }

        #endregion



    }

    [System.Serializable]
    public class FilterModel
    {
        public Material MmMaterial;
        public string Name;
    }
}
