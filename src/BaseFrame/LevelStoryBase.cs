using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BaseFrame
{
    /// <summary>
    /// Which side a story line is spoken from.
    /// </summary>
    public enum Direction
    {
        Left,
        Right,
    }

    public static class SoundTimeLinePlayer
    {
        /// <summary>
        /// One line of a story's timeline. Empty strings mean "none".
        /// </summary>
        [Serializable]
        public class TimeLineData
        {
            public string animation = string.Empty;
            public string endAnimation = string.Empty;
            public string interaction = string.Empty;
            public List<SoundEffect> soundEffects = new List<SoundEffect>();
            public string filePath = string.Empty;
            public string text = string.Empty;
            public float delay;
            public string role = string.Empty;
            public Direction direction;
        }

        [Serializable]
        public class SoundEffect
        {
            public string path = string.Empty;
            public float delay;
        }
    }

    /// <summary>
    /// Base of the level stories. The story plays its timeline lines one after another: ReadData
    /// takes them from the timeline that the scene sets, bottomText.ShowNext moves on to the next
    /// line, and with no line left SkipAll ends the story through OnStoryFinish, which raises
    /// OnStoryEnd.
    /// </summary>
    public class LevelStoryBase : MonoBehaviour
    {
        public List<SoundTimeLinePlayer.TimeLineData> timeline = new List<SoundTimeLinePlayer.TimeLineData>();

        public BottomText bottomText;

        public Dictionary<string, Sprite> headIconSprites = new Dictionary<string, Sprite>();

        public event Action OnStoryEnd;

        protected List<SoundTimeLinePlayer.TimeLineData> _datas = new List<SoundTimeLinePlayer.TimeLineData>();

        protected List<Direction> _direction = new List<Direction>();

        protected int _totalDialogueCount;

        protected virtual void Start()
        {
            ReadData();
        }

        public virtual void StartStory()
        {
            bottomText.OnNext += OnNextLine;
        }

        protected virtual void ReadData()
        {
            _datas = timeline.ToList();
            _direction = timeline.Select(data => data.direction).ToList();
            _totalDialogueCount = _datas.Count;
        }

        void OnNextLine()
        {
            StartCoroutine(StartDialogue());
        }

        protected virtual IEnumerator StartDialogue()
        {
            yield break;
        }

        public virtual void Skip()
        {
            OnNextLine();
        }

        public virtual void SkipAll()
        {
            _datas.Clear();
            _direction.Clear();
            OnStoryFinish();
        }

        protected virtual void OnStoryFinish()
        {
            bottomText.OnNext -= OnNextLine;
            bottomText.HideText();
            if (OnStoryEnd != null)
            {
                OnStoryEnd();
            }
        }

        public IEnumerator DelayCall(float delay, Action call)
        {
            yield return new WaitForSeconds(delay);
            call();
        }
    }
}
