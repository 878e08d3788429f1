// Stand-in for UnityEngine's audio: AudioSource, AudioClip, AudioListener and AudioType. Nothing
// sounds: a source keeps its settings and a play position that follows the unscaled clock, so
// isPlaying is true after Play until Stop or Pause or, for a clip of known length that does not
// loop, until that time has passed. A clip's length comes from its WAV or MP3 headers.
using System;

namespace UnityEngine
{
    public enum AudioType
    {
        MPEG = 13,
        WAV = 20
    }

    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }

        public int frequency { get; private set; }

        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>
        /// Does nothing in this stub and always reports success; Unity frees the clip's sample
        /// data.
        /// </summary>
        public bool UnloadAudioData() => true;

        /// <summary>A clip of WAV or MP3 bytes, whatever the type asked for; its length is 0 when no header can be read.</summary>
        internal static AudioClip FromBytes(byte[] data)
        {
            var clip = new AudioClip();
            if (!clip.ReadWav(data))
            {
                clip.ReadMp3(data);
            }
            return clip;
        }

        private bool ReadWav(byte[] d)
        {
            if (d.Length < 12 || Tag(d, 0) != "RIFF" || Tag(d, 8) != "WAVE")
            {
                return false;
            }
            int blockAlign = 0;
            for (int i = 12, size; i + 8 <= d.Length && (size = BitConverter.ToInt32(d, i + 4)) >= 0; i += 8 + size + (size & 1))
            {
                if (Tag(d, i) == "fmt " && i + 24 <= d.Length)
                {
                    frequency = BitConverter.ToInt32(d, i + 12);
                    blockAlign = BitConverter.ToInt16(d, i + 20);
                }
                else if (Tag(d, i) == "data" && blockAlign > 0)
                {
                    samples = Math.Min(size, d.Length - i - 8) / blockAlign;
                    return true;
                }
            }
            return false;
        }

        private static string Tag(byte[] d, int i) => System.Text.Encoding.ASCII.GetString(d, i, 4);

        private static readonly int[] s_Mpeg1Rates = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        private static readonly int[] s_Mpeg2Rates = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };
        private static readonly int[] s_SampleRates = { 44100, 48000, 32000 };

        /// <summary>Counts the MPEG layer III frames after an ID3v2 tag.</summary>
        private void ReadMp3(byte[] d)
        {
            int i = d.Length >= 10 && d[0] == 'I' && d[1] == 'D' && d[2] == '3'
                ? 10 + (d[6] << 21 | d[7] << 14 | d[8] << 7 | d[9])
                : 0;
            for (; i + 4 <= d.Length; i++)
            {
                int version = (d[i + 1] >> 3) & 3, rateIndex = d[i + 2] >> 4, srIndex = (d[i + 2] >> 2) & 3;
                if (d[i] != 0xFF || (d[i + 1] & 0xE0) != 0xE0 || version == 1 || ((d[i + 1] >> 1) & 3) != 1
                    || rateIndex == 0 || rateIndex == 15 || srIndex == 3)
                {
                    continue;
                }
                bool mpeg1 = version == 3;
                int rate = (mpeg1 ? s_Mpeg1Rates : s_Mpeg2Rates)[rateIndex] * 1000;
                int sampleRate = s_SampleRates[srIndex] >> (mpeg1 ? 0 : version == 2 ? 1 : 2);
                frequency = sampleRate;
                samples += mpeg1 ? 1152 : 576;
                i += (mpeg1 ? 144 : 72) * rate / sampleRate + ((d[i + 2] >> 1) & 1) - 1;
            }
        }
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_PlayOnAwake = true;
        private bool m_Playing;
        private bool m_Paused;
        /// <summary>The play position at m_Since.</summary>
        private float m_Position;
        private float m_Since;

        public AudioClip clip
        {
            get => m_Clip;
            set
            {
                Stop();
                m_Clip = value;
            }
        }

        public float volume
        {
            get => m_Volume;
            set => m_Volume = Mathf.Clamp01(value);
        }

        public bool loop
        {
            get => m_Loop;
            set => m_Loop = value;
        }

        public bool playOnAwake
        {
            get => m_PlayOnAwake;
            set => m_PlayOnAwake = value;
        }

        private float Length => m_Clip != null ? m_Clip.length : 0f;

        private bool Ended => !m_Loop && Length > 0f && Elapsed >= Length;

        private float Elapsed => m_Position + (m_Playing ? Time.unscaledTime - m_Since : 0f);

        public bool isPlaying => m_Playing && m_Clip != null && !Ended;

        public float time
        {
            get => Ended ? 0f : Length > 0f ? Elapsed % Length : Elapsed;
            set
            {
                m_Position = Mathf.Max(0f, value);
                m_Since = Time.unscaledTime;
            }
        }

        public void Play()
        {
            if (m_Clip == null)
            {
                return;
            }
            m_Position = isPlaying ? 0f : time;
            m_Since = Time.unscaledTime;
            m_Playing = true;
            m_Paused = false;
            // Unity writes nothing to the log on Play. This stub logs each call, and through Debug
            // the line also reaches Application.logMessageReceived.
            Debug.Log("AudioSource '" + name + "' plays '" + m_Clip.name + "'");
        }

        public void Pause()
        {
            if (isPlaying)
            {
                m_Position = time;
                m_Playing = false;
                m_Paused = true;
            }
        }

        public void UnPause()
        {
            if (m_Paused)
            {
                m_Since = Time.unscaledTime;
                m_Playing = true;
                m_Paused = false;
            }
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_Position = 0f;
        }

        private void OnEnable()
        {
            if (m_PlayOnAwake)
            {
                Play();
            }
        }

        private void OnDisable()
        {
            Stop();
        }
    }

    /// <summary>
    /// An empty behaviour here; Unity's AudioListener also has the static volume and pause
    /// properties.
    /// </summary>
    public sealed class AudioListener : Behaviour
    {
    }
}
