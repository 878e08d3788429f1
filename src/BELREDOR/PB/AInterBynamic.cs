using System.Collections.Generic;
using BELREDOR.Misc;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Service;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BELREDOR.PB
{
    /// <summary>
    /// 动图(骨骼动画)元素的交互组件：动作、皮肤、循环、镜像、透明度与点击声音
    /// </summary>
    public class AInterBynamic : AInterBase
    {
        /// <summary>
        /// Sound id of the figure sound playing on the EffectUI channel; -1 when none.
        /// </summary>
        public static int currentPlaySound = -1;

        public Text MText;
        public AssetItemTrigger assetItemTrigger;
        public DynamicProperties MProperties = new DynamicProperties();
        private SkeletonGraphic skeletonGraphic;

        public int TaskId { get; private set; }
        public string ActionName { get; private set; }
        public string SkinName { get; private set; }
        public bool IsLoop { get; private set; }
        /// <summary>
        /// 1 when mirrored, as EDynamicModel.flip stores it.
        /// </summary>
        public int MirrorId { get; private set; }
        /// <summary>
        /// 0 to 1.
        /// </summary>
        public float Transparency { get; private set; }

        public override ElementType MInterType
        {
            get { return ElementType.Dynamic; }
        }

        /// <summary>
        /// A tap on the editor trigger plays the action again. Review clears the trigger first, so
        /// there taps only go through the review trigger.
        /// </summary>
        public void SetAction()
        {
            if (assetItemTrigger != null)
            {
                assetItemTrigger.onSingleClick -= PlayAction;
                assetItemTrigger.onSingleClick += PlayAction;
            }
        }

        /// <summary>
        /// Empty action and skin names keep the figure's own starting animation and skin.
        /// transparency is 0 to 255.
        /// </summary>
        public void Init(int taskId, SkeletonGraphic skeleton, string action, string skin, bool isLoop = true, int mirrorId = 0, int transparency = 255)
        {
            TaskId = taskId;
            skeletonGraphic = skeleton;
            skeleton.Initialize(false);
            ActionName = string.IsNullOrEmpty(action) ? skeleton.startingAnimation : action;
            SkinName = string.IsNullOrEmpty(skin) ? skeleton.initialSkinName : skin;
            IsLoop = isLoop;
            MirrorId = mirrorId;
            Transparency = transparency / 255f;
            if (!string.IsNullOrEmpty(SkinName))
            {
                skeleton.Skeleton.SetSkin(SkinName);
            }
            skeleton.Skeleton.FlipX = MirrorId == 1;
            Color color = skeleton.color;
            skeleton.color = new Color(color.r, color.g, color.b, Transparency);
            PlayAction(transform);
        }

        public void Init(DynamicProperties properties)
        {
            MProperties = properties;
        }

        public void Mirror()
        {
            MirrorId = MirrorId == 1 ? 0 : 1;
            skeletonGraphic.Skeleton.FlipX = MirrorId == 1;
        }

        /// <summary>
        /// Plays the figure's own sound on the EffectUI channel; a figure without one stays silent.
        /// </summary>
        public void PlaySound()
        {
            if (MProperties.soundId == 0 || string.IsNullOrEmpty(MProperties.soundUrl))
            {
                return;
            }
            currentPlaySound = MProperties.soundId;
            Singleton<SoundManager>.Instance.PlaySound(SoundType.EffectUI, MProperties.soundId, MProperties.soundUrl);
        }

        /// <summary>
        /// The textures of the figure's bundle, one per action, in the order of their numbered
        /// names; nothing is handed back when the bundle cannot be loaded.
        /// </summary>
        public IEnumerator<float> LoadActionTexture(UnityAction<List<Texture>> callback)
        {
            AssetBundle bundle = null;
            bool done = false;
            ABServices.LoadBynamicAB(TaskId, ab =>
            {
                bundle = ab;
                done = true;
            }, error =>
            {
                Debug.LogWarning(error);
                done = true;
            });
            while (!done)
            {
                yield return 0f;
            }
            if (bundle != null)
            {
                callback(new List<Texture>(ABServices.SortAB<Texture>(bundle) ?? new Texture[0]));
            }
        }

        public override Properties Properties()
        {
            return MProperties;
        }

        private void PlayAction(Transform tapped)
        {
            if (skeletonGraphic != null && !string.IsNullOrEmpty(ActionName))
            {
                skeletonGraphic.AnimationState.SetAnimation(0, ActionName, IsLoop);
            }
        }
    }
}
