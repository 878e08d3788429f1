/*
 * Drives screen recording with a pause and resume state machine, a one-second clock capped at 300
 * seconds and a blinking red dot. StartRecord either resumes a paused recording or starts a new
 * one with RecordCallBack as its completion handler; PauseRecord, ResumeRecord and StopRecord
 * change the recorder, the clock coroutine, the buttons and the state field together. When a
 * recording arrives, RecordCallBack uploads the video and cover, adds a RecordVideo element to the
 * courseware, shows the video dialogue and adds a grid item under videoContent. While recording,
 * the magnify menu is closed and the assets and text menus are disabled; pause and stop make those
 * two valid again.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using LitJson;
using MEC;
using BELREDOR;
using BELREDOR.Courseware;
using BELREDOR.Dialogue;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Resourses;
using BELREDOR.Service;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
public class RReplayManager : MonoBehaviour {
    
    /// <summary>
    /// StartRecord branches on this value; it must stay in step with the recorder, since none
    /// starts a new recording and pausing resumes one.
    /// </summary>
    public ReplayState state = ReplayState.none;
    /// <summary>
    /// Handle of the single clock coroutine, kept so pause, resume and stop all act on that one
    /// coroutine.
    /// </summary>
    private CoroutineHandle clockHandle;
    public Transform videoContent;
    public YRecordMenu recordMenu;
    TextBoxMenu textBox;
    const string videoPrefabName = "Prefabs/Bottom/videoGridPrefab";

    public Button pauseBtn;
    public Button playBtn;
    public Button finishBtn;
    public Button finishDisableBtn;
    public Image redDot;
    int minute, second;
    /// <summary>
    /// Elapsed recorded seconds; StopRecord leaves it unchanged, it is saved as the video's
    /// duration, and ResetClock zeroes it once the upload succeeds or fails.
    /// </summary>
    int timeSpend;
    public Text text_timeSpend;
    private void Start()
    {
        if (!Directory.Exists(Config.RecordDirectory))
        {
            // Created up front so the cover PNGs written in RecordCallBack have a folder to go
            // into.
            Directory.CreateDirectory(Config.RecordDirectory);
        }
        textBox = GameObject.FindObjectOfType<TextBoxMenu>();
    }
    #region start..
    public void StartRecord()
    {
        // In the recording state neither case runs, so only the buttons, state and menus are
        // refreshed.
        switch (state)
        {
            case ReplayState.pausing:
                ReplayCamManager.Instance.ResumeRecording();
                Timing.ResumeCoroutines(clockHandle);
                break;
            case ReplayState.none:
                ReplayCamManager.Instance.StartRecording(RecordCallBack);
                // A fresh clock coroutine is started for each new recording, continuing from
                // timeSpend, which ResetClock zeroes after each upload.
                clockHandle = Timing.RunCoroutine(ClockMethod());
                break;
        }
        UIStartRecord();
        state = ReplayState.recording;
        if (MagnifyMenu.Instace.active)
        {
            MagnifyMenu.Instace.OnCloseMenu();
            MagnifyMenu.Instace.active = false;
        }
        if (AssetsMenu.Instance.assetsOpen)
        {
            AssetsMenu.Instance.InValid();
        }
        if (textBox.textsOpen)
        {
            textBox.InValid();
        }
    }

    /// <summary>
    /// Receives the saved video path and a cover frame. The video is uploaded on a worker thread
    /// first; only after its URL arrives is the cover written locally and uploaded.
    /// </summary>
    private void RecordCallBack(string path, Texture2D texture)
    {
        BELREDOR.Dialogue.DialogueManager.Instance.OpenDialogue(BELREDOR.Dialogue.EnumDialogue.Loading);
        OssServices.RxPutObjectFromFileInThread(path).Subscribe(url =>
        {
            byte[] byts = texture.EncodeToPNG();
            // The file name comes from a new ID, so each recording gets its own cover PNG in the
            // record folder.
            string localCoverPath = Config.RecordDirectory + "/" + ConstValues.GetID() + ".png";
            File.WriteAllBytes(localCoverPath, byts);
            string coverUrl = OssServices.PutObjectFromBytes(byts, ".png");

            ERecordVideoModel eVideo = CoursewareManager.AddElement(ElementType.RecordVideo) as ERecordVideoModel;
            eVideo.local_path = path;
            eVideo.oss_url = url;
            // Duration is stored as whole seconds in text, for example a recording stopped at
            // 02:05 stores "125".
            eVideo.duration = timeSpend.ToString();
            eVideo.local_cover_path = localCoverPath;
            eVideo.cover_url = coverUrl;
            CoursewareManager.IsAlter = true;
            BELREDOR.Dialogue.DialogueManager.Instance.HideDialogue(BELREDOR.Dialogue.EnumDialogue.Loading);
            BELREDOR.Dialogue.DialogueManager.Instance.OpenDialogue(EnumDialogue.ShowVideoDialogue);
            BELREDOR.Dialogue.DialogueManager.Instance.ShowDetail(EnumDialogue.ShowVideoDialogue, 0, JsonUtil.ObjectToString(eVideo));
            // The clock is reset only after timeSpend has been copied into the model above.
            ResetClock();
            RVideoGridItem videoItem = OMUtil.CreateGameObject<RVideoGridItem>(videoPrefabName, videoContent.position, Quaternion.identity, videoContent);
            videoItem.Initilize(texture, eVideo);
            recordMenu.OpenMenu();
            if (recordMenu.deleteGamgbject != null)
            {
                recordMenu.deleteGamgbject.SetActive(false);
            }
        },
          error =>
          {
              // On upload failure the local video file is deleted and the clock reset, then an
              // error dialogue replaces the loading one.
              File.Delete(path);
              ResetClock();
              BELREDOR.Dialogue.DialogueManager.Instance.HideDialogue(BELREDOR.Dialogue.EnumDialogue.Loading);
              BELREDOR.Dialogue.DialogueManager.Instance.OpenDialogue(EnumDialogue.ShowError);
              BELREDOR.Dialogue.DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, -1, "视频上传失败!!!");
          });
    }
    #endregion
    #region stop..
    public void StopRecord()
    {
        UIStopRecord();
        ReplayCamManager.Instance.StopRecording();
        // The clock is killed rather than paused, so the next StartRecord from none runs a new
        // coroutine.
        Timing.KillCoroutines(clockHandle);
        state = ReplayState.none;
        // Whenever the zoom menu is active its light button is shown again.
        if (MagnifyMenu.Instace.zoomMenu.Active)
        {
            MagnifyMenu.Instace.zoomMenu.lightBtn.gameObject.SetActive(true);
        }
        
        if (AssetsMenu.Instance.assetsOpen)
        {
            AssetsMenu.Instance.Valid();
        }
        if (textBox.textsOpen)
        {
            textBox.Valid();
        }
    }
    #endregion
    #region pause..
    public void PauseRecord()
    {
        UIPauseRecord();
        ReplayCamManager.Instance.PauseRecording();
        Timing.PauseCoroutines(clockHandle);
        state = ReplayState.pausing;
        if (MagnifyMenu.Instace.zoomMenu.Active)
        {
            MagnifyMenu.Instace.zoomMenu.lightBtn.gameObject.SetActive(true);
        }
        if (AssetsMenu.Instance.assetsOpen)
        {
            AssetsMenu.Instance.Valid();
        }
        if (textBox.textsOpen)
        {
            textBox.Valid();
        }
    }
    public void ResumeRecord()
    {
        // Same effect as StartRecord from the pausing state, but it calls the recorder directly
        // without checking state.
        UIStartRecord();
        ReplayCamManager.Instance.ResumeRecording();
        Timing.ResumeCoroutines(clockHandle);
        state= ReplayState.recording;
        if (MagnifyMenu.Instace.active)
        {
            MagnifyMenu.Instace.OnCloseMenu();
            MagnifyMenu.Instace.active = false;
        }
        if (AssetsMenu.Instance.assetsOpen)
        {
            AssetsMenu.Instance.InValid();
        }
        if (textBox.textsOpen)
        {
            textBox.InValid();
        }
    }
    #endregion

    /// <summary>
    /// 红点闪烁
    /// </summary>
    public void RedDotBlink()
    {
        // The fade time depends on elapsed seconds: one second per fade below 300, and 0.4 seconds
        // from 300 on.
        if (timeSpend < 300)
        {
            redDot.DOFade(0, 1).SetLoops(-1, LoopType.Yoyo);
        }
        else
        {//加速闪烁
            redDot.DOFade(0, 0.4f).SetLoops(-1, LoopType.Yoyo);
        }
    }

    public void QuckRedDotBlink()
    {//快速闪烁
        // The running fade is killed first so the faster loop replaces the slower one instead of
        // running beside it.
        redDot.DOKill();
        redDot.DOFade(0, 0.4f).SetLoops(-1, LoopType.Yoyo);
    }

    public void StopRedDotBlink()
    {
        redDot.DOKill();
    }

    #region UI control..
    private void UIStartRecord()
    {
        playBtn.gameObject.SetActive(false);
        pauseBtn.gameObject.SetActive(true);

        finishDisableBtn.gameObject.SetActive(false);
        finishBtn.gameObject.SetActive(true);

        RedDotBlink();
    }
    private void UIPauseRecord()
    {
        playBtn.gameObject.SetActive(true);
        pauseBtn.gameObject.SetActive(false);

        StopRedDotBlink();
    }
    private void UIStopRecord()
    {
        playBtn.gameObject.SetActive(true);
        pauseBtn.gameObject.SetActive(false);

        finishDisableBtn.gameObject.SetActive(true);
        finishBtn.gameObject.SetActive(false);

        StopRedDotBlink();
    }
    #endregion

    /// <summary>
    /// Ticks once per second and shows the time as minutes and seconds, for example 125 seconds
    /// shows 02:05. At 270 seconds the dot switches to fast blinking.
    /// </summary>
    IEnumerator<float> ClockMethod()
    {
        while (true)
        {
            yield return Timing.WaitForSeconds(1);
            timeSpend++;
            second = timeSpend % 60;
            minute = timeSpend / 60;
            text_timeSpend.text = string.Format("{0:D2}:{1:D2}", minute, second);
            // At 300 seconds the recording stops itself; StopRecord kills this coroutine's handle
            // and the break ends the loop.
            if (timeSpend >= 300)
            {
                StopRecord();
                break;
            }
            if (timeSpend == 270)
            {
                QuckRedDotBlink();
            }
        }
    }
    private void ResetClock()
    {
        minute=0;
        second=0;
        timeSpend=0;
        // The label goes back to 00:00.
        text_timeSpend.text = string.Format("{0:D2}:{1:D2}", minute, second);
    }
    public enum ReplayState
    {
        none,
        recording,
        pausing
    }
}
