/*
 * Switches the clip screen between two tools: the cut button at index 0 of btnList and the noose
 * button at index 1. Save, quit and save-button visibility go to whichever tool is active, and
 * leaving returns through LMainSceenManage.
 */
using BELREDOR.Misc;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace BELREDOR.UI
{
  public class ClipperAddNooseManage : MonoBehaviour
  {
    [SerializeField]
    private List<LCutAddNoosegBtn> btnList;
    /// <summary>
    /// Stays -1 until a tool is chosen; until then the save-button calls do nothing.
    /// </summary>
    private int currentActiveIndex = -1;

    public void CutBtnClick()
    {
      // Only a different, previously active tool is deactivated. Clicking the active tool again
      // just reactivates it.
      if (this.currentActiveIndex != -1 && this.currentActiveIndex != 0)
        this.btnList[this.currentActiveIndex].De_Active();
      this.currentActiveIndex = 0;
      this.btnList[this.currentActiveIndex].SetActive();
    }

    public void NooseBtnClick()
    {
      if (this.currentActiveIndex != -1 && this.currentActiveIndex != 1)
        this.btnList[this.currentActiveIndex].De_Active();
      this.currentActiveIndex = 1;
      this.btnList[this.currentActiveIndex].SetActive();
    }

    public void ShowSaveButton()
    {
      if (this.currentActiveIndex == -1)
        return;
      this.btnList[this.currentActiveIndex].ShowSaveBtn();
    }

    public void HideSaveButton()
    {
      if (this.currentActiveIndex == -1)
        return;
      this.btnList[this.currentActiveIndex].HideSaveBtn();
    }

    public void Quit()
    {
      Singleton<LMainSceenManage>.Instance.ClipperAddNooseRecoveryTwoSceen(false, null);
    }

    public void SaveBtnClick()
    {
      if (this.currentActiveIndex != -1)
      {
        // A tool whose Save returns null leaves the screen open. With no tool chosen, the screen
        // closes with no texture, as Quit does.
        Texture2D texture = this.btnList[this.currentActiveIndex].Save();
        if (texture != null)
          Singleton<LMainSceenManage>.Instance.ClipperAddNooseRecoveryTwoSceen(true, texture);
      }
      else
        Singleton<LMainSceenManage>.Instance.ClipperAddNooseRecoveryTwoSceen(false, null);
    }
  }
}
