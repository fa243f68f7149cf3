using System;
using System.Collections;
using UnityEngine;

namespace BaseFrame
{
    /// <summary>
    /// Plays story voices, with their line of text in the bottom text box.
    /// </summary>
    public class AudioHelper : MonoBehaviour
    {
        static AudioHelper _instance;

        public static AudioHelper Instance
        {
            get
            {
                if (!_instance)
                {
                    var go = new GameObject("AudioHelper");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<AudioHelper>();
                }

                return _instance;
            }
        }

        public void PlaySoundEffect(string path, float volume, float delay)
        {
            AudioManager.Instance.PlaySoundEffect(path, volume, delay);
        }

        /// <summary>
        /// Plays the voice and shows its text; onEnd is called when the voice ends. Returns the
        /// voice's length in seconds.
        /// </summary>
        public float PlaySoundEffectWithText(string path, string text, bool dir, Action onEnd)
        {
            AudioManager.Instance.PlaySoundEffect(path);
            if (BottomText.Instance)
            {
                BottomText.Instance.ShowText(text, dir);
            }

            var length = Resources.Load<AudioClip>(path).length;
            StartCoroutine(CallAfter(length, onEnd));
            return length;
        }

        IEnumerator CallAfter(float delay, Action onEnd)
        {
            yield return new WaitForSeconds(delay);
            onEnd();
        }
    }
}
