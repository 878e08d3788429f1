/*
 * Pixel paint brush. On each Draw it appends spline points between the latest inputs, stamps each
 * one into the draw rect with the current brush color and size, and then applies the rect once.
 */
using BELREDOR.Draw;
using UnityEngine;

namespace BELREDOR.Draw02
{
    public class LBrushPiexl : BrushBase
    {
        LDrawPiexlRect drawRect;
        public byte[] oldpixels;
        public LBrushPiexl(LDrawPiexlRect drawRect)
        {
            this.drawRect = drawRect;
        }
        public override void Draw(BrushContext brushContext)
        {
            // RemoveSamePoint returns false when it trimmed a repeated position, and that call
            // then draws nothing; the callback passed here is empty.
            if (LBrushTools.RemoveSamePoint(brushContext, () => { }))
            {
                LBrushTools.AddPointList(brushContext);//样条插值
                LBrushTools.DrawMash(brushContext, delegate (Point point)
                {
                    drawRect.Draw(point, LDrawParameter.LBrushColor, LDrawParameter.LBrushSize);//传入画点的方法，这个方法由具体的画板类来实现
                });
                drawRect.Apply();
            }
        }
    }
}
