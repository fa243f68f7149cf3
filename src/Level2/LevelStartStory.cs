/*
 * Drives the opening story of the level from a queue of timeline entries, one entry per
 * StartDialogue call. Each call shows the armature that owns the entry's animation, scales the
 * others to zero, plays the entry's sounds and voice, and updates the speaker icon. ReadData,
 * after the base loads the entries, links each interaction name to a hidden scene object, building
 * a touch object when the name is not found. An entry with an interaction waits until its
 * animation ends, shows the object with a hand tip, and resumes through OnInteraction on tap. When
 * the queue empties, SkipAll ends the story, and OnStoryFinish destroys this object.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Level2
{
    public class LevelStartStory : LevelStoryBase
    {
        [HideInInspector]
        public Bone2D.Armature mainArmature;

        /// <summary>
        /// Filled in Awake from this object's children; these are the only armatures this class
        /// shows or hides.
        /// </summary>
        List<Bone2D.Armature> _armatures = new List<Bone2D.Armature>();

        Dictionary<string, GameObject> _interactionGo = new Dictionary<string, GameObject>();

        /// <summary>
        /// Records each armature's scale, keyed by name, before CheckRoleAnimation first shrinks
        /// it, so a later entry can bring it back at its original size.
        /// </summary>
        Dictionary<string, Vector3> _armaturesScale = new Dictionary<string, Vector3>();

        void Awake()
        {
            mainArmature = transform.GetComponentInChildren<Bone2D.Armature>();
            _armatures = transform.GetComponentsInChildren<Bone2D.Armature>().ToList();
        }

        protected override void Start()
        {
            base.Start();
        }

        public override void StartStory()
        {
            base.StartStory();

            // StartAnimation, reached through DelayCall with a 0.2-second argument, plays the
            // first entry.
            StartCoroutine(DelayCall(0.2f, StartAnimation));
        }

        protected override void ReadData()
        {
            base.ReadData();

            foreach (var timeline in _datas)
            {
                if (timeline.interaction != string.Empty)
                {
                    // The lookup is by name across the active scene, so the object must be active
                    // when ReadData runs to be found.
                    GameObject go = GameObject.Find(timeline.interaction);

                    if (go == null)            // 若找不到交互对象, 则创建
                    {
                        Debug.LogError("缺少交互对象: " + timeline.interaction);
                        Debug.LogError("已经创建好，编辑器状态下复制保存即可！ ");

                        var touchGo = new GameObject();
                        touchGo.transform.SetParent(transform);
                        touchGo.name = timeline.interaction;
                        touchGo.transform.localScale = Vector3.one;
                        var circleCollider = touchGo.AddComponent<CircleCollider2D>();
                        circleCollider.isTrigger = true;
                        var spriteTouch = touchGo.AddComponent<SpriteTouch>();
                        spriteTouch.layerMask = 1;
                        _interactionGo.Add(timeline.interaction, touchGo);
                        touchGo.SetActive(false);
                        spriteTouch.onClick.AddListener(() => { OnInteraction(spriteTouch); });
                    }
                    else
                    {
                        // A repeated interaction name makes Add throw, so names must be unique
                        // across entries.
                        _interactionGo.Add(timeline.interaction, go.gameObject);
                        go.SetActive(false);
                        // Without a SpriteTouch the object is still shown later, but tapping it
                        // will not resume the story.
                        var touch = go.GetComponent<SpriteTouch>();
                        if (touch != null)
                        {
                            touch.onClick.AddListener(() =>
                            {
                                OnInteraction(touch);
                            });
                        }
                    }
                }
            }


            Debug.Log("Data Readed!");
        }

        void OnInteraction(SpriteTouch touch)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button");

            // Listeners are removed and the object hidden, so this touch object can advance the
            // story only once.
            touch.onClick.RemoveAllListeners();
            touch.gameObject.SetActive(false);

            LevelPageManager.Instance.uiController.HideHandClickTip();

            StartCoroutine(StartDialogue());
        }

        void StartAnimation()
        {
            ShowArmature();
        }

        void ShowArmature()
        {
            StartCoroutine(StartDialogue());

        }

        protected override IEnumerator StartDialogue()
        {
            // An empty queue ends the story at once through SkipAll.
            if (_datas.Count == 0)
            {
                SkipAll();
                yield break;
            }

            yield return new WaitForSeconds(0.3f);

            var data = _datas[0];
            _datas.RemoveAt(0);
            // dir is false only for Direction.Right; every other direction gives true.
            bool dir = _direction[0] != Direction.Right;
            // Each call removes one item from both lists, so they must stay the same length.
            _direction.RemoveAt(0);

            // 动画
            CheckRoleAnimation(data);

            foreach (var se in data.soundEffects)
            {
                AudioHelper.Instance.PlaySoundEffect(se.path, 1f, se.delay);
            }

            // Becomes the value returned by PlaySoundEffectWithText only when text is shown;
            // otherwise the wait below is just 0.5 seconds.
            float time = 0f;

            // 语音
            if (data.filePath != string.Empty)
            {
                if (data.text == string.Empty)  // 不显示文字
                {
                    AudioHelper.Instance.PlaySoundEffect(data.filePath, 1f, data.delay);
                }
                else                            // 显示文字的话, 延迟的做法需要自己控制
                {
                    if (data.delay > 0f)
                        yield return new WaitForSeconds(data.delay);

                    // The delay was already waited above, since this call takes none. The callback
                    // advances the bottom text, or hides it when the entry expects a tap on its
                    // interaction object.
                    time = AudioHelper.Instance.PlaySoundEffectWithText(data.filePath, data.text, dir, () =>
                    {
                        if (data.interaction == string.Empty)
                        {
                            bottomText.ShowNext();
                        }
                        else
                        {
                            bottomText.HideText();
                        }
                    });
                }

            }

            yield return new WaitForSeconds(time + 0.5f);
        }

        void CheckRoleAnimation(SoundTimeLinePlayer.TimeLineData data)
        {
            int index = _totalDialogueCount - _datas.Count;

            foreach (var arm in _armatures)
            {
                // Non-matching animations scale the armature to zero until a match restores its
                // recorded scale and stops the scan; an armature with no match stays at zero
                // scale.
                foreach (var anim in arm.anims)
                {
                    if (!_armaturesScale.ContainsKey(arm.name))
                        _armaturesScale.Add(arm.name, arm.transform.localScale);

                    if (anim == data.animation)
                    {
                        arm.gameObject.SetActive(true);
                        arm.transform.localScale = _armaturesScale[arm.name];
                        // After the animation, the end animation plays if one is set, and the
                        // interaction object is shown with a hand tip only if it is not already
                        // active.
                        arm.PlayAnimation(data.animation, () =>
                        {
                            if (data.endAnimation != string.Empty)
                            {
                                arm.PlayAnimation(data.endAnimation);
                            }

                            if (data.interaction != string.Empty)
                            {
                                var go = _interactionGo[data.interaction];
                                if (!go.activeSelf)
                                {
                                    go.SetActive(true);
                                    LevelPageManager.Instance.uiController.ShowHandClickTip(go.transform.position);
                                }
                            }
                        });

                        break;
                    }
                    else
                    {
                        arm.transform.localScale = Vector3.zero;
                    }
                }
            }

            var role = data.role;
            // An empty role keeps the previous speaker's icon.
            if (role != string.Empty)
            {
                bottomText.headIcon.sprite = headIconSprites[role];
            }
        }

        public override void Skip()
        {
            base.Skip();
        }

        public override void SkipAll()
        {
            base.SkipAll();
        }

        protected override void OnStoryFinish()
        {
            LevelPageManager.Instance.uiController.HideHandClickTip();

            base.OnStoryFinish();
            // Unlike the finish story, this object is destroyed once the opening story ends.
            Destroy(gameObject);
        }

    }
}
