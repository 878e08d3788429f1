/*
 * Tests of the settings dialog, the parental time lock with its arithmetic gate, and how screens
 * open dialogs, run against the test backend with dialog prefabs built in code. The constructor
 * registers the prefabs that most tests open. Each dialog's private parts are wired by field name
 * through Set, Wire and Ui, so a dialog finds its parts when the dialogue manager opens it. Tests
 * drive the dialogs by calling their button handlers directly. They then check icon texture names,
 * texts, PlayerPrefs and SystemServices state, and Answer solves the gate's equation for them.
 * Dispose turns the lock off and clears the timer handler, so lock state does not carry into the
 * next test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using BELREDOR.Dialogue;
using BELREDOR.Misc;
using BELREDOR.PB;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Service;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PictureBooks.Tests
{
    /// <summary>The settings dialog, the parental time lock and its arithmetic gate, and dialogs as screens open them.</summary>
    public class SettingsScreenTests : DialogTest
    {
        public SettingsScreenTests()
        {
            UseBackend();
            // Each test starts with no timer handler. SystemTests installs one and clears it again
            // in its own Dispose.
            SystemServices.timerHandler = null;
            // BestHTTP keeps its response cache there and makes the folder on the app's first
            // request; the settings read its size. The stand-in caches nothing.
            Directory.CreateDirectory(Application.persistentDataPath + "/HTTPCache");
            ProvideNotice();
            ProvideSetSystem();
            ProvideGate();
            Provide(EnumDialogue.OverLook, NewPrefab<OverLookDialogue>());
            var eye = NewPrefab<EyeProtection>();
            eye.gameObject.AddComponent<RawImage>();
            Provide(EnumDialogue.EyeProtection, eye);
        }

        public override void Dispose()
        {
            SystemServices.CloseTimeLock(true);
            SystemServices.timerHandler = null;
            base.Dispose();
        }

        /// <summary>The settings panel with its lock-time row (YSyetemTime and its hour and minute picker).</summary>
        private static void ProvideSetSystem()
        {
            var system = NewPrefab<SetSystemDialogue>();
            // Five icons, indexed as the tests read them: 0 eye protection, 1 time lock, 2 sound,
            // and 3 and 4 the two navigation-side icons.
            system.btnIcon = Enumerable.Range(0, 5).Select(i => Ui<RawImage>(system, "icon" + i)).ToArray();
            var group = Ui<ToggleGroup>(system);
            // Both toggles share one group, so turning one on turns the other off, as Y1 checks.
            Toggle[] toggles = { Ui<Toggle>(system, "left"), Ui<Toggle>(system, "right") };
            foreach (Toggle toggle in toggles)
            {
                toggle.group = group;
            }
            Set(system, "toggles", toggles);
            // Icons are told apart by texture name. Switches show "on" or "off", and the two
            // navigation icons show "side" and "other", which trade places when the side changes.
            system.textures = new[] { "on", "off", "side", "other" }.Select(n => new Texture2D(1, 1) { name = n }).ToArray();
            Wire<Text>(system, "cacheSize");
            Wire<Text>(system, "versionChecker");
            Wire<RectTransform>(system, "timeControl");
            Wire<RectTransform>(system, "bottomPanel");
            // The lock-time row. The tests expect it scaled to zero while the lock is off and to
            // one while it is on.
            RectTransform row = Wire<RectTransform>(system, "timeChange");

            YSyetemTime time = Ui<YSyetemTime>(row, "time");
            time.timeTexts = new[] { Ui<Text>(row, "start"), Ui<Text>(row, "end") };
            RectTransform[] fields = { Ui<RectTransform>(row, "startField"), Ui<RectTransform>(row, "endField") };
            fields[1].localPosition = new Vector3(300, 0, 0);
            Set(time, "timeRects", fields);
            Set(time, "timeMask", Ui<RectTransform>(row, "timeMask").gameObject);
            YTimeControl picker = Ui<YTimeControl>(row, "picker");
            picker.timeTypes = TimeTypes.SetTime;
            picker.transform.localScale = new Vector3(1, 0, 1);
            // Two picker columns. The start-time test reads item 3 of monthList as the hour and
            // item 3 of dayList as the minute.
            Column(picker, "Month");
            Column(picker, "Day");
            Set(time, "timeChose", picker);
            Provide(EnumDialogue.SetSystem, system);
        }

        /// <summary>The arithmetic gate: the equation, the answer and digit keys named after their digit.</summary>
        private static void ProvideGate()
        {
            var gate = NewPrefab<ParentalLockDialogue>();
            Wire<Text>(gate, "equation");
            Wire<Text>(gate, "answer");
            // Ten digit keys, key i named by i.ToString(), so Answer can find the key for each
            // digit it types.
            Set(gate, "numberBtn", Enumerable.Range(0, 10).Select(i => Ui<Button>(gate, i.ToString())).ToArray());
            Provide(EnumDialogue.ParentalLock, gate);
        }

        /// <summary>
        /// Opens settings through the dialogue manager directly, for tests that do not go through
        /// the home screen.
        /// </summary>
        private static SetSystemDialogue OpenSettings()
        {
            DialogueManager.Instance.OpenDialogue(EnumDialogue.SetSystem);
            return Get<SetSystemDialogue>(EnumDialogue.SetSystem);
        }

        /// <summary>Keys in the answer to the gate's shown equation, plus off, and taps OK.</summary>
        private static void Answer(ParentalLockDialogue gate, int off = 0)
        {
            // The equation ends with "=", e.g. "3+4=". Trimmed to "3+4", it is an expression
            // DataTable.Compute can evaluate.
            string shown = Part<Text>(gate, "equation").text.TrimEnd('=');
            // Compute returns an object, so it is converted to int before off is added. With "3+4"
            // and off 1 this keys in 8, a wrong answer on purpose.
            int answer = Convert.ToInt32(new DataTable().Compute(shown, null)) + off;
            // Digits are tapped in order, so 12 taps key "1" and then key "2".
            foreach (char digit in answer.ToString())
            {
                Part<Button>(gate, digit.ToString()).onClick.Invoke();
            }
            // The answer field must show exactly the typed digits before OK is tapped, so leftover
            // input fails here.
            Assert.Equal(answer.ToString(), Part<Text>(gate, "answer").text);
            gate.SureBtnClick();
        }

        /// <summary>
        /// Zero-padded 24-hour time, e.g. 7:05 gives "07:05", the form the settings use for a
        /// stored end time.
        /// </summary>
        private static string Clock(DateTime t) => t.ToString("HH:mm");

        private static Texture Icon(SetSystemDialogue system, int i) => system.btnIcon[i].texture;

        [Fact]
        public void Y1_SettingsShowTheStoredChoicesAndTheirButtonsChangeThem()
        {
            HomeManager home = OnHome();
            // A stored window from 07:05 to 21:30, then turned off, so the row is hidden while
            // both times still show.
            SystemServices.SetTimeLock(7, 5, 21, 30);
            SystemServices.CloseTimeLock(true);
            // One MiB in the image directory and one MiB in the HTTP cache make up the "2MB" the
            // settings show.
            File.WriteAllBytes(Config.ImageDirectory + "/cover.jpg", new byte[1024 * 1024]);
            File.WriteAllBytes(Application.persistentDataPath + "/HTTPCache/response", new byte[1024 * 1024]);

            home.OpenSettingPage();
            SetSystemDialogue system = Get<SetSystemDialogue>(EnumDialogue.SetSystem);
            Assert.True(system.gameObject.activeSelf);
            // Lock off, eye protection off, sound on, navigation on the left.
            Assert.Equal(new[] { "off", "off", "on", "side", "other" }, system.btnIcon.Select(i => i.texture.name));
            Assert.Equal(new[] { "07:05", "21:30" }, system.GetComponentInChildren<YSyetemTime>().timeTexts.Select(t => t.text));
            Assert.Equal(Vector3.zero, Part<RectTransform>(system, "timeChange").localScale);
            Assert.Equal(("2MB", "蓝天白云 V " + Application.version), (Part<Text>(system, "cacheSize").text, Part<Text>(system, "versionChecker").text));

            system.EyeBtnClick();
            EyeProtection eye = Get<EyeProtection>(EnumDialogue.EyeProtection);
            // The first tap turns eye protection on and shows its overlay; the second turns both
            // off again.
            Assert.Equal((true, true, "on"), (SystemServices.EyeProtectionMode, eye.gameObject.activeSelf, Icon(system, 0).name));
            system.EyeBtnClick();
            Assert.Equal((false, false, "off"), (SystemServices.EyeProtectionMode, eye.gameObject.activeSelf, Icon(system, 0).name));

            system.SoundBtnClick();
            Assert.Equal((false, 1, "off"), (SystemServices.SoundIsOpen, PlayerPrefs.GetInt("SoundIsOpen"), Icon(system, 2).name));

            Part<Toggle>(system, "right").isOn = true;
            Assert.False(Part<Toggle>(system, "left").isOn);
            // The right side stores NavigationPos 1, moves the user panel to x = 923.5 and swaps
            // the two side icons.
            Assert.Equal((1, 923.5f, "other", "side"), (SystemServices.NavigationPos, home.userRect.localPosition.x, Icon(system, 3).name, Icon(system, 4).name));
            Part<Toggle>(system, "left").isOn = true;
            // The left position is compared as the exact float the layout yields.
            Assert.Equal((0, -923.4998f), (SystemServices.NavigationPos, home.userRect.localPosition.x));

            // Clearing empties the image and HTTP cache folders, so the shown size drops from 2MB
            // to 0MB.
            system.CacheClear();
            Assert.Equal("0MB", Part<Text>(system, "cacheSize").text);
            Assert.False(File.Exists(Application.persistentDataPath + "/HTTPCache/response"));
        }

        /// <summary>The picked start time (the picker opens on the time now) locks at once; the timer's callback opens the over-limit dialog, and the gate lifts it.</summary>
        [Fact]
        public void Y2_PickedLockTimeLocksAtOnceAndTheGateLiftsTheOverLimitDialog()
        {
            // Runs the app start and one frame before any lock is set.
            Player.Program.Start();
            EngineLoop.RunFrame();
            DateTime now = DateTime.Now;
            // A window from one to two hours ahead does not contain the current time, even across
            // midnight (at 23:10 it is 00:10 to 01:10). So nothing locks, and the over-limit
            // dialog stays hidden for two frames.
            SystemServices.SetTimeLock(now.AddHours(1).Hour, now.Minute, now.AddHours(2).Hour, now.Minute);
            SetSystemDialogue system = OpenSettings();
            // A stored window shows the lock-time row at full scale.
            Assert.Equal(Vector3.one, Part<RectTransform>(system, "timeChange").localScale);
            YSyetemTime time = Singleton<YSyetemTime>.Instance;
            Assert.Equal(Clock(now.AddHours(2)), time.timeTexts[1].text);
            OverLookDialogue over = Get<OverLookDialogue>(EnumDialogue.OverLook);
            EngineLoop.RunFrames(2);
            Assert.False(over.gameObject.activeSelf);

            // Opening the start field shows the mask. Tapping the mask saves the time the picker
            // opened on.
            time.FirstStartBtnClick();
            Assert.True(Part<RectTransform>(system, "timeMask").gameObject.activeSelf);
            time.MaskClick();
            int[] timers = SystemServices.GetTimers();
            Assert.Equal(new[] { now.AddHours(2).Hour, now.Minute }, timers.Skip(2));
            // The picker opens on the current time, so the saved start is at or before now. With
            // the end two hours ahead, the current time falls inside the window.
            Assert.True(new TimeSpan(timers[0], timers[1], 0) <= DateTime.Now.TimeOfDay);
            Assert.Equal(timers[0] + ":" + timers[1], time.timeTexts[0].text);
            // Waits for the lock timer's callback to open the over-limit dialog.
            RunUntil(() => over.gameObject.activeSelf);

            // Operate on the over-limit dialog opens the gate in OverLook mode.
            over.Operate();
            ParentalLockDialogue gate = Get<ParentalLockDialogue>(EnumDialogue.ParentalLock);
            Assert.Equal((true, LockOperType.OverLook), (gate.gameObject.activeSelf, gate.operType));
            Answer(gate);
            // A right answer closes both dialogs but leaves the lock stored as on.
            Assert.Equal((false, false), (gate.gameObject.activeSelf, over.gameObject.activeSelf));
            Assert.Equal(1, PlayerPrefs.GetInt("TimeLock"));
            // Three more frames must not bring the over-limit dialog back.
            EngineLoop.RunFrames(3);
            Assert.False(over.gameObject.activeSelf);
        }

        /// <summary>A start of 7:30 (hours as the picker opens on them, unpadded) after one of 17:30 is saved too.</summary>
        [Fact]
        public void Y2_AChangedStartTimeIsSavedThoughTheOldOneEndsWithIt()
        {
            // An earlier window from 17:30 to 21:00.
            SystemServices.SetTimeLock(17, 30, 21, 0);
            SetSystemDialogue system = OpenSettings();
            EngineLoop.RunFrame();
            YSyetemTime time = Singleton<YSyetemTime>.Instance;
            YTimeControl picker = system.GetComponentInChildren<YTimeControl>();
            // The first pass picks 17:30 again and the second picks 7:30. The value is written
            // into item 3 of each column, which the picker reads as the chosen one.
            foreach (string hour in new[] { "17", "7" })
            {
                picker.monthList[3].GetComponent<Text>().text = hour;
                picker.dayList[3].GetComponent<Text>().text = "30";
                time.FirstStartBtnClick();
                time.MaskClick();
            }
            // Only the start is checked: 7:30 must be stored after 17:30.
            Assert.Equal(new[] { 7, 30 }, SystemServices.GetTimers().Take(2));
        }

        [Fact]
        public void Y3_GateFromSettingsTurnsTheLockOnAndOffAndAWrongAnswerGetsANewQuestion()
        {
            // A window two to three hours ahead, stored and then turned off, so the gate decides
            // whether it comes back on.
            DateTime start = DateTime.Now.AddHours(2), end = DateTime.Now.AddHours(3);
            SystemServices.SetTimeLock(start.Hour, start.Minute, end.Hour, end.Minute);
            SystemServices.CloseTimeLock(true);
            SetSystemDialogue system = OpenSettings();

            // From settings, the gate opens in ChangeUI mode.
            system.TimeBtnClick();
            ParentalLockDialogue gate = Get<ParentalLockDialogue>(EnumDialogue.ParentalLock);
            Assert.Equal((true, LockOperType.ChangeUI), (gate.gameObject.activeSelf, gate.operType));
            // A wrong answer shows a notice and empties the answer field. The gate stays open and
            // the lock stays off.
            Answer(gate, 1);
            Assert.Equal("输入错误，请重试", Notice);
            Assert.Equal("", Part<Text>(gate, "answer").text);
            Assert.True(gate.gameObject.activeSelf);
            Assert.False(SystemServices.IsTimeLock);
            // A digit followed by Delete must leave the field empty again; otherwise the check
            // inside Answer would fail.
            Part<Button>(gate, "7").onClick.Invoke();
            gate.DeleteBtnClick();
            Answer(gate);
            Assert.False(gate.gameObject.activeSelf);
            Assert.True(SystemServices.IsTimeLock);
            // Turning the lock back on keeps the stored window unchanged.
            Assert.Equal(new[] { start.Hour, start.Minute, end.Hour, end.Minute }, SystemServices.GetTimers());
            Assert.Equal(("on", Vector3.one), (Icon(system, 1).name, Part<RectTransform>(system, "timeChange").localScale));

            // A second right answer turns the lock off and stores TimeLock 0. The over-limit path
            // left it at 1.
            system.TimeBtnClick();
            Answer(gate);
            Assert.Equal((false, 0), (SystemServices.IsTimeLock, PlayerPrefs.GetInt("TimeLock")));
            Assert.Equal(("off", Vector3.zero), (Icon(system, 1).name, Part<RectTransform>(system, "timeChange").localScale));
        }

        [Fact]
        public void Y8_TwoButtonConfirmFromTheEditorStaysShownUntilAnswered()
        {
            var two = NewPrefab<ShowErrorDialogueTwo>();
            // Index 0 takes the title and index 1 the message.
            two.textList = new List<Text> { Ui<Text>(two, "title"), Ui<Text>(two, "message") };
            Provide(EnumDialogue.ShowErrorDialogueTwo, two);
            var answers = new List<string>();

            // The answers list records which callback ran, and in what order.
            SingletonNotMono<LElementManage>.Instance.MessBoxErrorTwo(() => answers.Add("ok"), () => answers.Add("quit"), "删除", "确定删除这张照片吗？");
            ShowErrorDialogueTwo dialog = Get<ShowErrorDialogueTwo>(EnumDialogue.ShowErrorDialogueTwo);
            // Three frames pass to show that the dialog stays up until it is answered.
            EngineLoop.RunFrames(3);
            Assert.True(dialog.gameObject.activeSelf);
            Assert.Equal("确定删除这张照片吗？", dialog.textList[1].text);
            dialog.OkObClik();
            Assert.False(dialog.gameObject.activeSelf);

            // This call passes only a title and no message.
            SingletonNotMono<LElementManage>.Instance.MessBoxErrorTwo(() => answers.Add("ok"), () => answers.Add("quit"), "退出");
            EngineLoop.RunFrames(3);
            Assert.True(dialog.gameObject.activeSelf);
            dialog.QuitObClik();
            // OK ran the first callback and Quit ran the second, each once.
            Assert.Equal(new[] { "ok", "quit" }, answers);
        }

        /// <summary>The zoom opened over other dialogs (as a book opens from the theme list) comes to the front, fills the screen, then shrinks away.</summary>
        [Fact]
        public void Y8_LoadingZoomComesToTheFrontFillsTheScreenAndShrinksAway()
        {
            var loading = NewPrefab<LoadingScene>();
            Set(loading, "selfRectTransform", loading.transform);
            RectTransform rect = Wire<RectTransform>(loading, "rect");
            Set(loading, "rawImage", Ui<RawImage>(rect));
            Set(loading, "longIng", Ui<RectTransform>(loading, "spinner").gameObject);
            // The spinner starts hidden; the zoom turns it on once it has grown.
            Part<RectTransform>(loading, "spinner").gameObject.SetActive(false);
            Provide(EnumDialogue.LoadingScene, loading);
            LoadingScene zoom = Get<LoadingScene>(EnumDialogue.LoadingScene);
            // Two other dialogs are opened first, so the zoom has siblings to come in front of.
            DialogueManager.Instance.OpenDialogue(EnumDialogue.SetSystem);
            DialogueManager.Instance.OpenDialogue(EnumDialogue.OverLook);

            var cover = new Texture2D(4, 4);
            var steps = new List<string>();
            // Starts from a 200x150 rect at (300, 400). The callback runs once the rect has grown.
            zoom.SetDetail(new Vector3(300, 400, 0), new Vector2(200, 150), cover, () => steps.Add("load"));
            // The last sibling index means it is drawn over the other dialogs.
            Assert.Equal(zoom.transform.parent.childCount - 1, zoom.transform.GetSiblingIndex());
            RunUntil(() => steps.Count == 1);
            RectTransform grown = Part<RectTransform>(zoom, "rect");
            Assert.Equal(new Vector2(Screen.width, Screen.height), grown.sizeDelta);
            Assert.True(Part<RectTransform>(zoom, "spinner").gameObject.activeSelf);
            Assert.Same(cover, grown.GetComponentInChildren<RawImage>().texture);

            // EndMove hides the spinner at once. It shrinks back to the given rect, then calls the
            // first callback and after it the second.
            zoom.EndMove(new Vector3(300, 400, 0), new Vector2(200, 150), () => steps.Add("saved"), () => steps.Add("hidden"));
            Assert.False(Part<RectTransform>(zoom, "spinner").gameObject.activeSelf);
            RunUntil(() => steps.Count == 3);
            Assert.Equal(new[] { "load", "saved", "hidden" }, steps);
            Assert.False(zoom.gameObject.activeSelf);
            // The rect ends at its starting size of 200x150.
            Assert.Equal(new Vector2(200, 150), grown.sizeDelta);
        }
    }
}
