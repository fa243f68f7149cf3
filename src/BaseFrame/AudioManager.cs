/*
 * Keeps a single AudioManager object, made on first use of Instance and kept across scene loads.
 * Every play request gets a fresh AudioSource added to that object. Effects and music are kept in
 * separate lists so they can be stopped apart, and stopping matches each clip's name against the
 * given path. Each frame, Update destroys the sources that are neither playing nor scheduled, so
 * the lists hold only live or pending sources.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BaseFrame
{
    /// <summary>
    /// Plays sound effects and music by their Resources path. Lives across scene loads.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        static AudioManager _instance;

        readonly List<AudioSource> _effects = new List<AudioSource>();
        readonly List<AudioSource> _music = new List<AudioSource>();

        public static AudioManager Instance
        {
            get
            {
                // Uses Unity's bool test, so an instance that was destroyed also counts as missing
                // and a new object is made.
                if (!_instance)
                {
                    var go = new GameObject("AudioManager");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<AudioManager>();
                }

                return _instance;
            }
        }

        public void PlaySoundEffect(string path, float volume = 1f, float delay = 0f)
        {
            // Every call adds another source, so the same effect can overlap itself.
            _effects.Add(Play(path, volume, false, delay));
        }

        public void StopSoundEffect(string path)
        {
            Stop(_effects, path);
        }

        /// <summary>
        /// With stopCurrent, the music already playing stops first.
        /// </summary>
        public void PlayMusic(string path, float volume = 1f, bool loop = true, bool stopCurrent = true)
        {
            if (stopCurrent)
            {
                // Only sources still listed are stopped; Update then removes them on its next run.
                foreach (var source in _music)
                {
                    source.Stop();
                }
            }

            _music.Add(Play(path, volume, loop, 0f));
        }

        public void StopMusicByPath(string path)
        {
            Stop(_music, path);
        }

        AudioSource Play(string path, float volume, bool loop, float delay)
        {
            var source = gameObject.AddComponent<AudioSource>();
            source.clip = Resources.Load<AudioClip>(path);
            source.volume = volume;
            source.loop = loop;
            source.PlayDelayed(delay);
            return source;
        }

        void Stop(List<AudioSource> sources, string path)
        {
            // Compares with the clip's name, which Unity takes from the asset file name without
            // its folders.
            foreach (var source in sources.Where(s => s.clip.name == path))
            {
                source.Stop();
            }
        }

        /// <summary>
        /// Sources that have played out are removed.
        /// </summary>
        void Update()
        {
            foreach (var list in new[] { _effects, _music })
            {
                // ToList copies the matches first, because removing from list while Where still
                // walks it would throw.
                foreach (var source in list.Where(s => !s.isPlaying && !s.isScheduled).ToList())
                {
                    list.Remove(source);
                    // Destroys only the AudioSource component, never the shared AudioManager
                    // object.
                    Destroy(source);
                }
            }
        }
    }
}
