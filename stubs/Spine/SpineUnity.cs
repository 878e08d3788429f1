// Stand-in for the Spine Unity runtime (namespace Spine.Unity), plain: SkeletonGraphic keeps a
// skeleton and an animation state (see Spine.cs) and advances the state each frame by the scaled
// frame time; it draws nothing. The interfaces that the app's src/Spine/Unity files declare are
// not implemented here, as this assembly cannot see them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
        private SkeletonData m_Data;

        /// <summary>No skeleton file is read: the data is empty and named after the asset.</summary>
        public SkeletonData GetSkeletonData(bool quiet)
        {
            return m_Data ??= new SkeletonData { Name = name };
        }
    }

    public class SkeletonGraphic : MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName = "default";
        public string startingAnimation;
        public bool startingLoop;
        public float timeScale = 1f;
        public bool freeze;
        public Skeleton Skeleton { get; private set; }
        public AnimationState AnimationState { get; private set; }
        public bool IsValid => Skeleton != null;

        protected override void Awake()
        {
            base.Awake();
            Initialize(false);
        }

        /// <summary>Without a data asset the skeleton is built on empty data.</summary>
        public void Initialize(bool overwrite)
        {
            if (IsValid && !overwrite)
            {
                return;
            }
            SkeletonData data = skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(false) : new SkeletonData { Name = name };
            Skeleton = new Skeleton(data);
            AnimationState = new AnimationState(data);
            if (!string.IsNullOrEmpty(initialSkinName))
            {
                Skeleton.SetSkin(initialSkinName);
            }
            if (!string.IsNullOrEmpty(startingAnimation))
            {
                AnimationState.SetAnimation(0, startingAnimation, startingLoop);
            }
        }

        public virtual void Update()
        {
            if (!freeze && IsValid)
            {
                AnimationState.Update(Time.deltaTime * timeScale);
            }
        }
    }

    public class SkeletonRenderer : MonoBehaviour
    {
    }

    public class MeshGenerator
    {
    }

    /// <summary>Keeps the constraints registered with it.</summary>
    public class SkeletonUtility : MonoBehaviour
    {
        private readonly List<MonoBehaviour> m_Constraints = new List<MonoBehaviour>();

        public void RegisterConstraint(MonoBehaviour constraint)
        {
            m_Constraints.Add(constraint);
        }

        public void UnregisterConstraint(MonoBehaviour constraint)
        {
            m_Constraints.Remove(constraint);
        }
    }

    public class SkeletonUtilityBone : MonoBehaviour
    {
    }
}
