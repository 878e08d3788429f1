/*
 * Shows the selected texture and stays clickable when Active. When De_Active, it swaps to the
 * unselected texture and stops taking clicks.
 */
using UnityEngine;
using UnityEngine.UI;
namespace BELREDOR.UI
{
  public class LClipperAddNooseButtom : LButtom
  {
    [SerializeField]
    private Texture selecTexture;
    [SerializeField]
    private Texture noSelecTexture;
    [SerializeField]
    private RawImage rawImage;

    public override void Active()
    {
      this.isActive = true;
      this.rawImage.texture = this.selecTexture;
      this.interactable = true;
    }

    public override void De_Active()
    {
      this.isActive = false;
      this.rawImage.texture = this.noSelecTexture;
      this.interactable = false;
    }
  }
}
