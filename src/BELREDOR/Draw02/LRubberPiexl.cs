/*
 * Eraser. It takes the same spline-and-stamp path as the paint brush but writes Color32(0,0,0,0)
 * at the brush size, so the touched pixels get zero alpha.
 */
using BELREDOR.Draw;
using UnityEngine;

namespace BELREDOR.Draw02
{
    public class LRubberPiexl : BrushBase
    {
        LDrawPiexlRect drawRect;
        public LRubberPiexl(LDrawPiexlRect drawRect)
        {
            this.drawRect = drawRect;
        }

        public override void Draw(BrushContext brushContext)
        {
            if (LBrushTools.RemoveSamePoint(brushContext))
            {
                LBrushTools.AddPointList(brushContext);//样条插值
                LBrushTools.DrawMash(brushContext, delegate (Point point)
                {
                    drawRect.Draw(point, new Color32(0, 0, 0, 0), LDrawParameter.LBrushSize);//传入画点的方法，这个方法由具体的画板类来实现
                });
                drawRect.Apply();
            }
        }
    }
}
