using System.Linq;
using BELREDOR.Dialogue;
using BELREDOR.Misc;
using BELREDOR.PB;
using BELREDOR.PictureBooks.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PictureBooks.Tests
{
    /// <summary>
    /// Base of the dialog screen tests: dialog prefabs built in code and provided where
    /// DialogueManager loads them ("Prefabs/Dialogues/&lt;kind&gt;"), the parts a dialog's code
    /// reads, and the home screen the dialogs are opened over.
    /// </summary>
    public abstract class DialogTest : ServiceTest
    {
        /// <summary>A button set on its field, with the label its code reads from child 0.</summary>
        protected static Button WireButton(Component owner, string field)
        {
            Button button = Wire<Button>(owner, field);
            Ui<Text>(button);
            return button;
        }

        /// <summary>Starts a dialog prefab: an inactive root holding T, as the dialogs wait until shown.</summary>
        protected static T NewPrefab<T>() where T : Dialogue
        {
            var go = new GameObject(typeof(T).Name, typeof(RectTransform));
            go.SetActive(false);
            return go.AddComponent<T>();
        }

        protected static void Provide(EnumDialogue kind, Component prefab) => Resources.Provide("Prefabs/Dialogues/" + kind, prefab.gameObject);

        /// <summary>The dialog of that kind on the dialog canvas, loaded from its prefab on first use.</summary>
        protected static T Get<T>(EnumDialogue kind) where T : Dialogue => (T)DialogueManager.Instance.GetDialogue(kind);

        /// <summary>The part named name in a dialog's copy.</summary>
        protected static C Part<C>(Component owner, string name) where C : Component =>
            owner.GetComponentsInChildren<C>(true).First(c => c.name == name);

        protected static string Label(Component owner, string button) => Part<Button>(owner, button).transform.GetChild(0).GetComponent<Text>().text;

        /// <summary>The notice dialog (UserRecommend) that screens show their messages in.</summary>
        protected static void ProvideNotice()
        {
            var notice = NewPrefab<UserRecommendDialogue>();
            Wire<Text>(notice, "recommendText");
            Wire<RawImage>(notice, "dialogueBg");
            Provide(EnumDialogue.UserRecommend, notice);
        }

        protected static string Notice => Part<Text>(Get<UserRecommendDialogue>(EnumDialogue.UserRecommend), "recommendText").text;

        /// <summary>The confirm dialog (UserDelete) with its title.</summary>
        protected static void ProvideConfirm()
        {
            var confirm = NewPrefab<UserDeleteDialogue>();
            Wire<Text>(confirm, "title");
            Provide(EnumDialogue.UserDelete, confirm);
        }

        /// <summary>
        /// The home scene with the home screen's header (avatar, name) and menu rects. Its
        /// OnEnable, which sets up the space toggles and the activity space, belongs to the home
        /// screen's own tests, so the component stays disabled here.
        /// </summary>
        protected static HomeManager OnHome()
        {
            OMScenesManager.LoadScene(EnumSceneType.Home, LoadSceneMode.Single);
            EngineLoop.RunFrame();
            var go = new GameObject("Home", typeof(RectTransform));
            go.SetActive(false);
            HomeManager home = go.AddComponent<HomeManager>();
            home.enabled = false;
            home.userName = Ui<Text>(home);
            home.userAvatar = Ui<FilletImage>(home);
            home.userRect = Ui<RectTransform>(home);
            home.contentRect = Ui<RectTransform>(home);
            go.SetActive(true);
            return home;
        }
    }
}
