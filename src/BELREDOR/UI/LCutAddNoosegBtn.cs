/*
 * Tab button for one clip tool. SetActive shows the selected look and opens the tool. De_Active
 * restores the plain look, closes the tool and hides the save buttons, and Save returns the tool's
 * result.
 */
using BELREDOR.PB;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace BELREDOR.UI
{
  public class LCutAddNoosegBtn : MonoBehaviour
  {
    [SerializeField]
    private Texture selecTexture;
    [SerializeField]
    private Texture noSelecTexture;
    [SerializeField]
    private RawImage rawImage;
    [SerializeField]
    private LCutAddNoose _cutOrNoose;
    [SerializeField]
    private List<Button> SaveShowButton;
    [SerializeField]
    private Color NotTextSelectColor;
    [SerializeField]
    private Color TextSelectColor;
    [SerializeField]
    private Text text;
    /// <summary>
    /// Makes ShowSaveBtn and HideSaveBtn toggle the SaveShowButton objects only when the state
    /// actually changes.
    /// </summary>
    private bool isShowSavebth;

    public void SetActive()
    {
      this.rawImage.texture = this.selecTexture;
      this.text.color = this.TextSelectColor;
      this._cutOrNoose.Open();
    }

    public void De_Active()
    {
      this.rawImage.texture = this.noSelecTexture;
      this.text.color = this.NotTextSelectColor;
      this._cutOrNoose.Close();
      // Hiding here means switching tools does not leave the old tool's save buttons visible.
      this.HideSaveBtn();
    }

    public Texture2D Save()
    {
      return this._cutOrNoose.Save();
    }

    public void ShowSaveBtn()
    {
      if (this.isShowSavebth)
        return;
      this.isShowSavebth = true;
      for (int index = 0; index < this.SaveShowButton.Count; ++index)
        this.SaveShowButton[index].gameObject.SetActive(true);
    }

    public void HideSaveBtn()
    {
      if (!this.isShowSavebth)
        return;
      this.isShowSavebth = false;
      for (int index = 0; index < this.SaveShowButton.Count; ++index)
        this.SaveShowButton[index].gameObject.SetActive(false);
    }
  }
}
