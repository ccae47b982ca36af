// Stand-in for the Unity engine (not the real engine): Animation (clip bookkeeping only), AnimationState, AnimationClip, WrapMode.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8,
    }

    public class AnimationClip : Object
    {
    }

    /// <summary>A clip added to an Animation under a name.</summary>
    public sealed class AnimationState
    {
        internal AnimationClip clip;
        readonly string _name;

        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            _name = name;
        }

        public string name
        {
            get { return _name; }
        }

        public WrapMode wrapMode { get; set; }
    }

    /// <summary>Keeps named clips; CrossFade makes one the clip that is playing. Nothing is animated.</summary>
    public class Animation : Behaviour
    {
        [NonSerialized] Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        [NonSerialized] string playing;

        /// <summary>The state of the clip added under that name, or null.</summary>
        public AnimationState this[string name]
        {
            get
            {
                AnimationState state;
                return name != null && states.TryGetValue(name, out state) ? state : null;
            }
        }

        public AnimationClip GetClip(string name)
        {
            var state = this[name];
            return state != null ? state.clip : null;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null || newName == null)
                return;
            AnimationState state;
            if (states.TryGetValue(newName, out state))
                state.clip = clip;
            else
                states.Add(newName, new AnimationState(clip, newName));
        }

        /// <summary>Makes the named clip the one playing (when a clip of that name was added).</summary>
        public void CrossFade(string animation, float fadeLength)
        {
            if (this[animation] != null)
                playing = animation;
        }

        public bool IsPlaying(string name)
        {
            return playing != null && playing == name && this[name] != null;
        }

        /// <summary>Used by Instantiate: the copy gets its own states with the same clips.</summary>
        internal void CopyClipsFrom(Animation original)
        {
            states = new Dictionary<string, AnimationState>();
            foreach (var kv in original.states)
                states.Add(kv.Key, new AnimationState(kv.Value.clip, kv.Key) { wrapMode = kv.Value.wrapMode });
            playing = original.playing;
        }
    }
}
