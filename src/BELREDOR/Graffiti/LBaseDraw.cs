using BELREDOR.Draw02;
using BELREDOR.Misc;
using UnityEngine;

namespace BELREDOR.Graffiti
{
    /// <summary>
    /// The graffiti board: gives LDrawMono its pixel strokes on drawRect and switches them on; the
    /// mode buttons pick the brush (pen, eraser or fill) and the colour swatches the colour.
    /// </summary>
    public class LBaseDraw : Singleton<LBaseDraw>
    {
        [SerializeField]
        private LDrawMono drawMono;
        [SerializeField]
        private LDrawPiexlRect drawRect;
        private LDrawModeEnum mode;

        public Color drawColor = Color.black;

        /// <summary>Pencil draws with the pen: the pixel board has no pencil of its own.</summary>
        public LDrawModeEnum drawMode
        {
            get { return mode; }
            set
            {
                mode = value;
                drawMono.lineConfige.Brush = value == LDrawModeEnum.Rubber ? new LRubberPiexl(drawRect)
                    : value == LDrawModeEnum.FloodFill ? (BrushBase)new LFillPiexl(drawRect) : new LBrushPiexl(drawRect);
            }
        }

        private void Start()
        {
            drawMono.lineConfige = new PixelLineConfige(drawRect);
            drawMode = mode;
            SetColor(drawColor);
            drawMono.IsStartDraw = true;
        }

        public void SetColor(Color color)
        {
            drawColor = color;
            Draw.LDrawParameter.LBrushColor = color;
        }

        /// <summary>The board's save button: its picture is uploaded into the user's doodles.</summary>
        public void SaveBtnClick()
        {
            FindObjectOfType<PB.PersonalGradditiPanle>().AddItem(drawRect.Texture);
        }
    }
}
