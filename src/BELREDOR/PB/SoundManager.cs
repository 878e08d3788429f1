/*
 * Plays sound on four lazily created AudioSource channels: Background, Effect, EffectUI and
 * Record. Each channel lives as a child object of this persistent singleton. The channel sources
 * and the clip cache are static, so the static helpers act on whatever GetAudioSource has already
 * created. A keyed play request first looks in soundDic. On a miss, it loads the file from local
 * storage or downloads it first, caches the clip under its key and then plays it.
 * prepareDownloadList keeps one load per key in flight while others wait. EnableAudioSource pauses
 * the playing channels and later resumes them as a group.
 */
using MEC;
using BELREDOR.Courseware;
using BELREDOR.Misc;
using BELREDOR.Net.Http;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UniRx;
using System;
using System.IO;

namespace BELREDOR.PB
{
    public class SoundManager : Singleton<SoundManager>
    {
        /// <summary>
        /// Created on first use by GetAudioSource; until then the static helpers find null and do
        /// nothing.
        /// </summary>
        private static AudioSource bgAudioSource;
        private static AudioSource effectAudioSource;
        private static AudioSource effectUIAudioSource;
        private static AudioSource recordAudioSource;

        /// <summary>
        /// Holds the sources that EnableAudioSource(false) paused, so EnableAudioSource(true) can
        /// play them again; the list is only cleared by the next disable call.
        /// </summary>
        private List<AudioSource> audioSourceList = new List<AudioSource>();
        private AudioListener audioListener;

        #region UnityEngine

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }
        #endregion

        /// <summary>
        /// Adds the scene's AudioListener if missing and creates the Record channel ahead of use.
        /// </summary>
        public void Intial()
        {
            if (!audioListener)
            {
                audioListener = Instance.gameObject.AddComponent<AudioListener>();
            }

            GetAudioSource(SoundType.Record); 
        }

        /// <summary>
        /// With enable false, this pauses the background only while courseware is playing. It also
        /// pauses every playing channel from Effect through EffectUI, or through Record unless
        /// exceptRecordAudio is set. With enable true, it plays every source in the list.
        /// </summary>
        public void EnableAudioSource(bool enable, bool exceptRecordAudio = false)
        {
            if (enable)
            {
                for (int i = 0; i < audioSourceList.Count; i++)
                {
                    audioSourceList[i].Play();
                }
            }
            else
            {
                audioSourceList.Clear();
                AudioSource bkAudioSource = GetAudioSource(SoundType.Background);
                // 播放视频过程中，停止背景音乐播放
                if (bkAudioSource.isPlaying && CoursewareManager.CurrentIsPlay)
                {
                    bkAudioSource.Pause();
                    audioSourceList.Add(bkAudioSource);
                }

                // Adding one to the last wanted enum value gives the exclusive loop bound.
                int count = exceptRecordAudio ? (int)(SoundType.EffectUI + 1) : (int)(SoundType.Record + 1);
                for (int i = (int)SoundType.Effect; i < count; i++)
                {
                    // Record is read as it is: GetAudioSource would drop its clip.
                    AudioSource audioSource = (SoundType)i == SoundType.Record ? recordAudioSource : GetAudioSource((SoundType)i);
                    if (audioSource != null && audioSource.isPlaying)
                    {
                        audioSource.Pause();
                        audioSourceList.Add(audioSource);
                    }
                }
            }
        }

        public void StopAllPlayingSound()
        {
            // Goes through GetAudioSource, so every channel gets created; for Record that also
            // clears its clip, after which Operate will not act on it.
            for (int i = 0; i < (int)(SoundType.Record + 1); i++)
            {
                AudioSource audioSource = GetAudioSource((SoundType)i);
                if (audioSource.isPlaying)
                {
                    audioSource.Stop();
                }
            }
        }

