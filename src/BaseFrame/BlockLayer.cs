/*
 * Keeps at most one blocking layer. Show creates one only when none exists. Remove clears _current
 * at once, so a later Show may create a new layer while the old object still waits out its destroy
 * delay.
 */
using UnityEngine;

namespace BaseFrame
{
    /// <summary>
    /// A full-screen layer that takes every touch while it is shown.
    /// </summary>
    public class BlockLayer : MonoBehaviour
    {
        static BlockLayer _current;

        public static bool IsShown
        {
            get { return _current; }
        }

        public static void Show(string name)
        {
            if (!_current)
            {
                _current = new GameObject(name, typeof(RectTransform)).AddComponent<BlockLayer>();
            }
        }

        public static void Remove(float delay = 0)
        {
            if (_current)
            {
                Destroy(_current.gameObject, delay);
                _current = null;
            }
        }
    }
}
