// Stand-in for UniGif's UniGifImage: loads a GIF over HTTP(S) or file:// and, while enabled,
// shows its first frame (decoded with ImageSharp) in the RawImage beside it. It does not animate.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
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
        HttpTransport.Fetch(url, reply =>
        {
            var frame = new Texture2D(2, 2);
            if (reply.Failure != null || reply.Code >= 400 || !frame.LoadImage(reply.Data))
            {
                Debug.LogError("UniGif: cannot load " + url + ": " + (reply.Failure ?? reply.Code + " " + reply.Reason));
                return;
            }
            if (load == m_Load && this != null)
            {
                frame.name = Path.GetFileName(new Uri(url).LocalPath);
                m_Frame = frame;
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
