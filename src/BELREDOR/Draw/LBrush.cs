using UnityEngine;
using UnityEngine.Rendering;

namespace BELREDOR.Draw
{
    /// <summary>Brush stamp of the draw camera, size pixels wide, in the toolbar's brush colour.</summary>
    public class LBrush : BrushBase
    {
        private readonly int size;

        public LBrush(Material material, int size)
        {
            Mmaterial = material;
            Mmesh = new Mesh();
            this.size = size;
        }

        public override void Draw(CommandBuffer commandBuffer)
        {
            Mmaterial.color = LDrawParameter.LBrushColor;
            commandBuffer.DrawMesh(Mmesh, Mmartrix * Matrix4x4.Scale(new Vector3(size, size, 1f)), Mmaterial);
        }
    }
}
