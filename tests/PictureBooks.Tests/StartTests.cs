/*
 * Tests of the app as the player starts it, of low-memory handling, of quitting, and of the undo
 * history's singleton under two threads. Stored checks whether an upload url has reached the
 * backend's object store. The tests wait on it with RunUntil, since uploads arrive later. The
 * thread test holds the singleton's own lock so that both threads meet at it. Step is a minimal
 * undoable command that shows whether low memory cleared the undo history.
 */
using System.Linq;
using System.Reflection;
using System.Threading;
using BELREDOR.Dialogue;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using BELREDOR.Service;
using UnityEngine;
using Xunit;

namespace PictureBooks.Tests
{
    /// <summary>The start as the player runs it, low memory and quit.</summary>
    public class StartTests : ServiceTest
    {
        private static bool Stored(string url)
        {
            lock (Backend.Store)
            {
                // Store keys are a bucket, a "/" and a path. The part after the first "/" is
                // matched against the url's end, so key "picturebooks/others/a.bin" matches a url
                // ending in "/others/a.bin".
                return Backend.Store.Objects.Keys.Any(k => url.EndsWith("/" + k.Substring(k.IndexOf('/') + 1)));
            }
        }

        [Fact]
        public void S1_StartChecksTheVersionThenOpensCloudStorageAndTheRememberedUser()
        {
            UseBackend();
            UserBaseModel user = SignIn();
            // The lock is stored as on before start, so start must restore it, as checked at the
            // end.
            PlayerPrefs.SetInt("TimeLock", 1);
            // Only messages sent after this count are searched for "start".
            int published = Backend.MqttMessages.Count;

            Player.Program.Start();
            // Waits until both the version check and the remembered user are loaded.
            RunUntil(() => PictureBookManager.IsCheckVersion && UserServices.CurrentUserInfo?.user_id == user.user_id);

            Assert.Equal(user.phone, UserServices.CurrentUser.phone);
            // An upload made after start returns a url at once and reaches the store later, which
            // shows that storage was opened.
            string url = OssServices.PutObjectFromBytes(new byte[] { 1, 2, 3 }, ".bin");
            Assert.StartsWith("http://", url);
            RunUntil(() => Stored(url));
            RunUntil(() => Backend.MqttMessages.Skip(published).Any(m => m.Text == "start"));
            Assert.True(SystemServices.IsTimeLock);
            Assert.NotNull(Object.FindObjectOfType<AudioListener>());
        }

        [Fact]
        public void S2_LowMemoryFreesTheTextureCacheThePoolAndTheUndoHistory()
        {
            Player.Program.Start();
            EngineLoop.RunFrame();
            var texture = new Texture2D(2, 2);
            // The texture cache, the object pool and the undo history are filled, so low memory
            // has something to free.
            SingletonNotMono<LtextureResourePool>.Instance.AddPoolResoure("cached", "page", texture);
            var pooled = new GameObject("pooled");
            LGameobjectPool.Instance.Release(ObjectType.PageItem, pooled);
            var undone = new bool[1];
            CommandManager.Instance.SetCurrentComment("page");
            CommandManager.Instance.ExecuteCommand(new Step(undone));

            Application.RaiseLowMemory();

            bool hit = false;
            // A cache hit would call the first callback; after low memory it must not.
            SingletonNotMono<LtextureResourePool>.Instance.Get("cached", "page", new LResourceArgs<Texture2D>(t => hit = true, e => { }));
            Assert.False(hit);
            // Unity's overloaded == makes a destroyed object equal null, so this shows that the
            // pool destroyed the object.
            Assert.True(pooled == null);
            // Undo after the history was cleared must leave the step not undone.
            CommandManager.Instance.UnDoCommand();
            Assert.False(undone[0]);
        }

