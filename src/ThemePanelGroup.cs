/*
 * Opens and closes its asset group by turning one panel on or off, and also holds a
 * YAssetFirstContent reference.
 */
using UnityEngine;
using BELREDOR.PictureBooks.UI;

public class ThemePanelGroup : AssetGroupBase {
    public GameObject panel;
    public YAssetFirstContent yAssetFirstContent;

    public override void OpenUI()
    {
        panel.SetActive(true);
    }

    public override void CloseUI()
    {
        panel.SetActive(false);
    }


}
