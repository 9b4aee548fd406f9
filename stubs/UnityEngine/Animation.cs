// Stand-in for Unity's legacy Animation and AnimationState (UnityEngine): named states; Play marks one playing until its length passes on the engine clock.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationState
    {
        public string name { get; set; }

        public float length { get; set; } = 1f;

        public float speed { get; set; } = 1f;

        public bool enabled { get; set; }

        internal float _startedAt = float.NegativeInfinity;
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> _states = new List<AnimationState>();

        public AnimationState this[string name]
        {
            get { return _states.Find(s => s.name == name); }
        }

        public bool isPlaying
        {
            get { return _states.Exists(Running); }
        }

        public bool IsPlaying(string name)
        {
            AnimationState s = this[name];
            return s is not null && Running(s);
        }

        public bool Play()
        {
            if (_states.Count == 0)
            {
                return false;
            }
            // Plays the first state here; Unity plays the component's default clip.
            return Play(_states[0].name);
        }

        public bool Play(string animation)
        {
            AnimationState s = this[animation];
            if (s is null)
            {
                return false;
            }
            foreach (AnimationState other in _states)
            {
                other.enabled = false;
            }
            s.enabled = true;
            s._startedAt = Time.time;
            return true;
        }

        static bool Running(AnimationState s)
        {
            // Here every state stops once its scaled time reaches its length; Unity keeps looping
            // states playing.
            if (s.enabled && (Time.time - s._startedAt) * s.speed >= s.length)
            {
                s.enabled = false;
            }
            return s.enabled;
        }

        public IEnumerator GetEnumerator()
        {
            return _states.ToArray().GetEnumerator();
        }
    }
}
