// Stand-in for the Unity engine's audio and resources: clips are the WAV files under Resources/
// beside the game's assembly; there is no sound device, so a source counts as playing until its
// clip's length has passed, or until it is stopped when it loops.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length;

        /// <summary>Reads the name from the file and the length from its WAV header.</summary>
        internal static AudioClip FromWav(string path)
        {
            var clip = new AudioClip { name = Path.GetFileNameWithoutExtension(path) };
            var data = File.ReadAllBytes(path);
            int byteRate = 0;
            for (int i = 12; i + 8 <= data.Length;)
            {
                var id = System.Text.Encoding.ASCII.GetString(data, i, 4);
                var size = BitConverter.ToInt32(data, i + 4);
                if (id == "fmt ")
                {
                    byteRate = BitConverter.ToInt32(data, i + 16);
                }
                else if (id == "data" && byteRate > 0)
                {
                    clip.length = (float)size / byteRate;
                    break;
                }
                i += 8 + size + (size & 1);
            }
            return clip;
        }
    }

    public static class Resources
    {
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var folder = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (typeof(T) != typeof(AudioClip) || !Directory.Exists(folder))
            {
                return new T[0];
            }
            return Directory.GetFiles(folder, "*.wav").OrderBy(f => f).Select(f => (T)(Object)AudioClip.FromWav(f)).ToArray();
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float volume = 1f;
        public float spatialBlend;
        public float minDistance = 1f;
        public float maxDistance = 500f;

        [NonSerialized] private float playingUntil = -1f;

        /// <summary>Stand-in only: the names of the clips started on any source, in order.</summary>
        public static readonly List<string> Played = new List<string>();

        public bool isPlaying
        {
            get { return !destroyed && playingUntil >= 0f && (playingUntil == float.PositiveInfinity || Time.unscaledTime < playingUntil); }
        }

        internal override void OnEngineEnable()
        {
            if (playOnAwake && clip != null && !isPlaying)
            {
                Play();
            }
        }

        internal override void OnEngineDisable()
        {
            Stop();
        }

        public void Play()
        {
            Start(clip, loop);
        }

        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f)
        {
            Start(oneShot, false);
        }

        private void Start(AudioClip c, bool looping)
        {
            if (c == null)
            {
                return;
            }
            Played.Add(c.name);
            playingUntil = looping ? float.PositiveInfinity : Time.unscaledTime + c.length;
        }

        public void Stop()
        {
            playingUntil = -1f;
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.Play();
            Object.Destroy(go, clip.length);
        }
    }
}
