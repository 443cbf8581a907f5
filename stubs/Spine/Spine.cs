// Stand-in for the Spine runtime (Spine, Spine.Unity): skeleton animation components and their
// animation state, as far as the game's scripts call them. Nothing is drawn; on each track a
// non-looping animation lasts one second, then raises Complete and plays what was queued.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class TrackEntry
    {
        internal string AnimationName;
        internal bool Loop;
        internal float Delay;
        internal float TrackTime;
        internal bool Completed;
        internal TrackEntry Next;
    }

    public class AnimationState
    {
        // Every animation lasts this long (seconds): there is no skeleton data.
        private const float AnimationDuration = 1f;

        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        public event TrackEntryDelegate Complete;

        private readonly List<TrackEntry> _tracks = new List<TrackEntry>();

        /// <summary>
        /// Plays the animation on the track at once, dropping what was playing or queued there.
        /// </summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = new TrackEntry { AnimationName = animationName, Loop = loop };
            while (_tracks.Count <= trackIndex) _tracks.Add(null);
            _tracks[trackIndex] = entry;
            return entry;
        }

        /// <summary>
        /// Queues the animation after the last one of the track. As in Spine, delay counts from the
        /// start of the previous animation; a delay of 0 or less counts from its end instead. On an
        /// empty track the animation starts after delay.
        /// </summary>
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var last = trackIndex < _tracks.Count ? _tracks[trackIndex] : null;
            if (last == null)
            {
                var first = SetAnimation(trackIndex, animationName, loop);
                first.TrackTime = -Math.Max(delay, 0f);
                return first;
            }

            while (last.Next != null) last = last.Next;
            var entry = new TrackEntry { AnimationName = animationName, Loop = loop };
            entry.Delay = delay > 0 ? delay : delay + AnimationDuration;
            last.Next = entry;
            return entry;
        }

        internal void Update(float deltaTime)
        {
            for (var i = 0; i < _tracks.Count; i++)
            {
                var entry = _tracks[i];
                if (entry == null) continue;
                entry.TrackTime += deltaTime;
                while (true)
                {
                    if (!entry.Loop && !entry.Completed && entry.TrackTime >= AnimationDuration)
                    {
                        entry.Completed = true;
                        RaiseComplete(entry);
                        // A callback may have changed this track.
                        if (i >= _tracks.Count || _tracks[i] != entry) break;
                    }

                    var next = entry.Next;
                    if (next == null || entry.TrackTime < next.Delay) break;
                    next.TrackTime = entry.TrackTime - next.Delay;
                    _tracks[i] = next;
                    entry = next;
                }
            }
        }

        // Back to a new state: no tracks, no listeners.
        internal void Reset()
        {
            _tracks.Clear();
            Complete = null;
        }

        private void RaiseComplete(TrackEntry entry)
        {
            if (Complete == null) return;
            foreach (TrackEntryDelegate handler in Complete.GetInvocationList())
            {
                try
                {
                    handler(entry);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}

namespace Spine.Unity
{
    public class SkeletonAnimation : MonoBehaviour
    {
        private static readonly List<SkeletonAnimation> _instances = new List<SkeletonAnimation>();

        public bool loop;
        public string AnimationName;

        private Spine.AnimationState _state;

        /// <summary>
        /// This instance's own state, made on first use (a property, so Instantiate does not copy
        /// it to clones).
        /// </summary>
        public Spine.AnimationState state
        {
            get
            {
                if (_state == null)
                {
                    _state = new Spine.AnimationState();
                    _instances.Add(this);
                }

                return _state;
            }
        }

        public Spine.AnimationState AnimationState => state;

        /// <summary>
        /// With overwrite (or on first use) the state starts over, playing AnimationName on track
        /// 0 if one is set.
        /// </summary>
        public void Initialize(bool overwrite)
        {
            if (_state != null && !overwrite) return;
            state.Reset();
            if (!string.IsNullOrEmpty(AnimationName)) state.SetAnimation(0, AnimationName, loop);
        }

        /// <summary>
        /// Engine hook, once a frame: ticks every live skeleton whose object is active.
        /// </summary>
        internal static void TickAll(float deltaTime)
        {
            _instances.RemoveAll(s => s == null);
            foreach (var skeleton in _instances.ToArray())
            {
                if (skeleton != null && skeleton.gameObject.activeInHierarchy) skeleton._state.Update(deltaTime);
            }
        }

        // Engine hook: forgets every skeleton (engine reset).
        internal static void ClearAll()
        {
            foreach (var skeleton in _instances) skeleton._state = null;
            _instances.Clear();
        }
    }

    public class SkeletonGraphic : MonoBehaviour
    {
        // Would rebuild the UI skeleton; nothing is drawn, so nothing changes.
        public void Initialize(bool overwrite) { }
    }
}
