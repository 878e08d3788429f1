/*
 * Holds the points of one stroke. InputPoints collects raw positions as they arrive, and Points
 * holds the interpolated points that a brush builds and then draws. AddPoint takes a pooled node
 * and stores either the world position or, for pixel configs, the UV from the config. BrushDraw
 * records whether this is the final point and hands the context to the brush taken from the
 * config. Cleared nodes go back to PointPools, so the lists hold their nodes only until they are
 * cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace BELREDOR.Draw02
{
    public class BrushContext
    {


        public LinkedList<Point> Points { get; private set; }
        public LinkedList<Point> InputPoints { get; private set; }

        /// <summary>
        /// Copied from the config once, in the constructor, so reassigning lineConfig.Brush later
        /// does not change this context's brush.
        /// </summary>
        BrushBase Brush;
        LineConfige Line_Config;

        /// <summary>
        /// Set by BrushDraw before each Draw call, so brushes can read whether the newest input
        /// ends the stroke.
        /// </summary>
        public bool IsLastPoit;
        /// <summary>
        /// Only the pixel branch of AddPoint writes this, so it stays false for non-pixel configs.
        /// </summary>
        public bool IsStartPoit;

        public BrushContext(LineConfige lineConfig)
        {
            Points = new LinkedList<Point>();
            InputPoints = new LinkedList<Point>();
            Brush = lineConfig.Brush;
            Line_Config = lineConfig;
        }

        public void ResetBrushContext()
        {
            Reset();
        }

        void Reset()
        {
            ClearPointList(Points);
            ClearPointList(InputPoints);
        }

        public void ResetPoints()
        {
            ClearPointList(Points);
        }

        void ClearPointList(LinkedList<Point> list)
        {
            // Each tail node is handed to the pool and then unlinked, until the list is empty; an
            // empty list is a no-op.
            while (list.Last != null)
            {
                PointPools.Enqueue(list.Last);
                list.RemoveLast();
            }
        }

        public void AddPoint(Vector2 worldPoint, bool isStart = false)
        {
            //从对象池里取得数据
            LinkedListNode<Point> node = PointPools.GetPointNode();
            // A config with Piexl set must be a PixelLineConfige, or the cast below throws.
            if (Line_Config.Piexl)
            {
                //进入像素操作
                Vector2 pos;
                PixelLineConfige piexlLineConfig = (PixelLineConfige)Line_Config;
                piexlLineConfig.GetUV(worldPoint, out pos);
                node.Value.Position = pos;
                // The start point also locks the fill area on its point. Any later pixel point
                // clears the flag, so it holds only while the stroke's first point is the newest
                // input.
                if (isStart)
                {
                    piexlLineConfig.LockAreaFill(node.Value);
                    IsStartPoit = isStart;
                }
                else
                {
                    IsStartPoit = false;
                }
            }
            else
            {
                node.Value.Position = worldPoint;
            }
            InputPoints.AddLast(node);
        }

        public void BrushDraw(bool islast)
        {
            IsLastPoit = islast;
            Brush.Draw(this);
        }

        public void RemoveLastInput()
        {
            // Does nothing on an empty list.
            if (InputPoints.Count > 0)
            {
                PointPools.Enqueue(InputPoints.Last);
                InputPoints.RemoveLast();
            }
        }

        /// <summary>
        /// 改变进来的所有点的属性
        /// </summary>
        /// <param name="action"></param>
        /// <param name="points"></param>
        public void ChangeAllNode(UnityAction<Point> action, LinkedList<Point> points)
        {
            // Walks from the tail to the head, so the action sees the points in reverse order of
            // arrival.
            for (LinkedListNode<Point> node = points.Last; node != null; node = node.Previous)
            {
                action(node.Value);
            }
        }

    }
}
