using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Opens the scenes that work over the editor's Main scene: the drawing scene, and the cutting
/// scene for an uploaded photo (asstModel), whose cut-out goes back to the user's photos.
/// </summary>
public class LMainSceenManage : Singleton<LMainSceenManage>
{
    public AssetModel asstModel;

    public bool GraffitiLoad { get; private set; }

    public void Graffiti()
    {
        GraffitiLoad = true;
        OMScenesManager.LoadScene(EnumSceneType.Graffiti, LoadSceneMode.Additive);
    }

    public void ClipperAddNoose(AssetModel model)
    {
        asstModel = model;
        OMScenesManager.LoadScene(EnumSceneType.Cutting, LoadSceneMode.Additive);
    }

    /// <summary>
    /// Leaves the cutting scene for Main; a saved cut-out is uploaded into the user's photos.
    /// </summary>
    public void ClipperAddNooseRecoveryTwoSceen(bool isSave, Texture2D texture)
    {
        SceneManager.UnloadSceneAsync(EnumSceneType.Cutting.ToString());
        asstModel = null;
        if (isSave)
        {
            FindObjectOfType<PersonalMyPhotosPanle>().AddItem(texture, 0);
        }
    }
}
