/*
 * Tests DialogueManager and the Dialogue lifecycle. Dialog<T> adds a dialog component directly to
 * the manager's canvas and hides it, the way a loaded prefab waits. Mask reads the RawImage of the
 * canvas's "Mask Panel" child. The tests check that the manager is a single canvas that survives a
 * scene load, and that a missing prefab is reported as Close. They also check the mask's fades,
 * the order of results from Show, Hide, Operate and Close, and showing a dialog again from its own
 * Hide callback.
 */
using System.Collections.Generic;
using BELREDOR.Dialogue;
using BELREDOR.Misc;
using BELREDOR.PB;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace PictureBooks.Tests
{
    public class DialogueTests : AppTest
    {
        /// <summary>A first-commit dialog put on the dialog canvas in code, hidden as a loaded prefab would wait.</summary>
        internal static T Dialog<T>() where T : Dialogue
        {
            T dialog = Ui<T>(DialogueManager.Instance.transform);
            dialog.gameObject.SetActive(false);
            return dialog;
        }

        private static RawImage Mask => DialogueManager.Instance.transform.Find("Mask Panel").GetComponent<RawImage>();

        [Fact]
        public void Y8_ManagerBuildsOneCanvasThatOutlivesScenesAndReportsCloseForAMissingPrefab()
        {
            DialogueManager manager = DialogueManager.Instance;
            // Instance returns the same manager every time, and the manager also provides an
            // EventSystem and a mask as large as the screen.
            Assert.Same(manager, DialogueManager.Instance);
            Assert.NotNull(Object.FindObjectOfType<EventSystem>());
            Assert.Equal(new Vector2(Screen.width, Screen.height), Mask.rectTransform.rect.size);

            var results = new List<EnumDialogueResult>();
            // No Login prefab is provided, so the callback gets Close at once and no dialog is
            // kept.
            manager.OpenDialogue(EnumDialogue.Login, results.Add);
            Assert.Equal(new[] { EnumDialogueResult.Close }, results);
            Assert.Null(manager.GetDialogue(EnumDialogue.Login));

            // Closing stops the mask catching clicks at once, while its alpha fades to 0 over
            // later frames. Opening restores raycasts and fades to 0.5.
            DialogueManager.CloseMask();
            Assert.False(Mask.raycastTarget);
            RunUntil(() => Mask.color.a == 0f);
            DialogueManager.OpenMask();
            Assert.True(Mask.raycastTarget);
            RunUntil(() => Mathf.Approximately(Mask.color.a, 0.5f));

            var loaded = new List<EnumSceneType>();
            // The delegate is kept in a variable so the same instance can be removed from
            // OnLoadedScene afterwards.
            UnityEngine.Events.UnityAction<EnumSceneType> onLoaded = loaded.Add;
            OMScenesManager.OnLoadedScene += onLoaded;
            var sceneObject = new GameObject("Home panel");
            OMScenesManager.LoadScene(EnumSceneType.Home, LoadSceneMode.Single);
            RunUntil(() => OMScenesManager.CurrentScene == EnumSceneType.Home);
            OMScenesManager.OnLoadedScene -= onLoaded;
            Assert.Equal(new[] { EnumSceneType.Home }, loaded);
            // A Single load destroys the scene's objects, and Unity's overloaded == reports a
            // destroyed object as null.
            Assert.True(sceneObject == null);
            Assert.Same(manager, DialogueManager.Instance);
        }

        [Fact]
        public void Y8_DialogReportsHideOperateAndCloseAfterHidingAndCloseShutsTheMask()
        {
            QuiteDialogue dialog = Dialog<QuiteDialogue>();
            // A second dialog on the canvas means Show has to move the first one to the last
            // sibling index.
            Dialog<SettingDialogue>();
            var results = new List<(EnumDialogueResult, bool)>();
            dialog.onDialogueCompleted = r => results.Add((r, dialog.gameObject.activeSelf));

            // A zero scale checks that Show resets the scale to one.
            dialog.transform.localScale = Vector3.zero;
            dialog.Show();
            Assert.True(dialog.gameObject.activeSelf);
            Assert.Equal(Vector3.one, dialog.transform.localScale);
            Assert.Equal(dialog.transform.parent.childCount - 1, dialog.transform.GetSiblingIndex());

            dialog.Hide();
            dialog.Show();
            dialog.Operate();
            DialogueManager.OpenMask();
            dialog.Show();
            dialog.Close();
            Assert.False(dialog.gameObject.activeSelf);
            Assert.False(Mask.raycastTarget);
            // Each callback runs after the dialog has been hidden, and Close also turns the mask's
            // raycasts off, even though OpenMask ran just before.
            Assert.Equal(new[] { (EnumDialogueResult.Hide, false), (EnumDialogueResult.Operate, false), (EnumDialogueResult.Close, false) }, results);
        }

        /// <summary>LGameInit's low-memory flow: ShowDetail shows a hidden dialog, and a Hide callback may show it again.</summary>
        [Fact]
        public void Y8_ShowDetailShowsTheDialogAgainFromItsHideCallback()
        {
            LowMemory dialog = Dialog<LowMemory>();
            dialog.title = Ui<Text>(dialog.transform);
            dialog.ReturnTitle = Ui<Text>(dialog.transform);
            // The Hide callback shows the dialog again with the failure message and its index -1.
            dialog.onDialogueCompleted = r => dialog.ShowDetail(-1, "自动保存失败，退出程序或重试！");

            dialog.ShowDetail(0, "自动保存完成，退出程序或忽略提示！");
            Assert.True(dialog.gameObject.activeSelf);
            Assert.Equal("忽 略", dialog.ReturnTitle.text);

            // Hide reports through the callback, which shows the dialog again, so it stays active
            // with the retry title and return label.
            dialog.Hide();
            Assert.True(dialog.gameObject.activeSelf);
            Assert.Equal(("自动保存失败，退出程序或重试！", "重 试"), (dialog.title.text, dialog.ReturnTitle.text));
        }
    }
}
