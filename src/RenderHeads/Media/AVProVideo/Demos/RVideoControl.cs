/*
 * Runs a video player dialogue. StartPlay creates the VideoPlayer and AudioSource on obj once and
 * wires the buttons and sliders, then Init prepares the URL and Prepared starts playback. A click
 * on the panel toggles the overlay controls and play or pause, while a click on the object named
 * mask closes the dialogue. Update hides the controls after 3.5 seconds without touches, reads the
 * duration once playback starts, and steps the position slider once per second. Pausing sets
 * Time.timeScale to 0, and playing or closing sets it back to 1, so scaled-time behaviour
 * elsewhere freezes while the video is paused.
 */
using DG.Tweening;
using BELREDOR.Dialogue;
using BELREDOR.PictureBooks.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

namespace RenderHeads.Media.AVProVideo.Demos
{

    public class RVideoControl : MonoBehaviour, IPointerClickHandler, IPointerUpHandler
    {
        public CanvasGroup canvasGroup;
        /// <summary>
        /// Seconds the overlay has been visible, counted in unscaled time so it still advances
        /// while timeScale is 0.
        /// </summary>
        private float shownTime = 0;
        /// <summary>视频UI状态</summary>
        private VideoUIState state = VideoUIState.enable;
        /// <summary>视频UI显示最长时间</summary>
        private float fadeDuration = 3.5f;

        /// <summary>
        /// 播放UI时自动关闭时间所依赖事件函数
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerClick(PointerEventData eventData)
        {
            // The name check comes first, so a click on the mask closes the player whatever the
            // overlay state.
            if (eventData.pointerCurrentRaycast.gameObject.name == "mask")
            {
                CloseVideoPanle();
                return;
            }
            // While hidden, a click only reveals the controls; while shown, it hides them and
            // toggles playback.
            if (state == VideoUIState.disable)
            {
                EnableVideoUI();
            }
            else
            {
                DisableVideoUI();
                if (!vPlayer.isPlaying)
                {
                    OnPlayBtnClick();
                }
                else
                {
                    OnPauseBtnClick();
                }
            }
        }

        private void EnableVideoUI()
        {
            // Killing the running fade keeps a fade-out and fade-in from fighting over the alpha.
            canvasGroup.DOKill();
            canvasGroup.DOFade(1, 0.2f);
            // Raycasts are blocked at once so the buttons work during the fade-in.
            canvasGroup.blocksRaycasts = true;
            state = VideoUIState.enable;
        }
        private void DisableVideoUI()
        {
            canvasGroup.DOKill();
            // Raycasts stay blocked until the fade-out completes, then clicks fall through to the
            // panel; resetting shownTime restarts the countdown for the next time the overlay is
            // shown.
            canvasGroup.DOFade(0, 1).onComplete = () => { canvasGroup.blocksRaycasts = false; };
            state = VideoUIState.disable;
            shownTime = 0;
        }

        private float scale;

        private void Start()
        {
            // The windowed size is a fraction of the screen width with a 1350:756 aspect; a
            // 2048-pixel-wide screen gives about 1350 by 756. That size is kept for leaving full
            // screen.
            float width = 0.6591797f * Screen.width;
            rect.sizeDelta = new Vector2(width, width / 1350 * 756);
            size = rect.sizeDelta;
            // The canvas scale factor converts screen pixels into canvas units for the full-screen
            // size.
            scale = DialogueManager.Instance.GetComponent<Canvas>().scaleFactor;
        }
        /// <summary>
        /// 放大缩小播放器
        /// </summary>
        public void SwitchFullScreen()
        {
            if (isFullScreen)
            {
                screenIcon.sprite = smallImg;
                rect.DOSizeDelta(size, 0.5f).SetUpdate(true);
                isFullScreen = false;
                mask.color = new Color(0, 0, 0, 0.6f);
                if (isShowIntroduce)
                {
                    introducePanle.SetActive(true);
                    // The second child is raised 178 units while the introduction panel shows and
                    // centred otherwise, matching StartPlay.
                    transform.GetChild(1).localPosition = Vector3.up * 178;
                }
            }
            else
            {
                screenIcon.sprite = bigImg;
                mask.color = Color.black;
                if (isShowIntroduce)
                {
                    introducePanle.SetActive(false);
                    transform.GetChild(1).localPosition = Vector3.zero;
                }
                // Full screen fills the screen width at a 16:9 height, divided by the canvas scale
                // because sizeDelta is in canvas units; with a 1920-pixel width and scale 1.5 the
                // size is 1280 by 720. SetUpdate(true) lets the tween run while timeScale is 0.
                rect.DOSizeDelta(new Vector2(Screen.width / scale, Screen.width / 16f * 9f / scale), 0.5f).SetUpdate(true);
                isFullScreen = true;
            }
        }
        /// <summary>
        /// 关闭视频播放器
        /// </summary>
        public void CloseVideoPanle()
        {
            DialogueManager.Instance.HideDialogue(EnumDialogue.ShowVideoDialogue);
            this.gameObject.SetActive(false);
            // Restores time, since pausing may have left timeScale at 0.
            Time.timeScale = 1;
        }

