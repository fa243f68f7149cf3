/*
 * Plays the opening dialogue from entries loaded into _datas by the base class, popping one entry
 * and one direction per StartDialogue call. Each entry plays the armature that owns its animation,
 * zero-scaling the rest, along with sound effects and a voiced text line. An entry with an
 * interaction reveals its hidden scene object and a hand tip once the animation ends, and a click
 * on it advances to the next entry. When the queue is empty, SkipAll ends the story, and finishing
 * destroys this object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bone2D;
using UnityEngine.Events;
using System;
using System.Linq;
using Random = UnityEngine.Random;

namespace Level3
{
    public class LevelStartStory : LevelStoryBase
    {
        [HideInInspector] public Armature mainArmature;
        List<Armature> _armatures = new List<Armature>();
        /// <summary>
        /// Keyed by interaction name; two entries naming the same object make Add throw.
        /// </summary>
        readonly Dictionary<string, GameObject> _interactionGo = new Dictionary<string, GameObject>();
        /// <summary>
        /// Holds each armature's starting scale by name, stored the first time CheckRoleAnimation
        /// visits it, for restoring after zero-scaling.
        /// </summary>
        readonly Dictionary<string, Vector3> _armaturesScale = new Dictionary<string, Vector3>();

        private void Awake()
        {
            mainArmature = transform.GetComponentInChildren<Armature>();
            _armatures = transform.GetComponentsInChildren<Armature>().ToList();
        }

        protected override void Start()
        {
            base.Start();


        }

        public override void StartStory()
        {
            base.StartStory();
            // Waits 0.2 seconds before the first entry.
            StartCoroutine(DelayCall(0.2f, StartAnimation));
        }

        protected override void ReadData()
        {

            base.ReadData();

            foreach (var data in _datas)
            {
                if (data.interaction != string.Empty)
                {
                    var g = GameObject.Find(data.interaction);
                    // A missing object gets a placeholder for copying into the scene in the
                    // editor. It is registered and wired like a found object.
                    if(g == null)
                    {
                        Debug.LogError("缺少交互对象: " + data.interaction);
                        Debug.LogError("已经创建好，编辑器状态下复制保存即可！ ");
                        var go = new GameObject();
                        go.transform.SetParent(transform);
                        go.name = data.interaction;
                        go.transform.localScale = Vector3.one;
                        var c = go.AddComponent<CircleCollider2D>();
                        c.isTrigger = true;
                        var touch = go.AddComponent<SpriteTouch>();
                        touch.layerMask = 1;
                        _interactionGo.Add(data.interaction, go);
                        // Hidden until the animation callback in CheckRoleAnimation activates it.
                        go.SetActive(false);
                        touch.onClick.AddListener(() => { OnInteraction(touch); });
                    }
                    else
                    {
                        _interactionGo.Add(data.interaction, g.gameObject);
                        g.SetActive(false);
                        var touch = g.GetComponent<SpriteTouch>();
                        // Without a SpriteTouch, the object is registered and hidden but nothing
                        // listens for a click.
                        if(touch != null)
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
            // Clearing the listeners and deactivating before resuming keeps a second click from
            // queuing another StartDialogue.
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
            if(_datas.Count == 0)
            {
                SkipAll();
                yield break;
            }
            yield return new WaitForSeconds(0.3f);
            var data = _datas[0];
            _datas.RemoveAt(0);
            // Any direction other than Left gives true. _direction is consumed alongside _datas
            // and needs at least as many entries.
            var dir = _direction[0] != Direction.Left;
            _direction.RemoveAt(0);

            CheckRoleAnimation(data);

            foreach (var effect in data.soundEffects)
            {
                AudioHelper.Instance.PlaySoundEffect(effect.path, 1, effect.delay);
            }
            var time = 0f;
            if (data.filePath != string.Empty)
            {
                // A voice without text plays with its own delay and leaves time at 0, so only the
                // 0.5-second wait follows.
                if (data.text == String.Empty)
                {
                    AudioHelper.Instance.PlaySoundEffect(data.filePath, 1, data.delay);
                }
                else
                {
                    // The delay is waited here before the voiced text. For example, a delay of 0.5
                    // and a returned time of 2 end this call 0.3 + 0.5 + 2.5 seconds after it
                    // starts.
                    if (data.delay > 0)
                        yield return new WaitForSeconds(data.delay);

                    time = AudioHelper.Instance.PlaySoundEffectWithText(data.filePath, data.text, dir, () =>
                    {
                        // At the end of the text, no interaction means the bottom text moves on;
                        // an interaction hides it until the object is clicked.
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

        /// <summary>
        /// For each armature, every animation name before a match zero-scales it, and the match
        /// restores the stored scale, activates and plays it, and ends that armature's loop. For
        /// example, anims [wave, walk, idle] with animation walk: wave zero-scales, walk restores
        /// and plays, and idle is never reached. Armatures lacking the animation end at zero scale,
        /// and those with no animations are untouched.
        /// </summary>
        private void CheckRoleAnimation(SoundTimeLinePlayer.TimeLineData data)
        {
            foreach (var arm in _armatures)
            {
                for (int i = 0; i < arm.anims.Count; i++)
                {
                    var anim = arm.anims[i];
                    if (!_armaturesScale.ContainsKey(arm.name))
                    {
                        _armaturesScale.Add(arm.name, arm.transform.localScale);
                    }
                    if (anim == data.animation)
                    {
                        arm.gameObject.SetActive(true);
                        arm.transform.localScale = _armaturesScale[arm.name];
                        arm.PlayAnimation(data.animation, () =>
                        {
                            if (data.endAnimation != string.Empty)
                            {
                                arm.PlayAnimation(data.endAnimation);
                            }
                            if (data.interaction != string.Empty)
                            {
                                // Only an inactive object is shown, so one already visible does
                                // not get a second hand tip.
                                if (!_interactionGo[data.interaction].activeSelf)
                                {
                                    _interactionGo[data.interaction].SetActive(true);
                                    var go = _interactionGo[data.interaction];
                                    LevelPageManager.Instance.uiController.ShowHandClickTip(go.transform.position);
                                }
                            }
                        });
                        break;
                    }
                    arm.transform.localScale = Vector3.zero;
                }
            }

            var role = data.role;

            if (role != string.Empty)
            {
                // A non-empty role has to be a key in headIconSprites.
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
            // Destroyed after the base finish, so the start story does not remain in the scene.
            Destroy(gameObject);
        }
    }
}
