// Stand-in for the Spine runtime (namespace Spine), plain: a skeleton has no bones, slots or
// meshes. Skeleton data lists animations and skins by name; a name not in the data stands for an
// animation or skin of its own with no timelines. AnimationState keeps what is set on each track
// (animation, loop, time scale, track time) and raises Start, End and Complete the way the runtime
// does for an animation of that duration. Types the app's own src/Spine files declare are not
// repeated here.
using System.Collections;
using System.Collections.Generic;

namespace Spine
{
    /// <summary>A list whose backing array and count are open, as the runtime's.</summary>
    public class ExposedList<T> : IEnumerable<T>
    {
        public T[] Items = new T[4];
        public int Count;

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return Items[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Animation
    {
        public Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; }
        public float Duration { get; set; }
    }

    public class Skin
    {
        public Skin(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class SkeletonData
    {
        public string Name { get; set; }
        public ExposedList<Animation> Animations { get; } = new ExposedList<Animation>();
        public ExposedList<Skin> Skins { get; } = new ExposedList<Skin>();

        public Animation FindAnimation(string animationName)
        {
            foreach (Animation a in Animations)
            {
                if (a.Name == animationName)
                {
                    return a;
                }
            }
            return null;
        }

        public Skin FindSkin(string skinName)
        {
            foreach (Skin s in Skins)
            {
                if (s.Name == skinName)
                {
                    return s;
                }
            }
            return null;
        }
    }

    public class Skeleton
    {
        public Skeleton(SkeletonData data)
        {
            Data = data;
        }

        public SkeletonData Data { get; }
        public Skin Skin { get; private set; }
        public bool FlipX { get; set; }

        public void SetSkin(string skinName)
        {
            Skin = Data.FindSkin(skinName) ?? new Skin(skinName);
        }
    }

    public class TrackEntry
    {
        internal float m_Last = -1f;

        internal TrackEntry(int trackIndex, Animation animation, bool loop)
        {
            TrackIndex = trackIndex;
            Animation = animation;
            Loop = loop;
        }

        public int TrackIndex { get; }
        public Animation Animation { get; }
        public bool Loop { get; set; }
        public float TimeScale { get; set; } = 1f;
        public float TrackTime { get; set; }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        private readonly SkeletonData m_Data;
        private readonly List<TrackEntry> m_Tracks = new List<TrackEntry>();

        internal AnimationState(SkeletonData data)
        {
            m_Data = data;
        }

        public event TrackEntryDelegate Start;
        public event TrackEntryDelegate End;
        public event TrackEntryDelegate Complete;

        public float TimeScale { get; set; } = 1f;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = new TrackEntry(trackIndex, m_Data.FindAnimation(animationName) ?? new Animation(animationName, 0f), loop);
            SetCurrent(trackIndex, entry);
            Start?.Invoke(entry);
            return entry;
        }

        /// <summary>Advances every track; Complete comes each time a looping track passes its
        /// end (every update at duration 0), and once when a track that does not loop reaches it.</summary>
        public void Update(float delta)
        {
            foreach (TrackEntry entry in m_Tracks.ToArray())
            {
                if (entry == null)
                {
                    continue;
                }
                entry.TrackTime += delta * TimeScale * entry.TimeScale;
                float duration = entry.Animation.Duration, last = entry.m_Last, now = entry.TrackTime;
                entry.m_Last = now;
                bool complete = entry.Loop ? duration == 0f || last % duration > now % duration : now >= duration && last < duration;
                if (complete)
                {
                    Complete?.Invoke(entry);
                }
            }
        }

        private void SetCurrent(int trackIndex, TrackEntry entry)
        {
            while (m_Tracks.Count <= trackIndex)
            {
                m_Tracks.Add(null);
            }
            TrackEntry old = m_Tracks[trackIndex];
            m_Tracks[trackIndex] = entry;
            if (old != null)
            {
                End?.Invoke(old);
            }
        }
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
