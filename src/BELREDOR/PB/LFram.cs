/*
 * Draws a pooled frame object over UI target transforms, one frame per target, on an overlay
 * canvas that is built on first use. CreatFrame takes a frame from LGameobjectPool, sizes it to
 * the target's rect times the target's own scale and the page controller's scale, and records the
 * pair in frameDic. DelteFrame and Clear hand frames back to the pool and drop their entries.
 * Update, called with elapsed time, moves each frame to its target's world position once the
 * gathered time passes the interval. frameDic is created in Init, which the singleton base
 * constructor runs, so it exists once Instance is read.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PB
{
    public class LFram : SingletonNotMono<LFram>
    {
        Dictionary<Transform, Transform> frameDic;
        Transform _frameCanvas;

        public Transform FrameCanvas
        {
            get
            {
                // Unity's == also reports a destroyed canvas as null, so a new canvas is built if
                // the old one was destroyed.
                if (_frameCanvas == null)
                {
                    GameObject obj = new GameObject("Fram Canvas");
                    obj.layer = 9;
                    Canvas canvas = obj.AddComponent<Canvas>();
                    canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                    canvas.pixelPerfect = true;
                    canvas.sortingLayerName = "Dialogue";
                    canvas.sortingOrder = 1000;
                    obj.AddComponent<CanvasScaler>();
                    _frameCanvas = obj.transform;
                }
                return _frameCanvas;
            }
        }

        public override void Init()
        {
            frameDic = new Dictionary<Transform, Transform>();
        }

        /// <summary>
        /// A target that already has a frame is left as it is; the target must be a RectTransform,
        /// because its sizeDelta is read.
        /// </summary>
        public void CreatFrame(Transform traget)
        {
            if (!frameDic.ContainsKey(traget))
            {
                GameObject go = LGameobjectPool.Instance.Get(BELREDOR.PB.ObjectType.Frame);
                RectTransform frame = go.transform as RectTransform;
                frame.SetParent(FrameCanvas);
                RectTransform rect = traget as RectTransform;
                Vector2 rectSize = rect.sizeDelta;
                Vector3 localScale = rect.localScale;
                localScale.x = Mathf.Abs(localScale.x);
                Vector3 pageScale = BELREDOR.Misc.Singleton<BELREDOR.PB.LpageCtrl>.Instance.transform.localScale;
                // Example: a 200x100 target with scale (-0.5, 1, 1) under a page scale of (2, 2,
                // 1) gets a 200x200 frame, from |200*0.5*2| and |100*1*2|.
                frame.sizeDelta = new Vector2(Mathf.Abs(rectSize.x * localScale.x * pageScale.x),
                    Mathf.Abs(rectSize.y * localScale.y * pageScale.y));
                frame.position = rect.position;
                // The frame takes the target's local rotation, not its world rotation.
                frame.localRotation = rect.localRotation;
                frameDic[traget] = frame;
            }
        }

        public bool DelteFrame(Transform traget)
        {
            if (frameDic.ContainsKey(traget))
            {
                // A frame already destroyed is not returned to the pool, as in Clear.
                if (frameDic[traget] != null)
                    LGameobjectPool.Instance.Release(BELREDOR.PB.ObjectType.Frame, frameDic[traget].gameObject);
                frameDic.Remove(traget);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Time gathered since the last sync; it is reset to 0 after each sync, so any excess over
        /// the interval is dropped.
        /// </summary>
        float targetTime;
        /// <summary>
        /// 多久更新一次
        /// </summary>
        /// <param name="erasureSeconds">逝去世间</param>
        /// <param name="intervalSeconds">间隔时间</param>
        public void Update(float erasureSeconds, float intervalSeconds)
        {
            if (frameDic == null || frameDic.Count == 0) return;
            targetTime += erasureSeconds;
            if (targetTime > intervalSeconds)
            {
                foreach (KeyValuePair<Transform, Transform> item in frameDic)
                {
                    // Pairs whose target or frame was destroyed are skipped, but they stay in
                    // frameDic until DelteFrame or Clear removes them.
                    if (item.Key != null && item.Value != null)
                    {
                        item.Value.transform.position = item.Key.position;
                    }
                }
                targetTime = 0;
            }
        }

        public void Clear()
        {
            foreach (KeyValuePair<Transform, Transform> item in frameDic)
            {
                if (item.Value != null)
                {
                    LGameobjectPool.Instance.Release(BELREDOR.PB.ObjectType.Frame, item.Value.gameObject);
                }
            }
            // Frames that were already destroyed are only dropped from the map, not pooled.
            frameDic.Clear();
        }
    }
}
