/*
 * Fill tool. It acts only while IsStartPoit is set, which is on the first pixel point of a stroke,
 * so later moves in the same stroke do nothing. With a single input, AddPointList yields just that
 * point, which is colored and passed to drawRect.Fill.
 */
using BELREDOR.Draw;

namespace BELREDOR.Draw02
{
    public class LFillPiexl : BrushBase
    {

        LDrawPiexlRect drawRect;

        public LFillPiexl(LDrawPiexlRect drawRect)
        {
            this.drawRect = drawRect;
        }
        public override void Draw(BrushContext brushContext)
        {

            if (brushContext.IsStartPoit)
            {
                if (LBrushTools.RemoveSamePoint(brushContext))
                {
                    LBrushTools.AddPointList(brushContext);//样条插值
                    LBrushTools.SetPointColor(brushContext, LDrawParameter.LBrushColor);//设置颜色
                    LBrushTools.DrawMash(brushContext, drawRect.Fill);//传入画点的方法，这个方法由具体的画板类来实现
                    drawRect.Apply();
                }
            }

        }
    }
}
