using System.IO;
using System.Reflection;
using System.Text.Json.Nodes;
using BELREDOR.Courseware;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PB;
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
        private static SoundManager Sounds => Singleton<SoundManager>.Instance;

        /// <summary>A copy of the tone at its own url, so a test can take it away again.</summary>
        private static string Tone(string name)
        {
            lock (Backend.Store)
            {
                Backend.Store.PutObject(global::Backend.Store.AssetsBucket, "sounds/" + name + ".wav", Backend.Store.GetObject(global::Backend.Store.AssetsBucket, "sounds/tone.wav"));
            }
            return Asset("sounds/" + name + ".wav");
        }

        /// <summary>E14: page music plays at the page's volume; pause, resume, seek and stop act on its channel; the clip is then played again from memory.</summary>
        [Fact]
        public void E14_PageMusicPlaysAtItsVolumeAndItsChannelIsControlled()
        {
            string tone = Asset("sounds/tone.wav");
            int id = NewId();

            Singleton<CoursewareMusic>.Instance.ResetMusic(id, tone, 40, true);
            RunUntil(() => SoundManager.IsPlaying(SoundType.Background));

            Assert.Equal(40, SoundManager.GetVolume(SoundType.Background));
            Assert.Equal(4f, SoundManager.Length(SoundType.Background));
            Assert.Equal(id.ToString(), SoundManager.AudioClipName(SoundType.Background));
            SoundManager.PauseSound(SoundType.Background);
            Assert.False(SoundManager.IsPlaying(SoundType.Background));
            SoundManager.UnPauseSound(SoundType.Background);
            SoundManager.SetTime(SoundType.Background, 3f);
            Assert.InRange(SoundManager.Time(SoundType.Background), 3f, 3.5f);
            Singleton<CoursewareMusic>.Instance.ResetMusic(id, tone, 40, false);
            Assert.False(SoundManager.IsPlaying(SoundType.Background));
            Sounds.PlaySound(SoundType.Background, id, tone);
            Assert.True(SoundManager.IsPlaying(SoundType.Background));
        }

        /// <summary>E14: downloaded music is kept on disk and found there once the memory cache is gone, with the server copy gone too.</summary>
        [Fact]
        public void E14_DownloadedMusicIsFoundOnDiskAgain()
        {
            int id = NewId();
            string url = Tone("music" + id);
            Sounds.PlaySound(SoundType.Effect, id, url);
            RunUntil(() => SoundManager.IsPlaying(SoundType.Effect));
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

            Sounds.EnableAudioSource(false);
            Assert.False(SoundManager.IsPlaying(SoundType.Record) || SoundManager.IsPlaying(SoundType.EffectUI));
            Sounds.EnableAudioSource(true);
            Assert.True(SoundManager.IsPlaying(SoundType.Record) && SoundManager.IsPlaying(SoundType.EffectUI));
            Sounds.EnableAudioSource(false, true);
            Assert.True(SoundManager.IsPlaying(SoundType.Record));
            Assert.False(SoundManager.IsPlaying(SoundType.EffectUI));
        }
            /// <summary>Opens the page as the editor and review do: fetched from the backend and made current.</summary>
        private static PageModel Open(JsonObject page)
        {
            Deck(page);
            CoursewareManager.ClearData();
            return Call<PageModel>(cb => CoursewareManager.OpenPage((string)page["page_id"], (pm, loaded) => cb(pm), e => Assert.Fail(e), null));
        }

        /// <summary>E10: the review note bar scrolls a long note left in two copies, stops at a touch and moves with a drag; a short note, numbered at its colons, stands centred.</summary>
        [Fact]
        public void E10_ReviewNoteBarScrollsStopsOnTouchAndCentresAShortNote()
        {
            JsonObject page = Page(null, null);
            page["note"] = new string('字', 80);
            Open(page);
            RectTransform pageRect = Ui("Page", Ui("Canvas", null, typeof(Canvas)));
            pageRect.sizeDelta = new Vector2(1000, 600);
            MScrollText note = NoteBar(pageRect, pageRect);
            RunUntil(() => MScrollText.Instance == note);
            Assert.False(note.gameObject.activeSelf);
            RectTransform first = note.text1.rectTransform, second = note.text2.rectTransform;

            note.Show();
            float start = first.position.x;
            EngineLoop.RunFrames(10);
            Assert.Equal(start - 30, first.position.x, 2);
            Assert.Equal(first.position.x + 80 * 14 + 500, second.position.x, 2);
            note.OnPointerDown(new PointerEventData(null));
            note.OnDrag(new PointerEventData(null) { delta = new Vector2(-40, 0) });
            EngineLoop.RunFrames(5);
            Assert.Equal(start - 70, first.position.x, 2);

            note.Hide();
            CoursewareManager.CurrentPageNote = "一:二";
            note.Show();
            Assert.Equal("   1. 一   2. 二", note.text1.text);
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
            new GameObject("EventSystem", typeof(EventSystem));
            RectTransform view = Ui("Ticker", Ui("Canvas", null, typeof(Canvas)));
            view.gameObject.SetActive(false);
            RectTransform field = Ui("Field", view);
            view.sizeDelta = field.sizeDelta = new Vector2(100, 40);
            LScrollInput input = field.gameObject.AddComponent<LScrollInput>();
            input.textComponent = Ui("Text", field, typeof(Text)).GetComponent<Text>();
            input.placeholder = Ui("Hint", field, typeof(Text)).GetComponent<Text>();
            LScroll ticker = view.gameObject.AddComponent<LScroll>();
            ticker.m_Content = field;
            view.gameObject.SetActive(true);
            EngineLoop.RunFrame();

            ticker.OpenUI();
            EngineLoop.RunFrames(5);
            Assert.True(ticker.isStart);
            Assert.Equal("    " + text + text, input.text);
            Assert.InRange(field.anchoredPosition.x, 100f, 140f);

            input.OnSelect(new BaseEventData(EventSystem.current));
            Assert.False(ticker.isStart);
            Assert.Equal(text, input.text);
            Assert.Equal(0f, field.anchoredPosition.x);
            input.text = "新的说明";
            input.OnDeselect(new BaseEventData(EventSystem.current));
            Assert.Equal("新的说明", CoursewareManager.CurrentPageNote);
            Assert.True(CoursewareManager.IsAlter);

            ticker.CloseUI();
            Assert.False(view.gameObject.activeSelf);
            Assert.Equal(100f, field.rect.width);
        }
    }
}
