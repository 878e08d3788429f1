/*
 * Opens and closes its asset group by turning one panel object on or off.
 */
using UnityEngine;

public class PanelGroup : AssetGroupBase
{
    public GameObject panel;
    public override void OpenUI()
    {
        panel.SetActive(true);
    }

    public override void CloseUI()
    {
        panel.SetActive(false);
    }


}
