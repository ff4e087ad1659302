// Stand-in for the Unity engine's Animator: parameters only, plus the clips a scene gives to a
// trigger or bool (their length and the names of the animation events they send at their end).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [NonSerialized] private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        [NonSerialized] private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        [NonSerialized] private string playing;
        [NonSerialized] private float elapsed;

        /// <summary>Clip of each parameter: length in seconds and event names.</summary>
        private Dictionary<string, KeyValuePair<float, string[]>> clips = new Dictionary<string, KeyValuePair<float, string[]>>();

        /// <summary>Stand-in only: the triggers set so far, in order.</summary>
        [NonSerialized] public readonly List<string> Triggered = new List<string>();

        public float speed = 1f;

        /// <summary>Stand-in only: gives a trigger or bool a clip, as the scene's controller would.</summary>
        public void AddClip(string parameter, float length, params string[] events)
        {
            clips = new Dictionary<string, KeyValuePair<float, string[]>>(clips);
            clips[parameter] = new KeyValuePair<float, string[]>(length, events);
        }

        /// <summary>Map of a clip's parameter to the bool that keeps it from playing while true.</summary>
        private Dictionary<string, string> blockers = new Dictionary<string, string>();

        /// <summary>Stand-in only: the clip doesn't play while the bool is true, as a controller's
        /// transition condition would have it.</summary>
        public void BlockClip(string parameter, string whileBool)
        {
            blockers = new Dictionary<string, string>(blockers);
            blockers[parameter] = whileBool;
        }

        /// <summary>Stand-in only: the parameter whose clip is playing, or null.</summary>
        public string PlayingClip { get { return playing; } }

        public void SetTrigger(string name)
        {
            Triggered.Add(name);
            Play(name);
        }

        public void SetBool(string name, bool value)
        {
            var was = GetBool(name);
            bools[name] = value;
            if (value && !was)
            {
                Play(name);
            }
            else if (!value && playing == name)
            {
                playing = null;
            }
        }

        public bool GetBool(string name)
        {
            return bools.TryGetValue(name, out var v) && v;
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            return floats.TryGetValue(name, out var v) ? v : 0f;
        }

        private void Play(string name)
        {
            if (clips.ContainsKey(name) && isActiveAndEnabled && !(blockers.TryGetValue(name, out var b) && GetBool(b)))
            {
                playing = name;
                elapsed = 0f;
            }
        }

        internal override void OnEngineDisable()
        {
            playing = null;
        }

        internal override void EngineUpdate()
        {
            if (playing == null)
            {
                return;
            }
            elapsed += Time.deltaTime * speed;
            var clip = clips[playing];
            if (elapsed < clip.Key)
            {
                return;
            }
            var ended = playing;
            playing = null;
            foreach (var e in clip.Value)
            {
                if (destroyed || !gameObject.activeInHierarchy)
                {
                    return;
                }
                gameObject.SendMessage(e);
            }
            if (bools.ContainsKey(ended) && GetBool(ended) && playing == null)
            {
                Play(ended);
            }
        }
    }
}
