// Part of the stand-in for Unity 4's UnityEngine, used to run the game's scripts without Unity.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A named clip; only its name and length are kept (see HostResources.CreateAnimationClip).</summary>
    public sealed class AnimationClip : Object
    {
        public AnimationClip()
        {
        }

        public float length { get; internal set; }
    }

    /// <summary>The playing state of one clip on one Animation.</summary>
    public sealed class AnimationState
    {
        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
            speed = 1f;
            weight = 1f;
        }

        public AnimationClip clip { get; private set; }
        public string name { get; set; }
        public float speed { get; set; }
        public float time { get; set; }
        public bool enabled { get; set; }
        public float weight { get; set; }
        public float length { get { return (object)clip == null ? 0f : clip.length; } }
    }

    /// <summary>
    /// Clips by name and which one is playing. Nothing is animated: Play marks the state playing
    /// until Stop (or another Play) and time does not advance.
    /// </summary>
    public sealed class Animation : Behaviour
    {
        List<AnimationState> mStates = new List<AnimationState>();
        AnimationClip mClip;

        internal override void OnCloned()
        {
            List<AnimationState> states = new List<AnimationState>();
            foreach (AnimationState s in mStates)
            {
                AnimationState c = new AnimationState(s.clip, s.name);
                c.speed = s.speed;
                c.time = s.time;
                c.enabled = s.enabled;
                c.weight = s.weight;
                states.Add(c);
            }
            mStates = states;
        }

        /// <summary>The default clip; setting it also adds it under its name.</summary>
        public AnimationClip clip
        {
            get { return mClip; }
            set
            {
                mClip = value;
                if ((object)value != null && this[value.name] == null)
                {
                    AddClip(value, value.name);
                }
            }
        }

        public AnimationState this[string name]
        {
            get
            {
                foreach (AnimationState s in mStates)
                {
                    if (s.name == name)
                    {
                        return s;
                    }
                }
                return null;
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            if ((object)clip == null)
            {
                Debug.LogError("AddClip: clip is null.");
                return;
            }
            AnimationState existing = this[newName];
            if (existing != null)
            {
                mStates.Remove(existing);
            }
            mStates.Add(new AnimationState(clip, newName));
        }

        public int GetClipCount()
        {
            return mStates.Count;
        }

        public bool Play()
        {
            if ((object)mClip == null)
            {
                return false;
            }
            return Play(mClip.name);
        }

        /// <summary>Stops the other clips and plays this one; false (and an error) if there is no such clip.</summary>
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                Debug.LogError("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            foreach (AnimationState s in mStates)
            {
                if (!ReferenceEquals(s, state))
                {
                    s.enabled = false;
                    s.time = 0f;
                }
            }
            state.enabled = true;
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState s in mStates)
            {
                s.enabled = false;
                s.time = 0f;
            }
        }

        public void Stop(string name)
        {
            AnimationState s = this[name];
            if (s != null)
            {
                s.enabled = false;
                s.time = 0f;
            }
        }

        public bool IsPlaying(string name)
        {
            AnimationState s = this[name];
            return s != null && s.enabled;
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in mStates)
                {
                    if (s.enabled)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
