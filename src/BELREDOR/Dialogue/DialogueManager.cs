/*
 * Builds, on first access, one overlay canvas that outlives scene loads and holds a dimming mask
 * plus every dialog, and keeps one dialog per EnumDialogue value, created from a prefab under
 * Prefabs/Dialogues named after that value. OpenDialogue and GetDialogue create the dialog or
 * reuse the stored one. The ShowDetail overloads and HideDialogue act only on dialogs already
 * stored, so one of those two must run for a type first. Showing a dialog raises the mask and
 * hiding one lowers it.
 */
using BELREDOR.Misc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace BELREDOR.Dialogue
{
    /// <summary>
    /// 对话框管理
    /// </summary>
    public class DialogueManager : MonoBehaviour
    {
        /// <summary>
        /// Static so OpenMask and CloseMask can reach it without the instance; it stays null until
        /// Instance first builds the canvas, and until then both helpers do nothing.
        /// </summary>
        private static RawImage maskImage;

        private static DialogueManager instance;
        /// <summary>
        /// 获取实例
        /// </summary>
        public static DialogueManager Instance
        {
            get
            {
                // Unity's overloaded == also counts a destroyed component as null, so a destroyed
                // manager leads to a fresh canvas here.
                if (instance == null)
                {
                    GameObject MyCanvas = new GameObject("Dialogue Canvas");
                    MyCanvas.layer = 9;

                    Canvas canvas = MyCanvas.AddComponent<Canvas>();
                    canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                    canvas.pixelPerfect = true;
                    canvas.sortingLayerName = "Dialogue";
                    // On the "Dialogue" sorting layer, a high order draws this overlay canvas
                    // above overlay canvases with lower orders.
                    canvas.sortingOrder = 1000;

                    CanvasScaler scaler = MyCanvas.AddComponent<CanvasScaler>();
                    scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                    // With a 2048x1536 reference and width and height weighted equally, a 1024x768
                    // screen gives a scale factor of 0.5.
                    scaler.referenceResolution = new Vector2(2048, 1536);
                    scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                    scaler.matchWidthOrHeight = 0.5f;

                    // The raycaster lets this canvas take clicks, which is what allows the mask to
                    // block input to UI beneath it.
                    MyCanvas.AddComponent<GraphicRaycaster>();

                    //创建遮罩
                    GameObject MyPanel = new GameObject("Mask Panel");
                    RectTransform rect = MyPanel.AddComponent<RectTransform>();
                    rect.SetParent(MyCanvas.GetComponent<Transform>());
                    // Anchors from zero to one stretch the mask over the whole canvas.
                    rect.anchorMin = Vector2.zero;
                    rect.anchorMax = Vector2.one;
                    rect.pivot = Vector2.one / 2;
                    rect.localPosition = Vector3.zero;
                    rect.SetAnchor(0, 0, 0, 0);
                    rect.localScale = Vector3.one;
                    MyPanel.AddComponent<CanvasRenderer>();
                    maskImage = MyPanel.AddComponent<RawImage>();
                    // The mask starts half opaque; OpenMask and CloseMask later tween its alpha
                    // between 0.5 and 0.
                    maskImage.color = new Color(1, 1, 1, 0.5f);

                    // Adds an EventSystem only when the scene has none, so UI input works without
                    // creating a second one.
                    if (FindObjectOfType<EventSystem>() == null)
                    {
                        GameObject obj = new GameObject("EventSystem");
                        obj.AddComponent<EventSystem>();
                        obj.AddComponent<StandaloneInputModule>();
                    }
                    // The manager sits on the canvas, so dialogs created under its transform are
                    // drawn by this canvas.
                    instance = MyCanvas.AddComponent<DialogueManager>();
                    instance.dialogueDic = new Dictionary<int, Dialogue>();

                    // Cached dialogs are children of the canvas, so they survive scene loads along
                    // with it.
                    DontDestroyOnLoad(MyCanvas);
                }
                return instance;
            }
        }

        /// <summary>
        /// Keyed by the int value of EnumDialogue, holding at most one dialog per type.
        /// </summary>
        private Dictionary<int, Dialogue> dialogueDic;


        /// <summary>
        /// If the prefab cannot be created, this logs an error, reports Close to onCompleted and
        /// returns without raising the mask or caching anything. Each call replaces the dialog's
        /// previous completion callback.
        /// </summary>
        public void OpenDialogue(EnumDialogue enumDialogue, UnityAction<EnumDialogueResult> onCompleted = null)
        {
            Dialogue dialogue = null;
            int dialogueType = (int)enumDialogue;
            if (!dialogueDic.ContainsKey(dialogueType))
            {
                dialogue = OMUtil.CreateGameObject<Dialogue>("Prefabs/Dialogues/" + enumDialogue.ToString(), Vector3.zero, Quaternion.identity, transform);
                if (dialogue == null)
                {
                    Debug.LogError("预制件不存在：Prefabs/Dialogues/" + enumDialogue);
                    if (onCompleted != null)
                    {
                        onCompleted(EnumDialogueResult.Close);
                    }
                    return;
                }
                dialogueDic.Add(dialogueType, dialogue);
            }
            else
            {
                dialogue = dialogueDic[dialogueType];
            }

            OpenMask();
            dialogue.onDialogueCompleted = onCompleted;
            dialogue.Show();
        }
        /// <summary>
        /// Does nothing for a type that has not been created through OpenDialogue or GetDialogue.
        /// </summary>
        public void ShowDetail(EnumDialogue enumDialogue, int code, string msg)
        {
            int dialogueType = (int)enumDialogue;
            if (dialogueDic.ContainsKey(dialogueType))
            {
                OpenMask();
                dialogueDic[dialogueType].ShowDetail(code, msg);
            }
        }

        public void ShowDetail(EnumDialogue enumDialogue, string msg, UnityAction<bool> callBack, string btnName = null)
        {
            int dialogueType = (int)enumDialogue;
            if (dialogueDic.ContainsKey(dialogueType))
            {
                OpenMask();
                dialogueDic[dialogueType].ShowDetail(msg, callBack, btnName);
            }
        }

        public void HideDialogue(EnumDialogue enumDialogue)
        {
            // The mask closes before the lookup, so it fades out even when no dialog of that type
            // exists.
            CloseMask();
            int dialogueType = (int)enumDialogue;
            if (dialogueDic.ContainsKey(dialogueType))
            {
                dialogueDic[dialogueType].Hide();
            }
        }

        public static void OpenMask()
        {
            if (maskImage != null)
            {
                // The alpha tweens over 0.2 seconds, but the raycast flag takes effect at once, so
                // clicks are blocked even before the fade finishes.
                maskImage.DOFade(0.5f, 0.2f);
                maskImage.raycastTarget = true;
            }
        }

        public static void CloseMask()
        {
            if (maskImage != null)
            {
                maskImage.DOFade(0, 0.2f);
                maskImage.raycastTarget = false;
            }
        }

        /// <summary>
        /// Calls Dispose on every cached dialog when the manager is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if (dialogueDic == null)
                return;
            foreach (Dialogue item in dialogueDic.Values)
            {
                item.Dispose();
            }
            dialogueDic.Clear();
        }

        /// <summary>
        /// Creates or reuses a dialog like OpenDialogue does, but does not show it or touch the
        /// mask. If the prefab is missing, it returns null and caches nothing, so a later call
        /// tries again.
        /// </summary>
        public Dialogue GetDialogue(EnumDialogue enumDialogue)
        {
            Dialogue dialogue = null;
            int dialogueType = (int)enumDialogue;
            if (!dialogueDic.ContainsKey(dialogueType))
            {
                dialogue = OMUtil.CreateGameObject<Dialogue>("Prefabs/Dialogues/" + enumDialogue.ToString(), Vector3.zero, Quaternion.identity, transform);
                if (dialogue != null)
                {
                    dialogueDic.Add(dialogueType, dialogue);
                }
            }
            else
            {
                dialogue = dialogueDic[dialogueType];
            }
            return dialogue;
        }
    }
}
