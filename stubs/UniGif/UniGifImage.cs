// Stand-in for UniGif's UniGifImage: loads a GIF over HTTP(S) or file:// and, while enabled,
// shows its first frame (decoded with ImageSharp) in the RawImage beside it. It does not animate.
using System;
using System.IO;
using System.Threading.Tasks;
using BestHTTP;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.PixelFormats;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class UniGifImage : MonoBehaviour
{
    private Texture2D m_Frame;
    private int m_Load;

    public void SetGifFromUrl(string url)
    {
        m_Frame = null;
        int load = ++m_Load;
        Task.Run(async () =>
        {
            try
            {
                var uri = new Uri(url);
                byte[] bytes = uri.IsFile ? await File.ReadAllBytesAsync(uri.LocalPath) : await HttpTransport.Client.GetByteArrayAsync(uri);
                Image<Rgba32> image = SixLabors.ImageSharp.Image.Load<Rgba32>(bytes, new GifDecoder());
                EngineLoop.Post(() =>
                {
                    if (load == m_Load && this != null)
                    {
                        var frame = new Texture2D(image.Width, image.Height);
                        frame.FromImage(image);
                        frame.name = Path.GetFileName(uri.LocalPath);
                        m_Frame = frame;
                    }
                    image.Dispose();
                });
            }
            catch (Exception ex)
            {
                EngineLoop.Post(() => Debug.LogError("UniGif: cannot load " + url + ": " + ex.Message));
            }
        });
    }

    private void Update()
    {
        RawImage target = GetComponent<RawImage>();
        if (m_Frame != null && target != null && target.texture != m_Frame)
        {
            target.texture = m_Frame;
        }
    }
}