        /// <summary>The undo history is one object, also when two threads first ask for it at the same moment.</summary>
        [Fact]
        public void S2_TwoThreadsFirstAskingForTheUndoHistoryGetTheSameOne()
        {
            // The static lock object the singleton takes around creating its instance, read by
            // reflection.
            object gate = typeof(SingletonNotMono<CommandManager>).GetField("m_objectLock", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var got = new CommandManager[2];
            ThreadStart[] asks = Enumerable.Range(0, 2).Select(i => (ThreadStart)(() => got[i] = CommandManager.Instance)).ToArray();
            // Asked once before, so that the threads have nothing to wait for but the lock.
            asks[0]();
            asks[1]();
            // Clears the instance, so each thread finds none and has to create it.
            SetStatic(typeof(SingletonNotMono<CommandManager>), "_instance", null);
            Thread[] askers = asks.Select(ask => new Thread(ask)).ToArray();
            // While the test holds the lock, both threads block inside creation after both have
            // seen no instance. Only then are they released.
            lock (gate)
            {
                foreach (Thread asker in askers)
                {
                    asker.Start();
                }
                // Both found none and wait at the lock.
                SpinWait.SpinUntil(() => askers.All(a => a.ThreadState == ThreadState.WaitSleepJoin));
            }
            foreach (Thread asker in askers)
            {
                asker.Join();
            }
            // The second thread to get the lock must find the first thread's instance.
            Assert.Same(got[0], got[1]);
        }

        [Fact]
        public void S3_QuitClosesTheUploadQueueAndDropsTheCaches()
        {
            UseBackend();
            Player.Program.Start();
            OssServices.Initialized();
            // An upload that reaches the store shows the queue works before quit.
            RunUntil(() => Stored(OssServices.PutObjectFromBytes(new byte[] { 4 }, ".bin")));
            // Loads category 1, so there is a cached asset for quit to drop.
            Call<EnumLoadState>(cb => AssetsManager.LoadCategory(BELREDOR.PB.EnumAssetType.Category, 1, (state, total) => cb(state)));
            Assert.NotNull(AssetsManager.GetCategory(BELREDOR.PB.EnumAssetType.Category, 1));

            Application.Quit();
            EngineLoop.RunFrame();

            Assert.Null(AssetsManager.GetCategory(BELREDOR.PB.EnumAssetType.Category, 1));
            // An upload made after quit still returns a url, but its object must not arrive even
            // after 20 frames.
            string late = OssServices.PutObjectFromBytes(new byte[] { 5 }, ".bin");
            EngineLoop.RunFrames(20);
            Assert.False(Stored(late));
        }

        [Fact]
        public void S3_BackKeyAsksBeforeQuitting()
        {
            var prefab = new GameObject("Quite", typeof(RectTransform));
            prefab.AddComponent<QuiteDialogue>();
            // Provided at the resources path used for ScenesQuite, so the back key has a dialog to
            // open.
            Resources.Provide("Prefabs/Dialogues/" + EnumDialogue.ScenesQuite, prefab);
            Player.Program.Start();
            EngineLoop.RunFrame();

            Input.PressKey(KeyCode.Escape);
            EngineLoop.RunFrame();
            Dialogue asked = DialogueManager.Instance.GetDialogue(EnumDialogue.ScenesQuite);
            Assert.True(asked.gameObject.activeSelf);
            // The first back press only asks; nothing quits yet.
            Assert.False(EngineLoop.QuitRequested);

            // Confirming the dialog is what requests the quit.
            asked.Operate();
            Assert.True(EngineLoop.QuitRequested);
        }

        /// <summary>An undoable step that records whether it was undone.</summary>
        private sealed class Step : ICommand
        {
            /// <summary>
            /// Shared with the test; index 0 becomes true once UnDo runs.
            /// </summary>
            private readonly bool[] undone;

            public Step(bool[] undone)
            {
                this.undone = undone;
            }

            public void Execute()
            {
            }

            public void UnDo()
            {
                undone[0] = true;
            }

            public void Clear()
            {
            }
        }
    }
}
