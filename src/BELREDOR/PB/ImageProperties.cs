/*
 * Serializable image properties that add the current texture model to Properties.
 */
namespace BELREDOR.PB
{
    /// <summary>
    /// 图片属性：另有当前图片(姿态)
    /// </summary>
    [System.Serializable]
    public class ImageProperties : Properties
    {
        public TextureModel textureModel = new TextureModel();
    }
}