        /// <summary>
        /// A channel that has not been created counts as not playing.
        /// </summary>
        public static bool IsPlaying(SoundType soundType)
        {
            AudioSource audioSource = null;
            switch (soundType)
            {
                case SoundType.Background:
                    audioSource = bgAudioSource;
                    break;
                case SoundType.Effect:
                    audioSource = effectAudioSource;
                    break;
                case SoundType.EffectUI:
                    audioSource = effectUIAudioSource;
                    break;
                case SoundType.Record:
                    audioSource = recordAudioSource;
                    break;
                default:
                    break;
            }

            return audioSource == null ? false : audioSource.isPlaying;
        }

        // 重新播放
        public static void UnPauseSound(SoundType soundType)
        {
            Operate(soundType, 2);
        }

        /// <summary>
        /// The position is reset to 0 before the clip is swapped, so the new clip starts from its
        /// beginning. A null clip is assigned but not played, because Operate requires a clip.
        /// </summary>
        public static void PlaySound(SoundType soundType, AudioClip clip)
        {
            AudioSource audioSource = Instance.GetAudioSource(soundType);
            if (audioSource != null)
            {
                if (audioSource.clip != null)
                {
                    audioSource.time = 0f;
                }
                audioSource.clip = clip;

                Operate(soundType, 1);
            }
        }

        public static void PauseSound(SoundType soundType)
        {
            Operate(soundType, 0);
        }

        public static void StopSound(SoundType soundType)
        {
            Operate(soundType, -1);
        }

        /// <summary>
        /// operate codes: -1 stop, 0 pause, 1 play, 2 unpause. Any other value, a channel not yet
        /// created, or a channel with no clip makes this a no-op.
        /// </summary>
        private static void Operate(SoundType soundType, int operate)
        {
            AudioSource audioSource = null;
            switch (soundType)
            {
                case SoundType.Background:
                    audioSource = bgAudioSource;
                    break;
                case SoundType.Effect:
                    audioSource = effectAudioSource;
                    break;
                case SoundType.EffectUI:
                    audioSource = effectUIAudioSource;
                    break;
                case SoundType.Record:
                    audioSource = recordAudioSource;
                    break;
                default:
                    break;
            }

            if (audioSource != null && audioSource.clip != null)
            {
                switch (operate)
                {
                    case -1:
                        audioSource.Stop();
                        break;
                    case 0:
                        audioSource.Pause();
                        break;
                    case 1:
                        audioSource.Play();
                        break;
                    case 2:
                        audioSource.UnPause();
                        break;
                    default:
                        break;
                }

                audioSource = null;
            }
        }

