using UnityEngine;
using UnityEngine.Rendering;

namespace BELREDOR.Draw
{
    /// <summary>Pencil stamp of the draw camera, in the toolbar's pencil colour and size.</summary>
    public class LPencil : BrushBase
    {
        public LPencil(Material material)
        {
            Mmaterial = material;
            Mmesh = new Mesh();
        }

        public override void Draw(CommandBuffer commandBuffer)
        {
            Mmaterial.color = LDrawParameter.LPeiclColor;
            commandBuffer.DrawMesh(Mmesh, Mmartrix * Matrix4x4.Scale(new Vector3(LDrawParameter.LPeiclSize, LDrawParameter.LPeiclSize, 1f)), Mmaterial);
        }
    }
}
