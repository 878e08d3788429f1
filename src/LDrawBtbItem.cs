/*
 * Toolbar button for one draw mode. SetActive shows the selected texture, switches LBaseDraw to
 * this button's mode and tints the color preview; DesActive shows the unselected texture. The
 * Rubber button keeps its own preview tint.
 */
using UnityEngine;
using UnityEngine.UI;
using BELREDOR.Graffiti;
using BELREDOR.Draw02;
public class LDrawBtbItem : MonoBehaviour
{
    [SerializeField]
    private LDrawModeEnum type;
    [SerializeField]
    private Texture selecTexture;
    [SerializeField]
    private Texture notSelectTexture;
    [SerializeField]
    private RawImage selectRawImage;
    [SerializeField]
    private RawImage colorRawImage;

    public void SetActive()
    {
        selectRawImage.texture = selecTexture;
        // Resizes the image to the texture now shown, so both states display at their own native
        // size.
        selectRawImage.SetNativeSize();
        LBaseDraw.Instance.drawMode = type;

        SetColor();
    }
    public void DesActive()
    {
        selectRawImage.texture = notSelectTexture;
        selectRawImage.SetNativeSize();
    }

    public void SetColor()
    {
        if (type != LDrawModeEnum.Rubber)
        {
            //设置颜色的值
            colorRawImage.color = LBaseDraw.Instance.drawColor;
        }
    }
}
