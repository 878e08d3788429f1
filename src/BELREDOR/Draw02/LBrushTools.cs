/*
 * Static helpers shared by the brushes. RemoveSamePoint trims repeated inputs. AddPointList looks
 * at up to the last four inputs and appends one Catmull-Rom segment to context.Points. The Set
 * methods overwrite one property on every interpolated point, and DrawMash feeds each point to a
 * draw action and then returns them to the pool. The interpolation state lives in static fields,
 * so only one AddPointList call may run at a time across all contexts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System;

namespace BELREDOR.Draw02
{
    public class LBrushTools
    {


        /// <summary>
        /// 去除了重复的点
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool RemoveSamePoint(BrushContext context, Action mouseUp = null)
        {
            // True means nothing was removed. For inputs A, B, B the last B is dropped and false
            // is returned.
            bool noneRemoved = true;
            while (context.InputPoints.Count > 1 && context.InputPoints.Last.Value.Position == context.InputPoints.Last.Previous.Value.Position)
            {
                context.RemoveLastInput();
                noneRemoved = false;
                // Runs once per removed duplicate, so for A, B, B, B on the last point it runs
                // twice.
                if (context.IsLastPoit && mouseUp != null)
                {
                    mouseUp();
                }
            }
            return noneRemoved;
        }

        #region 笔刷插值为各种笔刷的
        /// <summary>
        /// P4 is the newest input and P1 the oldest of the four; any of them is null when there are
        /// fewer inputs.
        /// </summary>
        static LinkedListNode<Point> P1, P2, P3, P4;
        static int numberOfBasePoints;
        static float diffX, diffY, maxD, step;
        static Vector2 diff;
        static float t0, t1, t2, t3;

        /// <summary>
        /// Works on InputPoints rather than Points, so a scale set here feeds into the interpolated
        /// Scale values.
        /// </summary>
        public static void ChangePointSacle(BrushContext context, float scale)
        {
            context.ChangeAllNode(delegate (Point point)
            {
                point.Scale = scale;
            }, context.InputPoints);
        }


        /// <summary>
        /// The case chosen depends on how many inputs SetupBrushPoints found; with no inputs
        /// nothing is added.
        /// </summary>
        public static void AddPointList(BrushContext context)//样条插值
        {
            SetupBrushPoints(context);
            switch (numberOfBasePoints)
            {
                case 0:
                    break;
                case 1:
                    HandleOnePoint(context);
                    break;
                case 2:
                    HandleTwoPoints(context);
                    break;
                case 3:
                    HandleThreePoints(context);
                    break;
                case 4:
                    HandleFourPoints(context);
                    break;
            }
        }

        private static void HandleOnePoint(BrushContext context)
        {
            AddInputCloneToPointsEnd(P4, context);
        }

        /// <summary>
        /// Only cloned input points get IsLast set here; interpolated points do not.
        /// </summary>
        private static void AddInputCloneToPointsEnd(LinkedListNode<Point> point, BrushContext context)
        {
            var p = PointPools.GetPointNode();
            p.Value.CopyFrom(point.Value);
            p.Value.IsLast = context.IsLastPoit;
            context.Points.AddLast(p);
        }

        private static void HandleTwoPoints(BrushContext context)
        {
            AddInputCloneToPointsEnd(P3, context);

            // About one interpolated point per 3 units of distance. From (0,0) to (30,0): maxD is
            // 10 and step is 0.1, so t runs 0.1, 0.2, … and gives about 9 points between the two
            // cloned ends. Below 3 units the step exceeds 1 and no point is added.
            diff = P4.Value.Position - P3.Value.Position;
            maxD = Vector2.Distance(diff, Vector2.zero) / 3;
            step = 1.0f / maxD;
            for (float t = step; t < 1.0f; t += step)
            {
                // Repeating each end as its own outer neighbour keeps the curve running from P3 at
                // t=0 to P4 at t=1.
                AddInterpolatedPoint(P3.Value, P3.Value, P4.Value, P4.Value, t, context);
            }
            AddInputCloneToPointsEnd(P4, context);
        }

        private static void HandleThreePoints(BrushContext context)
        {
            // Draws the segment from P2 to P3, with P2 repeated as its own predecessor and P4 used
            // as the following control point; P4 itself is not cloned yet.
            AddInputCloneToPointsEnd(P2, context);


            diff = P3.Value.Position - P2.Value.Position;
            maxD = Vector2.Distance(diff, Vector2.zero) / 3;
            step = 1.0f / maxD;
            for (float t = step; t < 1.0f; t += step)
            {

                AddInterpolatedPoint(P2.Value, P2.Value, P3.Value, P4.Value, t, context);
            }
            AddInputCloneToPointsEnd(P3, context);
        }

        private static void HandleFourPoints(BrushContext context)
        {
            // Draws the segment one behind the newest input, from P2 to P3, with P1 and P4 shaping
            // the curve.
            AddInputCloneToPointsEnd(P2, context);


            diff = P3.Value.Position - P2.Value.Position;
            maxD = Vector2.Distance(diff, Vector2.zero) / 3;
            step = 1.0f / maxD;
            for (float t = step; t < 1.0f; t += step)
            {

                AddInterpolatedPoint(P1.Value, P2.Value, P3.Value, P4.Value, t, context);
            }
            AddInputCloneToPointsEnd(P3, context);
        }
        private static void AddInterpolatedPoint(Point _p0, Point _p1, Point _p2, Point _p3, float t, BrushContext brushLineContext)
        {
            // Catmull-Rom weights, which sum to 1 for any t. At t=0.5 they are -0.0625, 0.5625,
            // 0.5625 and -0.0625, giving the midpoint between _p1 and _p2, bent by the outer
            // points.
            t0 = ((-t + 2) * t - 1) * t * 0.5f;
            t1 = (((3 * t - 5) * t) * t + 2) * 0.5f;
            t2 = ((-3 * t + 4) * t + 1) * t * 0.5f;
            t3 = ((t - 1) * t) * t * 0.5f;

            LinkedListNode<Point> node = PointPools.GetPointNode();
            node.Value.Position.x = t0 * _p0.Position.x + t1 * _p1.Position.x + t2 * _p2.Position.x + t3 * _p3.Position.x;
            node.Value.Position.y = t0 * _p0.Position.y + t1 * _p1.Position.y + t2 * _p2.Position.y + t3 * _p3.Position.y;
            // Only Position and Scale are set on interpolated points; color, size and the other
            // fields are not set here.
            node.Value.Scale = t0 * _p0.Scale + t1 * _p1.Scale + t2 * _p2.Scale + t3 * _p3.Scale;
            brushLineContext.Points.AddLast(node);

        }
        private static void SetupBrushPoints(BrushContext context)
        {
            int basePoints = 4;
            // Cleared first so that nodes found on a previous call are not reused when there are
            // fewer inputs now.
            P4 = null;
            P3 = null;
            P2 = null;
            P1 = null;
            for (LinkedListNode<Point> point = context.InputPoints.Last; point != null && basePoints > 0; point = point.Previous)
            {
                // Walks back from the newest input. With 2 inputs, P4 and P3 are set, basePoints
                // ends at 2, and numberOfBasePoints becomes 2.
                int pointNumber = basePoints--;  //这里是先取值  再让本身--
                switch (pointNumber)  //取4个点
                {
                    case 4:
                        P4 = point;
                        break;
                    case 3:
                        P3 = point;
                        break;
                    case 2:
                        P2 = point;
                        break;
                    case 1:
                        P1 = point;
                        break;
                }
            }
            numberOfBasePoints = 4 - basePoints;
        }

        #endregion
        #region 改变点的属性


        /// <summary>
        /// These setters change Points, not InputPoints, so they must run after AddPointList and
        /// before DrawMash, which empties Points.
        /// </summary>
        public static void SetPointColor(BrushContext context, Color32 color)
        {
            context.ChangeAllNode(delegate (Point point)
            {
                point.MColor = color;
            }, context.Points);
        }

        public static void SetPointSize(BrushContext context, float size)
        {
            context.ChangeAllNode(delegate (Point point)
            {
                point.Size = size;
            }, context.Points);
        }

        public static void SetPointMaterial(BrushContext context, Material materail)
        {
            context.ChangeAllNode(delegate (Point point)
            {
                point.MMaterial = materail;
            }, context.Points);
        }

        public static void SetPointRotion(BrushContext context)
        {
            context.ChangeAllNode(delegate (Point point)
            {
                // Each point gets its own random rotation.
                point.Rotation = UnityEngine.Random.rotation;
            }, context.Points);
        }

        #endregion



        #region 设置Linerender属性及结尾操作


        public static void DrawMash(BrushContext context, Action<Point> drawAction)
        {
            // Draws from the newest point to the oldest. ResetPoints then returns every node to
            // the pool, so drawAction must not keep the Point it receives.
            LinkedListNode<Point> node = context.Points.Last;
            while (node != null)
            {
                if (drawAction != null)
                {
                    drawAction(node.Value);
                }
                node = node.Previous;
            }
            context.ResetPoints();
        }



        #endregion

    }
}
