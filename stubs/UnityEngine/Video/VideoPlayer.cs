// Stand-in for UnityEngine.Video.VideoPlayer: a plain state holder that decodes nothing. Prepare
// finishes at the start of the next frame (prepareCompleted); the frame count is unknown (0) and
// the frame rate a nominal 30. While playing, time follows the unscaled clock; it has no texture.
namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip,
        Url
    }

    public enum VideoAudioOutputMode
    {
        None,
        AudioSource
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        [SerializeField] private string m_Url = "";
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_Looping;
        private bool m_Preparing;
        private bool m_Playing;
        private double m_Time;
        private float m_Since;

        public event EventHandler prepareCompleted;

        public VideoSource source { get; set; }

        public string url
        {
            get => m_Url;
            set
            {
                Stop();
                m_Url = value;
            }
        }

        public bool playOnAwake
        {
            get => m_PlayOnAwake;
            set => m_PlayOnAwake = value;
        }

        public bool isLooping
        {
            get => m_Looping;
            set => m_Looping = value;
        }

        public VideoAudioOutputMode audioOutputMode { get; set; }

        public ushort controlledAudioTrackCount { get; set; }

        public bool isPrepared { get; private set; }

        public bool isPlaying => m_Playing;

        public Texture texture => null;

        public ulong frameCount => 0;

        public float frameRate => isPrepared ? 30f : 0f;

        public double time
        {
            get => m_Time + (m_Playing ? Time.unscaledTime - m_Since : 0f);
            set
            {
                m_Time = value;
                m_Since = Time.unscaledTime;
            }
        }

        /// <summary>
        /// Empty in this stub, so no audio is routed anywhere, unlike Unity, which sends the given
        /// audio track to that AudioSource.
        /// </summary>
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
        }

        public void Prepare()
        {
            if (isPrepared || m_Preparing)
            {
                return;
            }
            m_Preparing = true;
            Debug.Log("VideoPlayer prepares " + m_Url);
            EngineLoop.Post(() =>
            {
                if (!m_Preparing || !this)
                {
                    return;
                }
                m_Preparing = false;
                isPrepared = true;
                prepareCompleted?.Invoke(this);
            });
        }

        public void Play()
        {
            if (!m_Playing)
            {
                Prepare();
                m_Since = Time.unscaledTime;
                m_Playing = true;
            }
        }

        public void Pause()
        {
            m_Time = time;
            m_Playing = false;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Preparing = false;
            isPrepared = false;
            m_Time = 0;
        }

        private void OnEnable()
        {
            if (m_PlayOnAwake && !string.IsNullOrEmpty(m_Url))
            {
                Play();
            }
        }
    }
}
