// Stand-in for the Spine Unity runtime (namespace Spine.Unity), plain: SkeletonGraphic keeps a
// skeleton and an animation state (see Spine.cs), sets its starting skin and animation on them,
// and draws nothing. The interfaces that the app's src/Spine/Unity files declare are
// not implemented here, as this assembly cannot see them.
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
    }

    public class SkeletonGraphic : MaskableGraphic
    {
        public string initialSkinName = "default";
        public string startingAnimation;
        public bool startingLoop;
        public Skeleton Skeleton { get; private set; }
        public AnimationState AnimationState { get; private set; }
        public bool IsValid => Skeleton != null;

        protected override void Awake()
        {
            base.Awake();
            Initialize(false);
        }

        public void Initialize(bool overwrite)
        {
            if (IsValid && !overwrite)
            {
                return;
            }
            Skeleton = new Skeleton();
            AnimationState = new AnimationState();
            if (!string.IsNullOrEmpty(initialSkinName))
            {
                Skeleton.SetSkin(initialSkinName);
            }
            if (!string.IsNullOrEmpty(startingAnimation))
            {
                AnimationState.SetAnimation(0, startingAnimation, startingLoop);
            }
        }
    }

    public class SkeletonRenderer : MonoBehaviour
    {
    }

    public class MeshGenerator
    {
    }

    public class SkeletonUtility : MonoBehaviour
    {
        public void RegisterConstraint(MonoBehaviour constraint)
        {
        }

        public void UnregisterConstraint(MonoBehaviour constraint)
        {
        }
    }

    public class SkeletonUtilityBone : MonoBehaviour
    {
    }
}