        public RectTransform rect;
        public Sprite bigImg;
        public Sprite smallImg;
        private bool isFullScreen = false;
        /// <summary>默认大小（非全屏）</summary>
        private Vector3 size;
        public RawImage mask;
        public GameObject introducePanle;
        public FilletImage image;
        public VideoPlayer vPlayer;
        public void StartPlay(string path, bool isShowIntroduce = false)
        {
            this.isShowIntroduce = isShowIntroduce;
            introducePanle.SetActive(isShowIntroduce);
            if (isShowIntroduce)
            {
                transform.GetChild(1).localPosition = Vector3.up * 178;
            }
            else
            {
                transform.GetChild(1).localPosition = Vector3.zero;
            }
            urlNetWork = path;
            // Components and listeners are created only on the first call; later calls reuse them
            // and only load the new URL.
            if (!isInit)
            {
                // The player and audio source are added to obj here and replace any vPlayer
                // assigned in the inspector.
                vPlayer = obj.AddComponent<VideoPlayer>();
                source = obj.AddComponent<AudioSource>();
                vPlayer.playOnAwake = false;
                source.playOnAwake = false;
                source.Pause();
                // Replaces the windowed size with the rect's current size.
                size = rect.rect.size;
                image = obj.GetComponent<FilletImage>();
                btn_Play.onClick.AddListener(() => { OnPlayBtnClick(); });
                btn_Pause.onClick.AddListener(() => { OnPauseBtnClick(); });
                // The volume slider starts at the audio source's current volume.
                sliderSource.value = source.volume;
                sliderSource.onValueChanged.AddListener((float a) => { ChangeSource(sliderSource.value); });
                // Only a change the user makes seeks the video; the steps in Update do not notify.
                sliderVideo.onValueChanged.AddListener((float a) => { ChangeVideo(sliderVideo.value); });
                isInit = true;
            }
            Init(urlNetWork);
        }

        private string urlNetWork;
        public Button btn_Play;
        public Button btn_Pause;
        public Button btn_Share;
        public Image screenIcon;
        public Slider sliderVideo;
        public Slider sliderSource;
        public Text text_Time;
        public Text text_Count;
        public AudioSource source;
        private void Init(string url)
        {
            // Resets the counters and slider for the new URL, then prepares asynchronously;
            // Prepared starts playback when preparation completes.
            isVideo = true;
            isShow = true;
            time_Count = 0;
            time_Current = 0;
            sliderVideo.value = 0;
            vPlayer.source = VideoSource.Url;
            vPlayer.url = url;
            vPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource; ;
            vPlayer.SetTargetAudioSource(0, source);
            vPlayer.controlledAudioTrackCount = 1;
            vPlayer.isLooping = true;
            vPlayer.prepareCompleted += Prepared;
            vPlayer.Prepare();
        }
        public void ChangeSource(float value)
        {
            source.volume = value;
        }
        public void ChangeVideo(float value)
        {
            if (vPlayer.isPrepared)
            {
                // Slider values are seconds and are truncated before seeking, for example 42.7
                // seeks to 42 and shows 00:42; nothing happens before the player is prepared.
                vPlayer.time = (long)value;
                time = (float)vPlayer.time;
                minute = ((int)time) / 60;
                second = ((int)time) % 60;
                text_Time.text = string.Format("{0:D2}:{1:D2}", minute, second);
            }
        }

