/*
 * Plays the closing story as a run of timeline entries. Each StartDialogue call takes the next
 * entry and direction, shows the armature whose animation list holds that entry's animation, and
 * plays its sound effects and voice with subtitle text. An entry that names an interaction hides
 * the text and, when its animation ends, reveals a touch object with a hand tip. Clicking that
 * object hides it and starts the next entry. ReadData must register these objects under their
 * interaction names before any such entry plays, because they are looked up by those names.
 */
namespace Level4
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Events;

    public class LevelFinishStory : LevelStoryBase
    {
        /// <summary>
        /// Set in Awake to the first Bone2D.Armature found under this object.
        /// </summary>
        [HideInInspector]
        public Bone2D.Armature mainArmature;
        List<Bone2D.Armature> _armatures = new List<Bone2D.Armature>();
        /// <summary>
        /// Interaction objects by name. ReadData fills it, and it is read when an entry's animation
        /// ends.
        /// </summary>
        Dictionary<string, GameObject> _interactionGo = new Dictionary<string, GameObject>();
        /// <summary>
        /// Original scale of each armature by name, recorded on CheckRoleAnimation's first visit so
        /// zero-scaled armatures can be restored.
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
            // The first entry starts 0.2 s after the base story begins.
            StartCoroutine(DelayCall(0.2f, StartAnimation));
        }


        protected override void ReadData()
        {
            base.ReadData();
            foreach (var d in _datas)
            {
                // Each line naming an interaction needs a scene object of that name; a missing one
                // is created with a trigger collider and SpriteTouch, and registered like a found
                // one.
                if (d.interaction != string.Empty)
                {
                    var go = GameObject.Find(d.interaction);
                    if (go == null)
                    {
                        Debug.LogError("缺少交互对象: " + d.interaction);
                        Debug.LogError("已经创建好，编辑器状态下复制保存即可！ ");
                        GameObject newGO = new GameObject();
                        newGO.transform.SetParent(transform);
                        newGO.name = d.interaction;
                        newGO.transform.localScale = Vector3.one;
                        var c = newGO.AddComponent<CircleCollider2D>();
                        c.isTrigger = true;
                        var st = newGO.AddComponent<SpriteTouch>();
                        // Layer mask 1 is the Default layer bit.
                        st.layerMask = 1;
                        // Dictionary.Add throws if two entries name the same interaction.
                        _interactionGo.Add(d.interaction, newGO);
                        // Interaction objects stay hidden until an entry's animation finishes.
                        newGO.SetActive(false);
                        st.onClick.AddListener(() => { OnInteraction(st); });
                    }
                    else
                    {
                        _interactionGo.Add(d.interaction, go.gameObject);
                        go.SetActive(false);

                        var sp = go.GetComponent<SpriteTouch>();
                        if (sp != null)
                        {
                            sp.onClick.AddListener(() =>
                            {
                                OnInteraction(sp);
                            });
                        }
                    }

                }
            }
            Debug.Log("Data Readed!");
        }

        /// <summary>
        /// Listeners are removed and the object is hidden, so each interaction object advances the
        /// story only once.
        /// </summary>
        void OnInteraction(SpriteTouch touch)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button");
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
            if (_datas.Count == 0)
            {
                SkipAll();
            }
            yield return new WaitForSeconds(0.3f);
            SoundTimeLinePlayer.TimeLineData data = _datas[0];
            _datas.RemoveAt(0);
            // dir is true for any direction other than Left.
            bool dir = _direction[0] != Direction.Left;
            _direction.RemoveAt(0);
            CheckRoleAnimation(data);
            foreach (var s in data.soundEffects)
            {
                AudioHelper.Instance.PlaySoundEffect(s.path, 1f, s.delay);
            }
            // time stays 0 unless a voice with text plays, so other entries wait only 0.5 s after
            // the 0.3 s start.
            float time = 0;
            if (data.filePath != string.Empty)
            {
                if (data.text == string.Empty)
                {
                    AudioHelper.Instance.PlaySoundEffect(data.filePath, 1f, data.delay);
                }
                else
                {
                    if (data.delay > 0)
                    {
                        // The delay is waited here because the text variant is called without it.
                        yield return new WaitForSeconds(data.delay);
                    }
                    // When the voice ends, an entry without an interaction advances the text. An
                    // entry with one hides the text and waits for the click handled in
                    // OnInteraction.
                    time = AudioHelper.Instance.PlaySoundEffectWithText(data.filePath, data.text, dir, () =>
                    {
                        if (data.interaction == string.Empty)
                        {
                            bottomText.ShowNext();
                            Debug.Log("ShowNext");
                        }
                        else
                        {
                            bottomText.HideText();
                            Debug.Log("HideText");
                        }
                    });
                }
            }
            yield return new WaitForSeconds(time + 0.5f);
        }

        /// <summary>
        /// For each armature, every anim before the matching one sets its scale to zero; the match
        /// then restores the recorded scale and plays. An armature with no match ends at zero
        /// scale. Example: with anims [a, b] and entry animation b, the armature is scaled to zero
        /// at a and back at b.
        /// </summary>
        void CheckRoleAnimation(SoundTimeLinePlayer.TimeLineData data)
        {
            foreach (var arm in _armatures)
            {
                foreach (var anim in arm.anims)
                {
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
                            // The interaction object is activated only if it is still hidden, and
                            // the hand tip is shown at its position.
                            if (data.interaction != string.Empty)
                            {
                                var go = _interactionGo[data.interaction];
                                if (!go.activeSelf)
                                {
                                    go.SetActive(true);
                                    LevelPageManager.Instance.uiController.ShowHandClickTip(go.transform.position);
                                }
                            }
                        }, 0);
                        break;
                    }
                    else
                    {
                        arm.transform.localScale = Vector3.zero;
                    }
                }
            }
            var role = data.role;
            if (role != string.Empty)
            {
                // role selects the head icon, and an empty role keeps the current one.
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

        /// <summary>
        /// Hides any hand tip left from an unclicked interaction before the base finish runs.
        /// </summary>
        protected override void OnStoryFinish()
        {
            LevelPageManager.Instance.uiController.HideHandClickTip();
            base.OnStoryFinish();
        }

    }
}
