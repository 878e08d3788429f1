/*
 * Renders brush and pencil stamps into an offscreen texture, or starts a flood fill. Stamps are
 * added as meshes to a command buffer that the camera runs after its normal rendering. Screen
 * positions are turned into world points with z set to 0 before each stamp. Awake must run first,
 * because it creates the texture, the buffer and the drawing tools that DrawBegin and Draw use.
 */
using BELREDOR.PictureBooks.UI;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

namespace BELREDOR.Draw
{
	[RequireComponent(typeof(Camera))]
	public class DrawBrushCamera : UITouchBase
	{
		[SerializeField]
		private Material brushMaterial;

		[SerializeField]
		private Material pencilMaterial;

		[SerializeField]
		private Color defaultBgColor = Color.black;

		private LBrush brush;

		private LPencil pencil;

		private LFill fill;

		public CommandBuffer CommandBuffer;

		public RenderTexture Render
		{
			get;
			private set;
		}

		public Camera MCamera
		{
			get;
			private set;
		}

		private void Awake()
		{
			// The texture takes the screen size as it is when Awake runs.
			this.Render = new RenderTexture(Screen.width, Screen.height, 10);
			this.MCamera = base.GetComponent<Camera>();
			this.MCamera.targetTexture = this.Render;
			this.CommandBuffer = new CommandBuffer();
			this.CommandBuffer.name = "DrawCamera";
			this.MCamera.AddCommandBuffer(CameraEvent.AfterEverything, this.CommandBuffer);
			this.brush = new LBrush(this.brushMaterial, 30);
			this.pencil = new LPencil(this.pencilMaterial);
			this.fill = new LFill();
			this.ClearCanvasBGTexture();
		}

		public void DrawBegin(Vector3 pos, UnityAction callback = null)
		{
			UITouchBase.OnTouchDetect(base.compatiblePanel);
			// FloodFill receives this screen position, not the world point that the stamps use.
			Vector2 screenPos = pos;
			pos = this.MCamera.ScreenToWorldPoint(pos);
			pos.z = 0f;
			switch (LDrawParameter.DrawType)
			{
			case LDrawModeEnum.Brush:
			{
				this.brush.Mmartrix = Matrix4x4.TRS(pos, Quaternion.identity, Vector3.one);
				this.brush.Draw(this.CommandBuffer);
				break;
			}
			case LDrawModeEnum.Pencil:
			{
				// Each pencil stamp gets a fresh random rotation.
				this.pencil.Mmartrix = Matrix4x4.TRS(pos, UnityEngine.Random.rotation, Vector3.one);
				this.pencil.Draw(this.CommandBuffer);
				break;
			}
			case LDrawModeEnum.FloodFill:
				this.fill.FloodFill(screenPos);
				break;
			}
			if (callback != null)
			{
				callback();
			}
		}

		/// <summary>
		/// Unlike DrawBegin, this has no FloodFill case, so dragging in fill mode draws nothing.
		/// </summary>
		public void Draw(Vector3 pos)
		{
			pos = this.MCamera.ScreenToWorldPoint(pos);
			pos.z = 0f;
			switch (LDrawParameter.DrawType)
			{
			case LDrawModeEnum.Brush:
			{
				this.brush.Mmartrix = Matrix4x4.TRS(pos, Quaternion.identity, Vector3.one);
				this.brush.Draw(this.CommandBuffer);
				break;
			}
			case LDrawModeEnum.Pencil:
			{
				this.pencil.Mmartrix = Matrix4x4.TRS(pos, UnityEngine.Random.rotation, Vector3.one);
				this.pencil.Draw(this.CommandBuffer);
				break;
			}
			}
		}

		public void ClearCanvasBGTexture()
		{
			// The active render texture is saved and restored so that GL.Clear only affects this
			// canvas; the arguments clear colour but not depth.
			RenderTexture active = RenderTexture.active;
			RenderTexture.active = this.Render;
			GL.Clear(false, true, this.defaultBgColor);
			RenderTexture.active = active;
		}
	}
}
