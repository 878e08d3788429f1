/*
 * Holds a brush's mesh, material and matrix; subclasses implement Draw into a CommandBuffer.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace BELREDOR.Draw
{
	public abstract class BrushBase
	{
		public Mesh Mmesh;

		public Material Mmaterial;

		public Matrix4x4 Mmartrix;

		public abstract void Draw(CommandBuffer commandBuffer);
	}
}
