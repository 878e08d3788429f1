/*
 * Prepares the clip screen. It points the line camera and every listed RawImage at the canvas's
 * shared render texture, and gives CutRawImage its own copy of the Android clip material. It also
 * loads the uploaded image into the target RawImage, scaled to fit the target's parent.
 */
using BELREDOR.Misc;
using BELREDOR.Net;
using BELREDOR.Net.Http;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
namespace BELREDOR.UI
{
  public class LClipperAddNooseInit : MonoBehaviour
  {
    [SerializeField]
    private LCanvasInit canvasInit;
    [SerializeField]
    private Camera lineCamera;
    [SerializeField]
    private List<RawImage> reaImage;
    public Texture2D t2d;
    [SerializeField]
    private RawImage TargetReaImage;
    [SerializeField]
    private RectTransform targetrecRectTransform;
    [SerializeField]
    private Material CLipperAndroid;
    public RawImage CutRawImage;
    [SerializeField]
    private Material CLipper;
    [SerializeField]
    private Material CLipperEditor;
    private Material material;

    private void Start()
    {
      this.lineCamera.targetTexture = this.canvasInit.ScreenRenderTexture;
      foreach (RawImage rawImage in this.reaImage)
        rawImage.texture = this.canvasInit.ScreenRenderTexture;
      this.loadTexture();
      // A new Material copies the asset, so changes made through CutRawImage leave the shared
      // material as it is.
      this.material = new Material(this.CLipperAndroid);
      this.CutRawImage.material = this.material;
    }

    private void loadTexture()
    {
      // The current asset must be a UserUploadModel, and its url is the image downloaded.
      UserUploadModel uploadModel = Singleton<LMainSceenManage>.Instance.asstModel as UserUploadModel;
      HttpHelper.LoadTexture(uploadModel.url, tex =>
      {
        RectTransform parent = this.targetrecRectTransform.parent as RectTransform;
        float height = tex.height;
        float width = tex.width;
        // A tall image is shrunk to the parent's height with its aspect kept, e.g. 1000x2000 in a
        // 500-high parent becomes 250x500; a wide image is shrunk to the parent's width likewise.
        if (tex.height > parent.rect.height)
        {
          height = parent.rect.height;
          width = (float) tex.width / tex.height * height;
        }
        else if (tex.width > parent.rect.width)
        {
          width = parent.rect.width;
          height = (float) tex.height / tex.width * width;
        }
        // The download is copied into an ARGB32 texture by JPG encode and decode, then resized in
        // place. An image that fits the parent keeps its own size.
        Texture2D tex2D = new Texture2D(tex.width, tex.height, TextureFormat.ARGB32, false);
        tex2D.LoadImage(tex.EncodeToJPG());
        tex2D.Apply();
        TextureScale.Bilinear(tex2D, (int) width, (int) height);
        this.TargetReaImage.texture = tex2D;
        // SetNativeSize makes the RawImage match the scaled pixel size, after which its anchored
        // position is reset to zero.
        this.TargetReaImage.SetNativeSize();
        this.targetrecRectTransform.anchoredPosition = Vector2.zero;
      }, err => Debug.LogWarning("图片加载失败！"), 0);
    }
  }
}