        /// <summary>
        /// There is no Record case, so Record volume is left as created.
        /// </summary>
        public static void SetVolume(SoundType soundType, float volume)
        {
            switch (soundType)
            {
                case SoundType.Background:
                    if (bgAudioSource != null)
                    {
                        bgAudioSource.volume = volume;
                    }
                    break;
                case SoundType.Effect:
                    if (effectAudioSource != null)
                    {
                        effectAudioSource.volume = volume;
                    }
                    break;
                case SoundType.EffectUI:
                    if (effectUIAudioSource != null)
                    {
                        effectUIAudioSource.volume = volume;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns the volume as a truncated percentage, for example 0.5 gives 50 and 0.289 gives
        /// 28; Record or an uncreated channel gives 0.
        /// </summary>
        public static int GetVolume(SoundType soundType)
        {
            float volume = 0;
            switch (soundType)
            {
                case SoundType.Background:
                    if (bgAudioSource != null)
                    {
                        volume = bgAudioSource.volume;
                    }
                    break;
                case SoundType.Effect:
                    if (effectAudioSource != null)
                    {
                        volume = effectAudioSource.volume;
                    }
                    break;
                case SoundType.EffectUI:
                    if (effectUIAudioSource != null)
                    {
                        volume = effectUIAudioSource.volume;
                    }
                    break;
                default:
                    break;
            }
            return (int)(volume * 100);
        }

        /// <summary>
        /// Record and uncreated channels report 0.
        /// </summary>
        public static float Time(SoundType soundType)
        {
            switch (soundType)
            {
                case SoundType.Background:
                    if (bgAudioSource != null)
                    {
                        return bgAudioSource.time;
                    }
                    break;
                case SoundType.Effect:
                    if (effectAudioSource != null)
                    {
                        return effectAudioSource.time;
                    }
                    break;
                case SoundType.EffectUI:
                    if (effectUIAudioSource != null)
                    {
                        return effectUIAudioSource.time;
                    }
                    break;
            }

            return 0;
        }

        public static void SetTime(SoundType soundType, float time)
        {
            AudioSource audioSource = null;
            switch (soundType)
            {
                case SoundType.Background:
                    if (bgAudioSource != null)
                    {
                        audioSource = bgAudioSource;
                    }
                    break;
                case SoundType.Effect:
                    if (effectAudioSource != null)
                    {
                        audioSource = effectAudioSource;
                    }
                    break;
                case SoundType.EffectUI:
                    if (effectUIAudioSource != null)
                    {
                        audioSource = effectUIAudioSource;
                    }
                    break;
            }

            // Negative times are ignored, as are Record and uncreated channels.
            if (audioSource != null && time >= 0)
            {
                audioSource.time = time;
                audioSource = null;
            }
        }

        /// <summary>
        /// Returns an empty string unless the channel is playing. For a clip loaded here, the name
        /// is its key, so a key like 2-17 yields 17.
        /// </summary>
        public static string AudioClipName(SoundType soundType)
        {
            string clipName = string.Empty;
            AudioSource audioSource = Instance.GetAudioSource(soundType);
            if (audioSource != null && audioSource.isPlaying)
            {
                clipName = audioSource.clip.name;
                clipName = clipName.Substring(2);
            }
            return clipName;
        }

        /// <summary>
        /// Gives 0 when the channel or its clip is missing, and always for Record.
        /// </summary>
        public static float Length(SoundType soundType)
        {
            AudioClip clip = null;
            switch (soundType)
            {
                case SoundType.Background:
                    if (bgAudioSource != null && bgAudioSource.clip != null)
                    {
                        clip = bgAudioSource.clip;
                    }
                    break;
                case SoundType.Effect:
                    if (effectAudioSource != null && effectAudioSource.clip != null)
                    {
                        clip = effectAudioSource.clip;
                    }
                    break;
                case SoundType.EffectUI:
                    if (effectUIAudioSource != null && effectUIAudioSource.clip != null)
                    {
                        clip = effectUIAudioSource.clip;
                    }
                    break;
            }

            return clip != null ? clip.length : 0f;
        }

        /// <summary>
        /// 获取AudioSource用于播放声音
        /// </summary>
        /// <param name="soundType"></param>
        /// <returns></returns>
        public AudioSource GetAudioSource(SoundType soundType)
        {
            // The listener is added here as well, so any sound played without Intial still has a
            // listener.
            if (!audioListener)
            {
                audioListener = Instance.gameObject.AddComponent<AudioListener>();
            }

            switch (soundType)
            {
                case SoundType.Background:
                    if (bgAudioSource == null)
                    {
                        // Background is created at half volume and looping.
                        bgAudioSource = CreateAudioSource(soundType.ToString());
                        bgAudioSource.playOnAwake = false;
                        bgAudioSource.volume = 0.5f;
                        bgAudioSource.loop = true;
                    }

                    return bgAudioSource;

                case SoundType.Effect:
                    if (effectAudioSource == null)
                    {
                        effectAudioSource = CreateAudioSource(soundType.ToString());
                        effectAudioSource.playOnAwake = false;
                        effectAudioSource.loop = true;
                    }

                    return effectAudioSource;

                case SoundType.EffectUI:
                    if (effectUIAudioSource == null)
                    {
                        effectUIAudioSource = CreateAudioSource(soundType.ToString());
                        effectUIAudioSource.playOnAwake = false;
                        effectUIAudioSource.loop = false;
                    }

                    return effectUIAudioSource;

                case SoundType.Record:
                    if (recordAudioSource == null)
                    {
                        recordAudioSource = CreateAudioSource(soundType.ToString());
                        recordAudioSource.playOnAwake = false;
                        recordAudioSource.loop = false;
                    }

                    // Every request for Record clears its clip and looping, so callers get an
                    // empty channel; EnableAudioSource reads the field directly to avoid this.
                    recordAudioSource.clip = null;
                    recordAudioSource.loop = false;

                    return recordAudioSource;

                default:
                    // 不存在该类型
                    return null;
            }
        }

        /// <summary>
        /// The new object is parented to this persistent object, so it survives scene loads with
        /// it.
        /// </summary>
        private AudioSource CreateAudioSource(string name)
        {
            var obj = new GameObject(name);
            obj.transform.SetParent(transform);
            return obj.AddComponent<AudioSource>();
            
        }
        
        /// <summary>
        /// The cache key joins the numeric sound type and id; type value 1 with id 7 gives 1-7. An
        /// empty URL plays nothing.
        /// </summary>
        public void PlaySound(SoundType soundType, int soundId, string soundUrl)
        {
            if (string.IsNullOrEmpty(soundUrl)) return;
            string soundKey = (int)soundType + "-" + soundId;
            PlaySound(soundType, soundKey, soundUrl);
        }

        public void PlaySound(SoundType soundType, int soundId, string soundUrl,int volume)
        {
            if (string.IsNullOrEmpty(soundUrl)) return;
            string soundKey = (int)soundType + "-" + soundId;
            PlaySound(soundType, soundKey, soundUrl, volume);
        }

        public void PlaySound(SoundType soundType, string soundKey, string soundUrl,int volume)
        {
            // volume is a percentage, for example 80 becomes 0.8. It is applied before the clip is
            // known, so it sticks even if loading fails; the channel's source is made first, so a
            // first play keeps it too.
            GetAudioSource(soundType);
            SetVolume(soundType, volume / 100f);
            PlaySound(soundType, soundKey, soundUrl);
        }
        /// <summary>
        /// This overload does not check the URL; an empty one reaches the download step only on a
        /// cache miss.
        /// </summary>
        public void PlaySound(SoundType soundType, string soundKey, string soundUrl)
        {
            AudioClipInfo clipInfo = new AudioClipInfo
            {
                soundType = soundType,
                key = soundKey,
                url = soundUrl
            };
            PlaySound(clipInfo);
        }

        /// <summary>
        /// Overwrites any clip already cached under the same type and id, so later plays of that
        /// key use it without loading.
        /// </summary>
        public void AddClip(SoundType soundType, int soundId,AudioClip clip)
        {
            string soundKey = (int)soundType + "-" + soundId;
            soundDic[soundKey] = clip;
        }

        /// <summary>
        /// Static, so cached clips are shared by all callers for the life of the app.
        /// </summary>
        private static Dictionary<string, AudioClip> soundDic = new Dictionary<string, AudioClip>();
        /// <summary>
        /// A cached clip plays at once. Otherwise the play happens when the load coroutine calls
        /// back, and a failed load is only logged.
        /// </summary>
        private void PlaySound(AudioClipInfo audioClipInfo)
        {
            if (soundDic.ContainsKey(audioClipInfo.key))
            {
                PlaySound(audioClipInfo.soundType, soundDic[audioClipInfo.key]);
            }
            else
            {
                Timing.RunCoroutine(MECLoadAudioClip(audioClipInfo.soundType, audioClipInfo.key, audioClipInfo.url, clip =>
                {
                    PlaySound(audioClipInfo.soundType, clip);
                }, error =>
                {
                    Debug.LogError("播放音效错误：" + error);
                }));
            }
        }

        /// <summary>
        /// Keys whose load is in progress; a key is removed when its local load finishes or its
        /// download fails.
        /// </summary>
        static List<string> prepareDownloadList;
        public IEnumerator<float> MECLoadAudioClip(SoundType soundType,string soundKey, string soundUrl, UnityAction<AudioClip> callback, UnityAction<string> errorCallback)
        {
            if (!string.IsNullOrEmpty(soundKey))
            {
                if (prepareDownloadList == null) prepareDownloadList = new List<string>();
                if (prepareDownloadList.Contains(soundKey))
                {
                    // A second request for the same key waits frame by frame until the first load
                    // removes the key. It then uses the cached clip or reports failure.
                    while (prepareDownloadList.Contains(soundKey)) { yield return 0f; }
                    if (soundDic.ContainsKey(soundKey))
                    {
                        callback(soundDic[soundKey]);
                    }
                    else
                    {
                        errorCallback("下载失败");
                    }
                    yield break;
                }
                else
                {
                    prepareDownloadList.Add(soundKey);
                }

                string dir = string.Empty;
                switch (soundType)
                {
                    case SoundType.Background:
                    case SoundType.Effect:
                    case SoundType.EffectUI:
                        dir = Config.MusicDirectory;
                        break;
                    case SoundType.Record:
                        dir = Config.SoundDirectory;
                        break;
                    default:
                        break;
                }

                // Every type is stored with an .mp3 name, even Record, which is later decoded as
                // WAV.
                string localPath = dir + "/" + soundKey + ".mp3";

                if (File.Exists(localPath))
                {
                    Timing.RunCoroutine(MECLoadLocalAudioClip(soundType, soundKey, localPath, callback, errorCallback));
                }
                else
                {
                    // A file already on disk skips the download; otherwise the file is saved to
                    // localPath and then loaded from there.
                    HttpHelper.DownloadFleAsObservable(soundUrl, localPath).Subscribe(_ =>
                    {
                        if (soundType == SoundType.Record)
                        {
                            Timing.WaitUntilDone(MECLoadLocalAudioClip(soundType, soundKey, localPath, callback, errorCallback));
                        }
                        else
                        {
                            Timing.WaitUntilDone(MECLoadLocalAudioClip(soundType, soundKey, localPath, callback, errorCallback));
                        }
                    }, error =>
                    {
                        // The key is released on download failure so later requests can try again.
                        prepareDownloadList.Remove(soundKey);
                        errorCallback(error.Message);
                    });
                }
            }
            else
            {
                Debug.LogWarning("音效文件不存在");
                // Only this branch checks errorCallback for null.
                if (errorCallback != null)
                {
                    errorCallback("音效文件不存在");
                }
            }
        }

        private IEnumerator<float> MECLoadLocalAudioClip(SoundType soundType, string soundKey, string path, UnityAction<AudioClip> callback, UnityAction<string> error)
        {
            string url = string.Empty;
            AudioType audioType = AudioType.WAV;
            // Local files are read through UnityWebRequest with a file URL; Record is decoded as
            // WAV and all other types as MPEG.
            url = "file://" + path;
            if (soundType == SoundType.Record)
            {
                audioType = AudioType.WAV;
            }
            else
            {
                audioType = AudioType.MPEG;
            }

            UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(url, audioType);
            yield return Timing.WaitUntilDone(request.SendWebRequest());
            // The key is released whether or not the load worked, which lets any waiting requests
            // continue.
            prepareDownloadList.Remove(soundKey);
            if (request.isDone && string.IsNullOrEmpty(request.error))
            {
                AudioClip clip = DownloadHandlerAudioClip.GetContent(request);
                // Naming the clip after its key is what AudioClipName relies on.
                clip.name = soundKey;
                soundDic.Add(soundKey, clip);
                callback(clip);
            }
            else
            {
                Debug.LogError("加载clip 错误：" + request.error);
                // A file that fails to decode is deleted, so the next request downloads it again.
                DeleteLocalAudioClip(path);
                error(request.error);
            }
        }

        /// <summary>
        /// Returns true only when a file existed and was deleted.
        /// </summary>
        private static bool DeleteLocalAudioClip(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
                return true;
            }
            return false;
        }

        private static bool UnloadAudioClip()
        {
            // Once the cache reaches a tenth of ConstValues.ElementCount, using integer division,
            // every cached clip's audio data is unloaded and the cache is emptied. Later plays
            // then load their clips again.
            if (soundDic.Count >= ConstValues.ElementCount / 10)
            {
                foreach (var item in soundDic.Values)
                {
                    item.UnloadAudioData();
                }

                soundDic.Clear();
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
