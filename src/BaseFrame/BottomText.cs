using System;
using UnityEngine;
using UnityEngine.UI;

namespace BaseFrame
{
    /// <summary>
    /// The story's text box at the bottom of the screen, with the speaker's head icon.
    /// ShowNext asks the story for its next line.
    /// </summary>
    public class BottomText : MonoBehaviour
    {
        public static BottomText Instance;

        public Image headIcon;

        public event Action OnNext;

        public string text { get; private set; }

        void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// dir puts the head icon on the left (true) or the right (false).
        /// </summary>
        public void ShowText(string line, bool dir)
        {
            text = line;
            gameObject.SetActive(true);
            var iconPos = headIcon.rectTransform.anchoredPosition;
            iconPos.x = dir ? -Mathf.Abs(iconPos.x) : Mathf.Abs(iconPos.x);
            headIcon.rectTransform.anchoredPosition = iconPos;
            Debug.Log("text: " + line);
        }

        public void ShowNext()
        {
            if (OnNext != null)
            {
                OnNext();
            }
        }

        public void HideText()
        {
            text = string.Empty;
            gameObject.SetActive(false);
        }
    }
}
