using UnityEngine;
using UnityEngine.UI;

namespace BaseFrame
{
    /// <summary>
    /// Shows one of its frames on its Image.
    /// </summary>
    public class DisplaySpriteFrames : MonoBehaviour
    {
        public Sprite[] frames = new Sprite[0];

        int _displayIndex;

        public int displayIndex
        {
            get { return _displayIndex; }
            set
            {
                _displayIndex = value;
                GetComponent<Image>().sprite = frames[value];
            }
        }
    }
}
