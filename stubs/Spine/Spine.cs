// Stand-in for the Spine runtime (namespace Spine), plain: a skeleton has no bones, slots, skins or
// meshes, and an animation state plays nothing. Types the app's own src/Spine files declare are
// not repeated here.
namespace Spine
{
    public class Skeleton
    {
        public bool FlipX { get; set; }

        public void SetSkin(string skinName)
        {
        }
    }

    public class TrackEntry
    {
    }

    public class AnimationState
    {
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop) => new TrackEntry();
    }

    /// <summary>A Spine event keyed in an animation; the plain skeletons key none.</summary>
    public class Event
    {
    }

    /// <summary>A page of a texture atlas, handed to the app's TextureLoader.</summary>
    public class AtlasPage
    {
    }
}
