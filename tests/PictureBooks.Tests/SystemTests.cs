/*
 * Tests of SystemServices: the time-lock window, cache size and clearing, and sending feedback.
 * The constructor routes timer calls into a queue, so tests can wait for each call and check it.
 * Dispose turns the lock off and removes the handler, so the next test starts unlocked.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.Json;
using BELREDOR.Dialogue;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.Service;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PictureBooks.Tests
{
    public class SystemTests : AppTest
    {
        /// <summary>
        /// Each value the lock timer passes to timerHandler, in order.
        /// </summary>
        private readonly ConcurrentQueue<bool> timerCalls = new ConcurrentQueue<bool>();

        public SystemTests()
        {
            SystemServices.timerHandler = timerCalls.Enqueue;
        }

        public override void Dispose()
        {
            SystemServices.CloseTimeLock(true);
            SystemServices.timerHandler = null;
            base.Dispose();
        }

        [Fact]
        public void Y2_LockWindowAcrossMidnightLocksAtOnceWhenNowIsInside()
        {
            // From this hour to 00:30, or just after midnight from 23:00 to 01:00: both cross midnight.
            int[] window = DateTime.Now.Hour >= 1 ? new[] { DateTime.Now.Hour, 0, 0, 30 } : new[] { 23, 0, 1, 0 };
            // The current time is always inside the window. At 14:20 it runs from 14:00 to 00:30;
            // at 00:20 from 23:00 to 01:00.
            SystemServices.SetTimeLock(window[0], window[1], window[2], window[3]);

            RunUntil(() => !timerCalls.IsEmpty);
            // Exactly one timer call, with true.
            Assert.Equal(new[] { true }, timerCalls);
            Assert.True(SystemServices.IsTimeLock);
            Assert.Equal(window, SystemServices.GetTimers());

            // CloseTimeLock(false) keeps TimeLock stored as 1. Only true turns the lock off and
            // stores 0, and neither one clears the window.
            SystemServices.CloseTimeLock(false);
            Assert.Equal(1, PlayerPrefs.GetInt("TimeLock"));
            SystemServices.CloseTimeLock(true);
            Assert.False(SystemServices.IsTimeLock);
            Assert.Equal(0, PlayerPrefs.GetInt("TimeLock"));
            Assert.Equal(window, SystemServices.GetTimers());
        }

        [Fact]
        public void Y4_CacheSizeCountsBundlesInTaskFoldersAndClearingEmptiesIt()
        {
            // Before the first request there is no HTTP cache folder.
            Assert.Equal(0f, SystemServices.CacheSize);
            string bundle = Config.DynamicDirectory + "/12/12-2.assetbundle";
            // 1 + 2 + 0.5 + 0.5 MiB makes 4. Bundles in the AB directory and in a figure's folder
            // under the dynamic directory both count.
            Write(Config.ABDirectory + "/1.assetbundle", 1024 * 1024);
            Write(bundle, 2 * 1024 * 1024);
            Write(Config.ImageDirectory + "/cover.jpg", 512 * 1024);
            Write(Application.persistentDataPath + "/HTTPCache/response", 512 * 1024);
            Assert.Equal(4f, SystemServices.CacheSize);

            SystemServices.ClearCache();
            // Clearing also removes the bundle inside the figure's folder.
            Assert.False(File.Exists(bundle));
            Assert.Equal(0f, SystemServices.CacheSize);
        }

        private static void Write(string path, int bytes)
        {
            // The folder is created first; for example, the figure folder "12" does not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[bytes]);
        }

        [Fact]
        public void Y5_FeedbackFormSendsTheModelToTheBackendAndHidesAfterASecond()
        {
            UseBackend();
            UserFeedbackDialogue dialog = DialogueTests.Dialog<UserFeedbackDialogue>();
            Transform t = dialog.transform;
            (dialog.anonymousToggle, dialog.userDataRect, dialog.feedbackRect) = (Ui<Toggle>(t), Ui<RectTransform>(t), Ui<RectTransform>(t));
            dialog.submitRect = Ui<Button>(t).transform as RectTransform;
            (dialog.sucessObj, dialog.opitonsObj) = (new GameObject("Success"), new GameObject("Options"));
            dialog.sucessObj.SetActive(false);
            (dialog.feedBackContent, dialog.userName, dialog.userPhone, dialog.userEmail) = (Ui<InputField>(t), Ui<InputField>(t), Ui<InputField>(t), Ui<InputField>(t));
            EnumDialogueResult? result = null;
            // The completion result is captured, so the test can wait for the dialog to hide
            // itself.
            dialog.onDialogueCompleted = r => result = r;

            dialog.Show();
            // A fresh id in the content picks this test's entry out of all the feedback the
            // backend holds.
            string id = Guid.NewGuid().ToString(), content = "画笔太细了 " + id;
            (dialog.feedBackContent.text, dialog.userName.text, dialog.userPhone.text) = (content, "王老师", "13912345678");
            dialog.OnSubmitBtnClick();
            // Submitting shows the success view and hides the options at once.
            Assert.True(dialog.sucessObj.activeSelf);
            Assert.False(dialog.opitonsObj.activeSelf);

            JsonElement sent = default;
            // Waits until the feedback reaches the backend, then parses it to check the fields
            // content, user_name and mobile.
            RunUntil(() =>
            {
                lock (Backend.Store)
                {
                    string json = Backend.Store.Feedback.FirstOrDefault(f => f.Contains(id));
                    if (json != null)
                    {
                        sent = JsonDocument.Parse(json).RootElement;
                    }
                    return json != null;
                }
            });
            Assert.Equal((content, "王老师", "13912345678"), (sent.GetProperty("content").GetString(), sent.GetProperty("user_name").GetString(), sent.GetProperty("mobile").GetString()));
            // The dialog then hides itself, reports Hide, and resets the success view.
            RunUntil(() => result == EnumDialogueResult.Hide);
            Assert.False(dialog.gameObject.activeSelf);
            Assert.False(dialog.sucessObj.activeSelf);
        }

        [Fact]
        public void Y5_FeedbackReportsTheServerCodeOrMinusOneWhenTheServerIsUnreachable()
        {
            UseBackend();
            var codes = new ConcurrentQueue<int>();
            // Codes are queued in the order the callbacks arrive.
            SystemServices.Feedback(new FeedbackModel { content = "ok " + Guid.NewGuid() }, (code, msg) => codes.Enqueue(code));
            RunUntil(() => codes.Count == 1);
            // Port 9 on loopback, where nothing is expected to answer, so the request cannot reach
            // a server.
            Config.API.localWebSite = "http://127.0.0.1:9/";
            SystemServices.Feedback(new FeedbackModel { content = "lost" }, (code, msg) => codes.Enqueue(code));
            RunUntil(() => codes.Count == 2);
            // 0 for the accepted request and -1 for the unreachable one.
            Assert.Equal(new[] { 0, -1 }, codes);
        }
    }
}