        private void OnPlayBtnClick()
        {
            btn_Pause.gameObject.SetActive(true);
            btn_Play.gameObject.SetActive(false);
            vPlayer.Play();
            // Playing restores normal time.
            Time.timeScale = 1;
        }

        private void OnPauseBtnClick()
        {
            btn_Pause.gameObject.SetActive(false);
            btn_Play.gameObject.SetActive(true);
            vPlayer.Pause();
            // Pausing freezes scaled time, which also stops the slider steps in Update.
            Time.timeScale = 0;
        }

        /// <summary>
        /// Set by Init so the duration is read on the first Update that finds the player playing,
        /// then cleared.
        /// </summary>
        public bool isShow = false;
        /// <summary>视频播放器标题和视频总时长显示时间</summary>
        private int minute, second;
        private float time;
        /// <summary>
        /// time_Count sums scaled seconds since Init and time_Current holds its value at the last
        /// slider step; a gap of one second triggers the next step.
        /// </summary>
        private float time_Count;
        private float time_Current;
        private bool isVideo = false;
        private bool isInit = false;
        private bool isShowIntroduce = false;
        public GameObject obj;
        void Update()
        {
            if (state == VideoUIState.enable)
            {
                // Any touch or held mouse button restarts the 3.5-second countdown.
                if (Input.touchCount > 0 || Input.GetMouseButton(0))  //状态为显示时有企图点屏幕操作则重新计时
                {
                    shownTime = 0;
                }
                if (shownTime < fadeDuration)  //状态为显示时显示时间小于3.5秒
                {
                    // Unscaled time lets the overlay hide even while the video is paused.
                    shownTime += Time.unscaledDeltaTime;
                }
                else
                {
                    DisableVideoUI();
                }
            }
            if (vPlayer.isPlaying)
            {
                if (isShow)
                {
                    image.texture = vPlayer.texture;
                    // Duration is frame count divided by frame rate, for example 900 frames at 30
                    // fps gives 30 seconds and shows 00:30; it also becomes the slider maximum.
                    sliderVideo.maxValue = vPlayer.frameCount / vPlayer.frameRate;
                    time = sliderVideo.maxValue;
                    minute = ((int)time) / 60;
                    second = ((int)time) % 60;
                    text_Count.text = string.Format("{0:D2}:{1:D2}", minute, second);
                    isShow = !isShow;
                }
            }
            // When the whole-second playback time equals the whole-second duration, the counters
            // and slider go back to 0, lining the slider up with the looped restart.
            if (Mathf.Abs((int)(vPlayer.time) - (int)(sliderVideo.maxValue)) == 0)
            {
                time = 0;
                time_Count = 0;
                time_Current = 0;
                sliderVideo.value = 0;
            }
            else
            {
                if (isVideo)
                {
                    // The slider is moved one step per second of scaled time, so it stops while
                    // timeScale is 0; the step does not seek the video.
                    time_Count += Time.deltaTime;
                    if (time_Count - time_Current >= 1)
                    {
                        sliderVideo.SetValueWithoutNotify(sliderVideo.value + 1);
                        time_Current = time_Count;
                    }
                }
            }
        }
        void Prepared(VideoPlayer player)
        {
            // Playback starts as soon as preparation finishes, with the pause button showing, so
            // no click is needed.
            btn_Pause.gameObject.SetActive(true);
            btn_Play.gameObject.SetActive(false);
            player.Play();
        }
        /// <summary>
        /// 音量滑动条显示和隐藏
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerUp(PointerEventData eventData)
        {
            // Any pointer release on this panel hides the volume slider that OnVolumeBtnClick
            // showed.
            sliderSource.gameObject.SetActive(false);
        }
        public void OnVolumeBtnClick()
        {
            sliderSource.gameObject.SetActive(true);
        }

        public enum VideoUIState
        {
            disable,
            enable,
            opreating
        }
    }
}
