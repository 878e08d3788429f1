/*
 * Covers page media: the review note bar and the editor's note ticker, the lasso cut-out on a
 * photo, the screen recorder, and page music and other sounds through SoundManager. Open puts a
 * page in the backend and loads it as the current page, StartOss waits for the upload client, and
 * Stored and Uploaded read back what reached the backend store. Dispose shuts the upload service
 * before the base cleanup.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using BELREDOR.Courseware;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Service;
using BELREDOR.UI;
using BELREDOR.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace PictureBooks.Tests
{
    /// <summary>Page music and sounds, the page-note ticker, the lasso cut-out and the screen recorder.</summary>
    public class MediaTests : ReviewTest
    {
        /// <summary>
        /// Shortcut to the SoundManager singleton for its instance methods; the static ones are
        /// called on the type.
        /// </summary>
        private static SoundManager Sounds => Singleton<SoundManager>.Instance;

        /// <summary>A copy of the tone at its own url, so a test can take it away again.</summary>
        private static string Tone(string name)
        {
            // The tone is copied under a new key in the assets bucket so a test can remove that
            // copy without touching sounds/tone.wav.
            lock (Backend.Store)
            {
                Backend.Store.PutObject(global::Backend.Store.AssetsBucket, "sounds/" + name + ".wav", Backend.Store.GetObject(global::Backend.Store.AssetsBucket, "sounds/tone.wav"));
            }
            return Asset("sounds/" + name + ".wav");
        }

        /// <summary>Opens the page as the editor and review do: fetched from the backend and made current.</summary>
        private static PageModel Open(JsonObject page)
        {
            // ClearData drops cached pages so OpenPage fetches the page from the backend instead
            // of reusing an earlier one; a load error fails the test.
            Deck(page);
            CoursewareManager.ClearData();
            return Call<PageModel>(cb => CoursewareManager.OpenPage((string)page["page_id"], (pm, loaded) => cb(pm), e => Assert.Fail(e), null));
        }

        private static void StartOss()
        {
            // The upload client is a private static field, read by reflection; Initialized sets it
            // asynchronously, so the wait polls until it is non-null.
            FieldInfo client = typeof(OssServices).GetField("client", BindingFlags.NonPublic | BindingFlags.Static);
            OssServices.Initialized(e => Assert.Fail(e));
            RunUntil(() => client.GetValue(null) != null);
        }

        private static byte[] Stored(string url)
        {
            lock (Backend.Store)
            {
                // The bucket is the host's first label and the key is the path without its leading
                // slash: host "b.x" with path "/v/a.mp4" gives bucket "b" and key "v/a.mp4".
                var uri = new System.Uri(url);
                return Backend.Store.GetObject(uri.Host.Split('.')[0], uri.AbsolutePath.TrimStart('/'));
            }
        }

        private static string Uploaded(int userId)
        {
            lock (Backend.Store)
            {
                // Returns the url of the user's first upload, or null while none has arrived.
                return Backend.Store.Uploads.Find(u => u.UserId == userId)?.Url;
            }
        }

        public override void Dispose()
        {
            OssServices.Dispose();
            base.Dispose();
        }

        /// <summary>E10: the review note bar scrolls a long note left in two copies, stops at a touch and moves with a drag; a short note, numbered at its colons, stands centred.</summary>
        [Fact]
        public void E10_ReviewNoteBarScrollsStopsOnTouchAndCentresAShortNote()
        {
            JsonObject page = Page(null, null);
            // 80 characters make the note wider than the 1000-wide page, so it scrolls.
            page["note"] = new string('字', 80);
            Open(page);
            RectTransform pageRect = Ui("Page", Ui("Canvas", null, typeof(Canvas)));
            pageRect.sizeDelta = new Vector2(1000, 600);
            MScrollText note = NoteBar(pageRect, pageRect);
            // The bar registers itself as Instance once it starts, and stays hidden until Show.
            RunUntil(() => MScrollText.Instance == note);
            Assert.False(note.gameObject.activeSelf);
            RectTransform first = note.text1.rectTransform, second = note.text2.rectTransform;

            note.Show();
            float start = first.position.x;
            EngineLoop.RunFrames(10);
            // Ten frames move the text 30 left, 3 per frame.
            Assert.Equal(start - 30, first.position.x, 2);
            // The second copy trails the first by the note's width, 80 characters at 14 each, plus
            // 500, half the page width: 1120 + 500 = 1620.
            Assert.Equal(first.position.x + 80 * 14 + 500, second.position.x, 2);
            // A touch stops the automatic scroll; the drag then moves the text by its delta, so
            // after five more frames it sits at -30 - 40 = -70 and has not moved on by itself.
            note.OnPointerDown(new PointerEventData(null));
            note.OnDrag(new PointerEventData(null) { delta = new Vector2(-40, 0) });
            EngineLoop.RunFrames(5);
            Assert.Equal(start - 70, first.position.x, 2);

            note.Hide();
            // A note with a colon is split there and numbered, each item led by three spaces.
            CoursewareManager.CurrentPageNote = "一:二";
            note.Show();
            Assert.Equal("   1. 一   2. 二", note.text1.text);
            // The short note stands still, centred on the page's x.
            Vector3 centre = first.position;
            EngineLoop.RunFrames(5);
            Assert.Equal(centre, first.position);
            Assert.Equal(pageRect.position.x, centre.x, 2);
        }

        /// <summary>E10: the editor's note field plays a note wider than itself as a ticker; selecting it stops the ticker, and the edited note is saved to the page.</summary>
        [Fact]
        public void E10_EditorNoteTickerPlaysTheNoteAndSavesAnEditedOne()
        {
            string text = "小猫和妈妈去河边钓鱼";
            JsonObject page = Page(null, null);
            page["note"] = text;
            Open(page);
            // OnSelect and OnDeselect below take EventSystem.current, which needs an EventSystem
            // in the scene.
            new GameObject("EventSystem", typeof(EventSystem));
            RectTransform field = null;
            LScrollInput input = null;
            LScroll ticker = Wired<LScroll>(Ui("Canvas", null, typeof(Canvas)), t =>
            {
                field = t.m_Content = Ui("Field", t.transform);
                ((RectTransform)t.transform).sizeDelta = field.sizeDelta = new Vector2(100, 40);
                input = t.lScrollInput = field.gameObject.AddComponent<LScrollInput>();
                input.textComponent = Ui("Text", field, typeof(Text)).GetComponent<Text>();
                input.placeholder = Ui("Hint", field, typeof(Text)).GetComponent<Text>();
            });
            EngineLoop.RunFrame();

            ticker.OpenUI();
            EngineLoop.RunFrames(5);
            Assert.True(ticker.isStart);
            // While ticking, the field shows four spaces and the note twice, so the text runs on
            // without a gap.
            Assert.Equal("    " + text + text, input.text);
            // After five frames the field has moved off its resting x of 0 into the range 100 to
            // 140.
            Assert.InRange(field.anchoredPosition.x, 100f, 140f);

            // Selecting the field stops the ticker and puts back the plain note at x 0 for
            // editing.
            input.OnSelect(new BaseEventData(EventSystem.current));
            Assert.False(ticker.isStart);
            Assert.Equal(text, input.text);
            Assert.Equal(0f, field.anchoredPosition.x);
            input.text = "新的说明";
            // Deselecting writes the edited text to the current page's note and marks the page as
            // altered.
            input.OnDeselect(new BaseEventData(EventSystem.current));
            Assert.Equal("新的说明", CoursewareManager.CurrentPageNote);
            Assert.True(CoursewareManager.IsAlter);

            ticker.CloseUI();
            Assert.False(ticker.gameObject.activeSelf);
            Assert.Equal(100f, field.rect.width);
        }

        /// <summary>E12: a loop drawn with the mouse on a photo fills the lasso mask inside it; saving cuts the loop's bounding box out of the picture and puts it in my photos.</summary>
        [Fact]
        public void E12_LassoCutsTheLoopOutOfThePhotoIntoMyPhotos()
        {
            // A 400 by 300 screen puts the centred 300 by 200 drawing area's lower-left corner at
            // (50, 50), the offset At uses below.
            Screen.SetResolution(400, 300, true);
            UserBaseModel user = SignIn();
            StartOss();
            new GameObject("EventSystem", typeof(EventSystem));
            RectTransform canvas = Ui("Canvas", null, typeof(Canvas), typeof(GraphicRaycaster));
            RectTransform cell = Ui("Cell", null, typeof(RawImage));
            Ui("Picture", cell, typeof(RawImage));
            // The photo list's grid builds its cells from this prefab, set on it below.
            Resources.Provide("Test/Cell", cell.gameObject);
            ScrollRect list = Ui("Photos", canvas, typeof(ScrollRect)).GetComponent<ScrollRect>();
            LLoopCreatGameObject grid = Wired<LLoopCreatGameObject>(list.transform, g => Set(g, "itemPrefab", cell.gameObject));
            Wired<PersonalMyPhotosPanle>(canvas, p =>
            {
                Toggle open = Ui("MyPhotos", canvas, typeof(Toggle)).GetComponent<Toggle>();
                open.isOn = true;
                Set(p, ("myPhoToggle", open), ("loopCreatGameObject", grid));
            });

            // Hands the main scene the photo to edit before the clipper objects start.
            Singleton<LMainSceenManage>.Instance.ClipperAddNoose(new UserUploadModel { url = Asset("img/yellow.png") });
            LCanvasInit screen = Wired<LCanvasInit>(canvas);
            Camera lineCamera = new GameObject("LineCamera").AddComponent<Camera>();
            RectTransform area = Ui("PhotoArea", canvas);
            area.sizeDelta = new Vector2(300, 200);
            RawImage photo = Ui("Photo", area, typeof(RawImage)).GetComponent<RawImage>();
            Wired<LClipperAddNooseInit>(canvas, i =>
            {
                i.CutRawImage = Ui("Cut", canvas, typeof(RawImage)).GetComponent<RawImage>();
                Set(i, ("canvasInit", screen), ("lineCamera", lineCamera), ("reaImage", new List<RawImage>()), ("TargetReaImage", photo),
                    ("targetrecRectTransform", photo.rectTransform), ("CLipperAndroid", new Material(Shader.Find("Clipper"))));
            });
            RawImage draw = Ui("Draw", canvas, typeof(RawImage)).GetComponent<RawImage>();
            draw.rectTransform.sizeDelta = new Vector2(300, 200);
            LNosse lasso = Wired<LNosse>(canvas, n => Set(n, ("drawRectTransform", draw.rectTransform), ("RenderCamera", lineCamera), ("drawColor", Color.red), ("radius", 3),
                ("offset", 2f), ("drawRawImage", draw), ("NormalMaterial", new Material(Shader.Find("Normal"))), ("AbnormalMaterial", new Material(Shader.Find("Cut")))));
            LCutAddNoosegBtn Tab(LCutAddNoose tool) => Wired<LCutAddNoosegBtn>(canvas, b => Set(b, ("rawImage", Ui("Icon", b.transform, typeof(RawImage)).GetComponent<RawImage>()),
                ("text", Ui("Name", b.transform, typeof(Text)).GetComponent<Text>()), ("_cutOrNoose", tool), ("SaveShowButton", new List<Button>())));
            // Two tool tabs, the plain cut tool first and the lasso second.
            ClipperAddNooseManage manage = Wired<ClipperAddNooseManage>(canvas, m => Set(m, "btnList", new List<LCutAddNoosegBtn> { Tab(Wired<LCutAddNoose>(canvas)), Tab(lasso) }));
            // The drawing image goes last so it is drawn over the other canvas children.
            draw.transform.SetAsLastSibling();
            RunUntil(() => photo.texture != null);
            // Each pixel holds its own x in red and y in green (x over 255 spills into blue), so a
            // pixel read back from the cut shows where it was taken from; pixel (140, 110) is
            // (140, 110, 0).
            var picture = new Texture2D(400, 300);
            for (int x = 0; x < 400; x++)
            {
                for (int y = 0; y < 300; y++)
                {
                    picture.SetPixel(x, y, new Color32((byte)x, (byte)y, (byte)(x >> 8), 255));
                }
            }
            // What the line camera would have drawn of the photo.
            Graphics.Blit(picture, lineCamera.targetTexture);

            // Picks the lasso tool before drawing.
            manage.NooseBtnClick();
            var loop = new List<Vector2>();
            // Traces a rectangle from (140, 110) to (260, 190) in steps of 10: 12 points along
            // each long side and 8 along each short one, 40 in all.
            foreach ((Vector2 from, Vector2 step, int n) in new[] { (new Vector2(140, 110), new Vector2(10, 0), 12), (new Vector2(260, 110), new Vector2(0, 10), 8),
                (new Vector2(260, 190), new Vector2(-10, 0), 12), (new Vector2(140, 190), new Vector2(0, -10), 8) })
            {
                for (int k = 0; k < n; k++)
                {
                    loop.Add(from + step * k);
                }
            }
            // The first point is repeated so the loop closes.
            loop.Add(loop[0]);
            Input.SetMouseButton(0, true);
            // One frame per mouse position, with the button held throughout.
            foreach (Vector2 p in loop)
            {
                Input.SetMousePosition(p);
                EngineLoop.RunFrame();
            }
            Input.SetMouseButton(0, false);
            Texture2D mask = Get<Texture2D>(lasso, "Transparent");
            // Mask pixels are screen positions less the drawing area's offset of 50 on each axis.
            Color32 At(Vector2 p) => mask.GetPixel((int)p.x - 50, (int)p.y - 50);
            // Waits until every loop point and the midpoint between consecutive points is opaque,
            // so the drawn line is unbroken.
            RunUntil(() => Enumerable.Range(1, loop.Count - 1).All(k => At(loop[k]).a == 255 && At((loop[k] + loop[k - 1]) / 2).a == 255));

            // Saving fills the inside of the loop red and leaves the outside transparent; (200,
            // 150) is inside, (100, 150) outside.
            lasso.SaveNosses();
            Assert.Equal(new Color32(255, 0, 0, 255), At(new Vector2(200, 150)));
            Assert.Equal(0, At(new Vector2(100, 150)).a);
            EngineLoop.RunFrame();
            // The save button uploads the cut-out for the signed-in user.
            manage.SaveBtnClick();

            string url = null;
            RunUntil(() => (url = Uploaded(user.user_id)) != null && Stored(url) != null);
            var cut = new Texture2D(2, 2);
            cut.LoadImage(Stored(url));
            // The cut is the loop's bounding box: x 140 to 259 and y 110 to 189, 120 by 80.
            Assert.Equal((120, 80), (cut.width, cut.height));
            Assert.Equal(picture.GetPixel(140, 110), cut.GetPixel(0, 0));
            // Corner pixels match the picture at the box's corners, so the cut is taken unscaled
            // from (140, 110).
            Assert.Equal(picture.GetPixel(259, 189), cut.GetPixel(119, 79));
            // The photo handed in above is cleared once the cut is saved.
            Assert.Null(Singleton<LMainSceenManage>.Instance.asstModel);
        }

        /// <summary>E12: a photo wider than its area, and not taller, is shrunk to the area's width with its shape kept.</summary>
        [Fact]
        public void E12_WidePhotoKeepsItsShapeInItsArea()
        {
            Singleton<LMainSceenManage>.Instance.ClipperAddNoose(new UserUploadModel { url = Asset("img/yellow.png") });
            RectTransform canvas = Ui("Canvas", null, typeof(Canvas));
            LCanvasInit screen = Wired<LCanvasInit>(canvas);
            RectTransform area = Ui("PhotoArea", canvas);
            // The area is 2 wide and 8 tall.
            area.sizeDelta = new Vector2(2, 8);
            RawImage photo = Ui("Photo", area, typeof(RawImage)).GetComponent<RawImage>();
            Wired<LClipperAddNooseInit>(canvas, i =>
            {
                i.CutRawImage = Ui("Cut", canvas, typeof(RawImage)).GetComponent<RawImage>();
                Set(i, ("canvasInit", screen), ("lineCamera", new GameObject("LineCamera").AddComponent<Camera>()), ("reaImage", new List<RawImage>()), ("TargetReaImage", photo),
                    ("targetrecRectTransform", photo.rectTransform), ("CLipperAndroid", new Material(Shader.Find("Clipper"))));
            });
            RunUntil(() => photo.texture != null);
            // The photo takes the area's width of 2 and keeps its shape, 2 by 2, instead of
            // stretching to the area's height of 8.
            Assert.Equal((2, 2), (photo.texture.width, photo.texture.height));
        }

        /// <summary>E13: the recorder's clock runs while recording; stopping uploads the video and its cover and puts the video on the page and in the record menu.</summary>
        [Fact]
        public void E13_RecordingTheScreenAddsAVideoToThePage()
        {
            StartOss();
            Open(Page(null, null));
            // The record menu builds its video cells from this prefab.
            Resources.Provide("Prefabs/Bottom/videoGridPrefab", Wired<RVideoGridItem>(null, v => v.rawImg = v.gameObject.AddComponent<FilletImage>()).gameObject);
            RectTransform canvas = Ui("Canvas", null, typeof(Canvas));
            ZoomMenu zoom = Wired<ZoomMenu>(canvas, z => z.lightBtn = Ui("Light", z.transform, typeof(Button)).GetComponent<Button>());
            Wired<MagnifyMenu>(canvas, m => m.zoomMenu = zoom);
            Wired<AssetsMenu>(canvas);
            CanvasGroup texts = Wired<TextBoxMenu>(canvas, t => t.gameObject.AddComponent<CanvasGroup>()).GetComponent<CanvasGroup>();
            // The text box menu is opened so the recorder's dimming of it can be checked.
            texts.GetComponent<TextBoxMenu>().OpenMenu();
            Wired<RightToolsMenu>(canvas, r => Set(r, "selectBg", Ui("Selected", r.transform)));
            YRecordMenu menu = Wired<YRecordMenu>(canvas, y => y.text = Ui("Label", Ui("Tool", y.transform), typeof(Text)).GetComponent<Text>());
            Button Button(RReplayManager r, string name) => Ui(name, r.transform, typeof(Button)).GetComponent<Button>();
            RReplayManager replay = Wired<RReplayManager>(canvas, r =>
            {
                r.videoContent = Ui("Videos", r.transform);
                r.recordMenu = menu;
                (r.pauseBtn, r.playBtn, r.finishBtn, r.finishDisableBtn) = (Button(r, "Pause"), Button(r, "Play"), Button(r, "Finish"), Button(r, "FinishOff"));
                r.redDot = Ui("Dot", r.transform, typeof(Image)).GetComponent<Image>();
                r.text_timeSpend = Ui("Clock", r.transform, typeof(Text)).GetComponent<Text>();
            });
            EngineLoop.RunFrame();

            replay.StartRecord();
            Assert.True(NatCorderU.Core.ScreenRecorder.IsRecording);
            // Recording dims the text box menu to half opacity; stopping restores it to 1.
            Assert.Equal(0.5f, texts.alpha);
            // Waits up to three seconds for the clock to reach one second.
            RunUntil(() => replay.text_timeSpend.text == "00:01", 3f);
            replay.PauseRecord();
            Assert.True(NatCorderU.Core.ScreenRecorder.IsPaused);
            replay.ResumeRecord();
            Assert.False(NatCorderU.Core.ScreenRecorder.IsPaused);
            replay.StopRecord();
            Assert.Equal(1f, texts.alpha);

            // The recorded video is added to the current page once its upload is done.
            RunUntil(() => CoursewareManager.CurrentPM.videos.Count == 1);
            ERecordVideoModel video = CoursewareManager.CurrentPM.videos[0];
            // One second of recording gives a duration of "1".
            Assert.Equal("1", video.duration);
            // The uploaded video matches the local file byte for byte, and its cover is saved
            // locally and uploaded too.
            Assert.Equal(File.ReadAllBytes(video.local_path), Stored(video.oss_url));
            Assert.True(File.Exists(video.local_cover_path));
            RunUntil(() => Stored(video.cover_url) != null);
            // The record menu shows a cell for the same video model.
            Assert.Same(video, replay.videoContent.GetComponentInChildren<RVideoGridItem>().model);
            Assert.True(menu.gameObject.activeSelf);
            Assert.True(CoursewareManager.IsAlter);
            // The clock is back at zero after stopping.
            Assert.Equal("00:00", replay.text_timeSpend.text);
        }

        /// <summary>E14: page music plays at the page's volume; pause, resume, seek and stop act on its channel; the clip is then played again from memory.</summary>
        [Fact]
        public void E14_PageMusicPlaysAtItsVolumeAndItsChannelIsControlled()
        {
            string tone = Asset("sounds/tone.wav");
            int id = NewId();

            // The volume of 40 is the page's music volume, and true starts playing.
            Singleton<CoursewareMusic>.Instance.ResetMusic(id, tone, 40, true);
            RunUntil(() => SoundManager.IsPlaying(SoundType.Background));

            Assert.Equal(40, SoundManager.GetVolume(SoundType.Background));
            // The tone asset is four seconds long; the clip is named after the id.
            Assert.Equal(4f, SoundManager.Length(SoundType.Background));
            Assert.Equal(id.ToString(), SoundManager.AudioClipName(SoundType.Background));
            SoundManager.PauseSound(SoundType.Background);
            Assert.False(SoundManager.IsPlaying(SoundType.Background));
            SoundManager.UnPauseSound(SoundType.Background);
            // Seeking to 3 seconds leaves the play time between 3 and 3.5.
            SoundManager.SetTime(SoundType.Background, 3f);
            Assert.InRange(SoundManager.Time(SoundType.Background), 3f, 3.5f);
            // Passing false stops the music.
            Singleton<CoursewareMusic>.Instance.ResetMusic(id, tone, 40, false);
            Assert.False(SoundManager.IsPlaying(SoundType.Background));
            // Playing the same id again uses the clip already held in memory.
            Sounds.PlaySound(SoundType.Background, id, tone);
            Assert.True(SoundManager.IsPlaying(SoundType.Background));
        }

        /// <summary>E14: downloaded music is kept on disk and found there once the memory cache is gone, with the server copy gone too.</summary>
        [Fact]
        public void E14_DownloadedMusicIsFoundOnDiskAgain()
        {
            int id = NewId();
            // A private copy of the tone, so its server object can be removed below.
            string url = Tone("music" + id);
            Sounds.PlaySound(SoundType.Effect, id, url);
            RunUntil(() => SoundManager.IsPlaying(SoundType.Effect));
            // The download is stored in the music directory as "1-" plus the id plus ".mp3".
            Assert.True(File.Exists(Config.MusicDirectory + "/1-" + id + ".mp3"));
            SoundManager.StopSound(SoundType.Effect);
            lock (Backend.Store)
            {
                Backend.Store.Objects.Remove(global::Backend.Store.AssetsBucket + "/sounds/music" + id + ".wav");
            }
            // A fresh process: the clip cache lives in memory only.
            ((System.Collections.IDictionary)typeof(SoundManager).GetField("soundDic", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();

            Sounds.PlaySound(SoundType.Effect, id, url);
            RunUntil(() => SoundManager.IsPlaying(SoundType.Effect));
        }

        /// <summary>E14: a playing recording counts as playing, is paused with the other sounds for a video and plays on afterwards; it can be left playing.</summary>
        [Fact]
        public void E14_RecordingPausesForAVideoAndPlaysOnAfterwards()
        {
            string tone = Asset("sounds/tone.wav");
            Sounds.PlaySound(SoundType.Record, NewId(), tone);
            Sounds.PlaySound(SoundType.EffectUI, NewId(), tone);
            RunUntil(() => SoundManager.IsPlaying(SoundType.Record) && SoundManager.IsPlaying(SoundType.EffectUI));

            // Turning audio sources off pauses the recording along with the other sounds, and
            // turning them on resumes both.
            Sounds.EnableAudioSource(false);
            Assert.False(SoundManager.IsPlaying(SoundType.Record) || SoundManager.IsPlaying(SoundType.EffectUI));
            Sounds.EnableAudioSource(true);
            Assert.True(SoundManager.IsPlaying(SoundType.Record) && SoundManager.IsPlaying(SoundType.EffectUI));
            // With the second argument true, the recording keeps playing while the other sounds
            // stop.
            Sounds.EnableAudioSource(false, true);
            Assert.True(SoundManager.IsPlaying(SoundType.Record));
            Assert.False(SoundManager.IsPlaying(SoundType.EffectUI));
        }
    }
}
