// Replacement for the Bone2D skeletal animation plug-in, written from this project's calls, not
// from the plug-in's source. An Armature plays a named clip from its anims list for that clip's
// length (set by the scene in clipLengths, one second when not set), prints it, and calls the
// given callback once when the clip has played through; a newer clip on the same armature
// replaces the older one and its callback. A Slot shows the child at its displayIndex.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bone2D
{
    public class Armature : MonoBehaviour
    {
        public List<string> anims = new List<string>();
        public Dictionary<string, float> clipLengths = new Dictionary<string, float>();
        public Color color = Color.white;
        public Animator animator;

        public string currentClip { get; private set; }
        float elapsed, length;
        Action callback;

        public void PlayAnimation(string animName, float transition) => PlayAnimation(animName, null, transition);

        public void PlayAnimation(string animName, Action onEnd = null, float transition = 0f)
        {
            if (!anims.Contains(animName))
            {
                Debug.LogError($"armature {name} has no clip {animName}");
                return;
            }
            // Asking again for the clip that is playing restarts it without a visible change.
            if (animName != currentClip || elapsed >= length) EngineLoop.Print($"anim {name}: {animName}");
            currentClip = animName;
            elapsed = 0;
            length = clipLengths.TryGetValue(animName, out var l) ? l : 1f;
            callback = onEnd;
        }

        public void PlayAnimationByIndex(int index, Action onEnd = null, float transition = 0f) =>
            PlayAnimation(anims[index], onEnd, transition);

        void Update()
        {
            if (currentClip == null) return;
            elapsed += Time.deltaTime;
            if (elapsed < length - 1e-4f || callback == null) return;
            var done = callback;
            callback = null;
            done();
        }
    }

    public class Slot : MonoBehaviour
    {
        public Color color = Color.white;
        int _displayIndex;

        /// <summary>Shows the child at this index and hides the others.</summary>
        public int displayIndex
        {
            get => _displayIndex;
            set
            {
                _displayIndex = value;
                for (int i = 0; i < transform.childCount; i++)
                    transform.GetChild(i).gameObject.SetActive(i == value);
            }
        }
    }
}
