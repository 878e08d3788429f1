/*
 * Button handler that opens the graffiti scene through LMainSceenManage, and does nothing while
 * its GraffitiLoad flag reports the scene already loaded.
 */
using BELREDOR.Misc;
using BELREDOR.PictureBooks;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MattingScene : MonoBehaviour
{
    public bool SceneOpened
    {
        get
        {
            return Singleton<LMainSceenManage>.Instance.GraffitiLoad;
        }
    }
    public void OnMattingBtnClick()
    {
        if (SceneOpened)
        {
            return;
        }
        OpenScene();
    }

    public void OpenScene()
    {
        Singleton<LMainSceenManage>.Instance.Graffiti();
    }
}
