/*
 * Plays music and sound effects through a lazily created singleton behind static methods. First
 * access finds or creates the manager and adds one looping music source and eight 2D effect
 * sources. It also loads each clip under Resources/Sounds into a static dictionary keyed by clip
 * name. Effects play through a free pooled source, a temporary source at a point, or an
 * AudioSource added to a given object and destroyed afterwards. Unknown names log an error and
 * play nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Managers
{
    public class AudioManager : MonoBehaviour
    {
        /// <summary>
        /// Unity's overloaded null check makes a destroyed manager read as null, so the getter then
        /// finds or builds another.
        /// </summary>
        private static AudioManager instance;

        private const int MaxAudioSources = 8;

        private AudioSource musicSource;
        private AudioSource[] audioSources;
        /// <summary>
        /// Static, so loaded clips outlive a manager; Init loads them only when this is still null.
        /// </summary>
        private static Dictionary<string, AudioClip> audioClips;
        
        private static AudioManager Instance
        {
            get
            {
                // Init runs for an instance created here and for one placed in the scene and found
                // by FindObjectOfType.
                if (instance == null)
                {
                    instance = FindObjectOfType<AudioManager>();
                    if (instance == null)
                    {
                        instance = new GameObject("AudioManager").AddComponent<AudioManager>();
                    }
                    instance.Init();
                }
                return instance;
            }
        }
        private void Init()
        {
            musicSource = gameObject.AddComponent<AudioSource>();
            musicSource.playOnAwake = false;
            musicSource.loop = true;
            musicSource.spatialBlend = 0f;

            audioSources = new AudioSource[MaxAudioSources];
            for (int i = 0; i < audioSources.Length; i++)
            {
                audioSources[i] = gameObject.AddComponent<AudioSource>();
                audioSources[i].playOnAwake = false;
                audioSources[i].loop = false;
                audioSources[i].spatialBlend = 0f;
            }

            if (audioClips == null)
            {
                audioClips = new Dictionary<string, AudioClip>();

                var clips = Resources.LoadAll<AudioClip>("Sounds/");
                foreach (var c in clips)
                {
                    // Clips sharing a name overwrite each other, and the last one loaded wins.
                    audioClips[c.name] = c;
                }
            }
        }

        private AudioSource GetFree2DAudioSource()
        {
            // The first idle source wins; with all eight busy the method returns null.
            foreach (var audioSource in audioSources)
            {
                if (!audioSource.isPlaying)
                {
                    return audioSource;
                }
            }
            return null;
        }

        public static void PlayMusic(string fileName, float volume = 0.5f)
        {
            if (Instance == null)
                return;

            if (audioClips.ContainsKey(fileName))
            {
                var clip = audioClips[fileName];
                // Restarts only for a different clip or a stopped one, so requesting the current
                // track again does not jump back to its start.
                if(Instance.musicSource.clip!=clip || (Instance.musicSource.clip == clip && !Instance.musicSource.isPlaying))
                {
                    Instance.musicSource.clip = clip;
                    Instance.musicSource.Play();
                }
                // The volume is applied even when the track keeps playing.
                Instance.musicSource.volume = volume;
            }
            else
            {
                Debug.LogError("Не загружен аудио клип \"" + fileName + "\"");
            }
        }

        public static void StopMusic()
        {
            Instance.musicSource.Stop();
        }

        public static void PlaySound(string fileName, float volume = 1f)
        {
            if (Instance == null)
                return;

            if (audioClips.ContainsKey(fileName))
            {
                var source = Instance.GetFree2DAudioSource();

                // With every pooled source busy, the sound is dropped without an error.
                if (source != null)
                {
                    source.PlayOneShot(audioClips[fileName], volume);
                }
            }
            else
            {
                Debug.LogError("Не загружен аудио клип \"" + fileName + "\"");
            }
        }

        public static void PlaySound(string fileName, Vector3 position, float volume = 1f)
        {
            if (Instance == null)
                return;
            if (audioClips.ContainsKey(fileName))
            {
                // Unity creates and disposes a temporary positioned source for this call.
                AudioSource.PlayClipAtPoint(audioClips[fileName],
                    position, volume);
            }
            else
            {
                Debug.LogError("Не загружен аудио клип \"" + fileName + "\"");
            }
        }

        public static AudioSource PlaySound(string fileName, GameObject go, float duration, float volume = 1f, float minDistance = 5f, float maxDistance = 50f)
        {
            if (Instance == null)
                return null;

            if (audioClips.ContainsKey(fileName))
            {
                // Attached to go, the sound plays in 3D; without go, a temporary 2D object is
                // made.
                AudioSource source = (go != null) ? go.AddComponent<AudioSource>() : new GameObject("TempAudioSource").AddComponent<AudioSource>();
                source.volume = volume;
                source.spatialBlend = (go != null) ? 1f : 0f;
                // A nonzero duration loops the clip until removal after that many seconds; zero
                // plays it once and removes it after the clip's length.
                source.loop = (duration != 0f);
                source.clip = audioClips[fileName];
                source.minDistance = minDistance;
                source.maxDistance = maxDistance;

                source.Play();

                if (go == null)
                    Destroy(source.gameObject, (duration != 0f) ? duration : audioClips[fileName].length);
                else
                    Destroy(source, (duration != 0f) ? duration : audioClips[fileName].length);

                return source;

            }
            else
            {
                Debug.LogError("Не загружен аудио клип \"" + fileName + "\"");
                return null;
            }
        }
    }
}
