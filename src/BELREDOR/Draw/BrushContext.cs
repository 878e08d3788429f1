/*
 * Turns a stream of pointer positions into evenly spaced stamps on DrawCamverCtrl: BeginLine
 * starts or resumes a stroke, AddPoint extends it, and EndLine finishes it. The stack never holds
 * more than one point, the last anchor, because each call pops before it pushes.
 */
using MEC;
using BELREDOR.Misc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace BELREDOR.Draw
{
	public class BrushContext
	{
		private Stack<Vector2> posStack;

		public BrushContext()
		{
			this.posStack = new Stack<Vector2>();
		}

		/// <summary>
		/// Example with Interval 10: from anchor (0,0), a new (6,0) keeps (0,0) as the anchor; a
		/// later (15,0) is 15 away, so a line is drawn and (15,0) becomes the anchor.
		/// </summary>
		public void AddPoint(Vector2 pos)
		{
			if (this.posStack.Count > 0)
			{
				Vector2 oldPos = this.posStack.Pop();
				this.ContinueLine(oldPos, pos);
				// Nothing is drawn within Interval: the line goes on from the old point.
				if (Vector2.Distance(oldPos, pos) <= LDrawParameter.Interval)
				{
					pos = oldPos;
				}
			}
			this.posStack.Push(pos);
		}

		public void BeginLine(Vector2 pos)
		{
			// A resumed stroke draws from the popped anchor but pushes nothing, so the stack is
			// empty afterwards.
			if (this.posStack.Count > 0)
			{
				Vector2 oldPos = this.posStack.Pop();
				this.ContinueLine(oldPos, pos);
			}
			else
			{
				Singleton<DrawCamverCtrl>.Instance.DrawBegin(pos, null);
				this.posStack.Push(pos);
			}
		}

		public void OnClick(Vector2 pos, UnityAction callback)
		{
			// A click stamps once through DrawBegin, whose callback starts WritEnd to end drawing
			// and then run the caller's callback.
			Singleton<DrawCamverCtrl>.Instance.DrawBegin(pos, delegate
			{
				Timing.RunCoroutine(this.WritEnd(callback));
			});
		}

		private IEnumerator<float> WritEnd(UnityAction callback)
		{
			yield return 0f;
			Singleton<DrawCamverCtrl>.Instance.DrawEnd();
			if (callback != null)
			{
				callback();
			}
			yield break;
		}

		public void ContinueLine(Vector2 oldPos, Vector2 newPos)
		{
			if (Vector2.Distance(oldPos, newPos) > LDrawParameter.Interval)
			{
				// The int cast truncates Interval, so 7.9 becomes a step of 7.
				this.DrawCircleLine(oldPos, newPos, (int)LDrawParameter.Interval);
			}
		}

		public void DrawCircleLine(Vector2 start, Vector2 end, int offset)
		{
			LDrawTool.DrawLine(start, end, offset, this.DrawCircleRadius);
		}

		public void EndLine(UnityAction callback)
		{
			Singleton<DrawCamverCtrl>.Instance.DrawEnd();
			if (callback != null)
			{
				callback();
			}
			// Clearing the anchor makes the next BeginLine call DrawBegin and start a fresh
			// stroke.
			this.posStack.Clear();
		}

		private void DrawCircleRadius(int x, int y)
		{
			this.DrawCircleRadius(new Vector2(x, y));
		}

		private void DrawCircleRadius(Vector3 pos)
		{
			Singleton<DrawCamverCtrl>.Instance.Draw(pos);
		}
	}
}
