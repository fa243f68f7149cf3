/*
 * Drives the level's play scene. After the opening story it tweens the scene into place. It then
 * reacts to hover callbacks from draggable tools by fading slots, advancing per-target progress
 * and marking tools complete. Hover handlers keep progress in each target's HandleTarget.userFloat
 * and report it through Messenger progress events. Once progress reaches 1 they remove the
 * collider, send the tool back and call SetToolDone after its return tween. SetToolDone counts
 * completed entries of tools, reveals the next plate after each third, and starts the finish
 * sequence once every entry is complete.
 */
namespace Level4
{
    using UnityEngine;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using DG.Tweening;
    using UnityEngine.UI;

    public class GameViewController : BaseView
    {
        [Space]
        public Transform container;
        public Transform bg;

        [Header("是否按顺序使用工具")]
        public bool useToolInOrder = false;
        [Space]
        public List<UIToolCompleteCheck> tools = new List<UIToolCompleteCheck>();
        [Space]
        public LevelStartStory startStory;
        public LevelFinishStory finishStory;
        [Space]
        public Bone2D.Armature mainArmature;
        // 异物1
        Bone2D.Slot foreign_matter1;
        // 异物2
        Bone2D.Slot foreign_matter2;
        // 异物3
        Bone2D.Slot foreign_matter3;
        // 异物4
        Bone2D.Slot foreign_matter4;
        /// <summary>
        /// Every tool that calls PlayLoopSound shares this one flag, so a second tool cannot start
        /// its loop while another's is playing.
        /// </summary>
        bool isPlaying;
        int tissueNum = 0;
        SpriteRenderer _swapTarget;
        /// <summary>
        /// Set by OnWoundPlastConfirmed. Until then a plaster hover opens the choice bar instead of
        /// applying a plaster.
        /// </summary>
        bool isChoosed;
        /// <summary>
        /// Keeps ShowSecondBar from being called more than once before a plaster is chosen.
        /// </summary>
        bool isShowBar;
        /// <summary>
        /// Sprite for the plaster tool. It is first taken from the tool itself, then replaced by
        /// the option picked in OnChangeWoundPlast.
        /// </summary>
        Sprite woundPlast;
        /// <summary>
        /// Shared count for the plaster task. OnTool3Hover adds one per plaster applied and
        /// WoundplastMoveEvent adds one per plaster moved, so two of each bring it to 4.
        /// </summary>
        int woundNum = 0;
        /// <summary>
        /// Sibling index of the picked plaster option, later used as the display index of the
        /// applied plaster slot.
        /// </summary>
        int childIndex = 0;
        /// <summary>
        /// Image of the plaster tool, cached on hover. OnWoundPlastConfirmed relies on a hover
        /// having set it already.
        /// </summary>
        Image _woundplastImage;
        /// <summary>
        /// Finished massager targets. At 2, tools[0] is marked done as well.
        /// </summary>
        int massagerNum = 0;
        /// <summary>
        /// Finished eye wash targets. At 2, tools[0] is marked done as well.
        /// </summary>
        int showerNum = 0;
        /// <summary>
        /// Finished medicine uses. At 2, drag stays off and the medicine task ends.
        /// </summary>
        int activeNum = 0;

        void Awake()
        {
            // The scene starts offset here, and StartGame tweens the container back to the origin.
            container.localPosition = new Vector3(-0.5f, 0.8f, 0f);
            // The four foreign matter slots are looked up once so the eye wash handler can fade
            // them together with the bloodshot slots.
            foreign_matter1 = container.Find("oldman/slots/foreign_matter1").GetComponent<Bone2D.Slot>();
            foreign_matter2 = container.Find("oldman/slots/foreign_matter2").GetComponent<Bone2D.Slot>();
            foreign_matter3 = container.Find("oldman/slots/foreign_matter3").GetComponent<Bone2D.Slot>();
            foreign_matter4 = container.Find("oldman/slots/foreign_matter4").GetComponent<Bone2D.Slot>();
        }

        public void ShowStory(System.Action callBack)
        {
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f);
            startStory.StartStory();
            // callBack is invoked without a null check, so it must be supplied. StartGame runs
            // right after it when the opening story ends.
            startStory.OnStoryEnd += () =>
            {
                callBack();
                StartGame();
            };
        }

        void Start()
        {
            // Each plate's completion checks are appended in hierarchy order.
            foreach (Transform plate in LevelPageManager.Instance.uiController.bottomPlatesParent)
            {
                UIToolCompleteCheck[] checks = plate.GetComponentsInChildren<UIToolCompleteCheck>();
                foreach (UIToolCompleteCheck check in checks)
                {
                    tools.Add(check);
                }
            }
        }

        /// <summary>
        /// Over 1.2 s, after a 0.2 s delay, brings background, armature and container to unit scale
        /// and moves the container back from the Awake offset to the origin.
        /// </summary>
        public void StartGame()
        {
            // 过度移动
            bg.DOScale(Vector3.one, 1.2f).SetEase(Ease.InOutQuad).SetDelay(0.2f);
            mainArmature.transform.DOScale(Vector3.one, 1.2f).SetEase(Ease.InOutQuad).SetDelay(0.2f);
            container.DOScale(Vector3.one, 1.2f).SetEase(Ease.InOutQuad).SetDelay(0.2f);
            container.DOLocalMove(Vector3.zero, 1.2f).SetEase(Ease.InOutQuad).SetDelay(0.2f);
        }

        /// <summary>
        /// Snaps the armature to unit scale and plays the ashore animation with a voice line, then
        /// after 7 s cross-fades to the idle animation.
        /// </summary>
        IEnumerator _StartGame()
        {
            mainArmature.transform.localScale = Vector3.one;
            mainArmature.animator.CrossFade("1ashore", 0.1f);
            AudioManager.Instance.PlaySoundEffect("Vo/57", 1f, 1f);
            yield return new WaitForSeconds(7f);
            mainArmature.animator.CrossFade("2standbyfish", 0.1f);
        }

        protected override void PreLoadComplete()
        {
            base.PreLoadComplete();
        }

        /// <summary>
        /// The zoom methods tween only the container, over 0.4 s. The head and out variants run
        /// callBack, when given, after the move finishes.
        /// </summary>
        public void ZoomInBody()
        {
            container.DOScale(1.5f, 0.4f).SetEase(Ease.OutQuart);
            container.DOLocalMove(new Vector3(-0.31f, 2.64f, 0f), 0.4f).SetEase(Ease.OutQuart);
        }

        public void ZoomInHead(System.Action callBack = null)
        {
            container.DOScale(1.8f, 0.4f).SetEase(Ease.OutQuart);
            container.DOLocalMove(new Vector3(-0.50f, -2.6f, 0f), 0.4f).SetEase(Ease.OutQuart).OnComplete(() =>
            {
                if (callBack != null) callBack();
            });
        }

        public void ZoomOut(System.Action callBack = null)
        {
            container.DOScale(1f, 0.4f).SetEase(Ease.OutQuart);
            container.DOLocalMove(Vector3.zero, 0.4f).SetEase(Ease.OutQuart).OnComplete(() =>
            {
                if (callBack != null) callBack();
            });
        }

        private void ShowMainArmature()
        {
        }

        /// <summary>
        /// isPlaying keeps the loop from restarting on every hover frame; the loop's one stop
        /// handler runs on the tool's next return and then removes itself.
        /// </summary>
        void PlayLoopSound(CollisionTriggerTool tool, string path)
        {
            if (!isPlaying)
            {
                AudioManager.Instance.PlayMusic(path, 1f, true, false);
                System.Action<UGUIDrag> stop = null;
                stop = (obj) =>
                {
                    tool.drager.OnTweenOverAction -= stop;
                    AudioManager.Instance.StopMusicByPath(path);
                    isPlaying = false;
                };
                tool.drager.OnTweenOverAction += stop;
            }
            // Set even when a loop is already playing, so repeated hovers keep the flag on until
            // the stop handler clears it.
            isPlaying = true;
        }

        /// <summary>
        /// Handles one hover step. Each call adds 0.01 to the target's progress, so about 100 calls
        /// fade its slot from alpha 1 to 0. For example, at progress 0.25 the alpha is 0.75.
        /// </summary>
        public void OnTool1Hover(CollisionTriggerTool tool)
        {
            PlayLoopSound(tool, "rub");
            mainArmature.PlayAnimation("2standby2", 1f);
            Transform currentTarget = tool.currentCollider.transform;
            HandleTarget ht = currentTarget.GetComponent<HandleTarget>();
            ht.userFloat += 0.01f;
            float percent = ht.userFloat;
            // The indicator key joins the tool and target names, so each tool and target pair has
            // its own bar.
            Messenger.DispatchEvent("event_show_progress_indicator", tool.name + currentTarget.name);
            Messenger.DispatchEvent("event_set_progress_indicator_progress", tool.name + currentTarget.name, percent);

            // 喷泡沫
            Bone2D.Slot slot = currentTarget.parent.GetComponent<Bone2D.Slot>();
            Color color = slot.color;
            color.a = 1f - percent;
            slot.color = color;

            // On completion the collider is removed first and the tool is sent back. Its sounds
            // are stopped and SetToolDone is called only when the return tween ends.
            if (percent >= 1f)
            {
                tool.RemoveCurrentCollider(() =>
                {
                    tissueNum += 1;
                    tool.drager.BackPosition();
                    tool.drager.OnTweenOverAction += (UGUIDrag obj) =>
                                    {
                                        tool.StopSounds();
                                        SetToolDone(tool.gameObject);
                                    };
                }, true);
                // The shared particle is moved to the finished target before it plays.
                LevelPageManager.Instance.quanpingsmallParticle.transform.position = currentTarget.position;
                LevelPageManager.Instance.quanpingsmallParticle.Play();
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
            }
        }

        /// <summary>
        /// Uses the same progress rule as OnTool1Hover. It fades the sibling named swap instead of
        /// the parent slot and leaves the armature animation alone.
        /// </summary>
        public void OnTool2Hover(CollisionTriggerTool tool)
        {
            PlayLoopSound(tool, "rub");
            // 读出被擦出的闪电
            Transform currentTarget = tool.currentCollider.transform;
            HandleTarget ht = currentTarget.GetComponent<HandleTarget>();
            ht.userFloat += 0.01f;
            float percent = ht.userFloat;
            SpriteRenderer sr = currentTarget.parent.Find("swap").GetComponent<SpriteRenderer>();
            Color color = sr.color;
            color.a = 1f - percent;
            sr.color = color;

            Messenger.DispatchEvent("event_show_progress_indicator", tool.name + currentTarget.name);
            Messenger.DispatchEvent("event_set_progress_indicator_progress", tool.name + currentTarget.name, percent);
            if (percent >= 1f)
            {
                tool.RemoveCurrentCollider(() =>
                {
                    tool.drager.BackPosition();
                    tool.drager.OnTweenOverAction += (UGUIDrag obj) =>
                                {
                                    tool.StopSounds();
                                    SetToolDone(tool.gameObject);
                                };
                }, true);
                LevelPageManager.Instance.quanpingsmallParticle.transform.position = currentTarget.position;
                LevelPageManager.Instance.quanpingsmallParticle.Play();
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
            }
        }

        /// <summary>
        /// Plaster handler in two phases. Before a plaster is chosen, the first hover opens the
        /// choice bar and sends the tool back. After OnWoundPlastConfirmed, each hover applies the
        /// chosen plaster to the target.
        /// </summary>
        public void OnTool3Hover(CollisionTriggerTool tool)
        {
            Transform currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            _woundplastImage = tool.GetComponent<Image>();
            // This handler runs on the next return only, restoring the chosen sprite and scaling
            // to 1.5.
            System.Action<UGUIDrag> onBack = null;
            onBack = (UGUIDrag obj) =>
                {
                    tool.drager.OnTweenOverAction -= onBack;
                    tool.SetDragEnable(true);
                    _woundplastImage.sprite = woundPlast;
                    _woundplastImage.transform.GetChild(0).GetComponent<Image>().sprite = woundPlast;
                    tool.transform.DOScale(Vector3.one * 1.5f, 0.5f);
                };
            tool.drager.OnTweenOverAction += onBack;

            if (isChoosed)
            {
                tool.SetDragEnable(false);
                tool.transform.DOScale(Vector3.one * 0.5f, 0.5f).OnComplete(() =>
                                                                  {
                                                                      tool.transform.localScale = Vector3.zero;
                                                                      tool.drager.BackPosition();
                                                                  });
                AudioManager.Instance.PlaySoundEffect("bandage");
                tool.transform.DORotate(new Vector3(0, 0, -30), 0.5f).SetRelative(true);
                // Moves by the offset from the tool's trigger point to the collider, so the
                // trigger point lands on the target in 0.2 s.
                tool.transform.DOMove(tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position, 0.2f).SetRelative(true).OnComplete(() =>
                    {
                        woundNum++;
                        Transform pos = currentTarget.parent.Find("woundplast");
                        pos.parent.GetChild(0).GetComponent<MeshRenderer>().enabled = false;
                        Bone2D.Slot slot = pos.Find("slots/Woundplast_1").GetComponent<Bone2D.Slot>();

                        // After the second plaster is applied the tool stops taking touches.
                        // woundNum then goes on to 4 through WoundplastMoveEvent.
                        if (woundNum >= 2)
                        {
                            tool.transform.GetComponent<UIToolCompleteCheck>().touchEnable = false;
                        }
                        // childIndex from OnChangeWoundPlast picks which plaster image the slot
                        // shows.
                        slot.displayIndex = childIndex;
                        slot.gameObject.SetActive(true);
                        // The placed plaster becomes interactive only after the 2 s wait in
                        // ThrowWoundplast.
                        StartCoroutine(ThrowWoundplast(pos));
                        tool.RemoveCurrentCollider(() =>
                        {
                        }, true);
                    });
            }
            else
            {
                if (isShowBar)
                {
                    return;
                }
                isShowBar = true;
                // Remembers the tool's current sprite so onBack can put it back if no other option
                // is picked.
                woundPlast = tool.transform.GetChild(0).GetComponent<Image>().sprite;
                LevelPageManager.Instance.uiController.ShowSecondBar(0);
                tool.drager.BackPosition();

            }
        }

        /// <summary>
        /// Finds the sibling index of the picked option by name, and the last match wins if names
        /// repeat. It takes the option's second child sprite as the plaster sprite.
        /// </summary>
        public void OnChangeWoundPlast(GameObject go)
        {
            AudioManager.Instance.PlaySoundEffect("choose");
            Transform pos = go.transform.parent;
            for (int i = 0; i < pos.childCount; i++)
            {
                if (go.name.Equals(pos.GetChild(i).name))
                {
                    childIndex = i;
                }
            }
            woundPlast = go.transform.GetChild(1).GetComponent<Image>().sprite;
        }

        /// <summary>
        /// OnTool3Hover must have run first to cache _woundplastImage. From here on, plaster hovers
        /// apply the plaster.
        /// </summary>
        public void OnWoundPlastConfirmed()
        {
            isChoosed = true;
            _woundplastImage.sprite = woundPlast;
            _woundplastImage.transform.GetChild(0).GetComponent<Image>().sprite = woundPlast;
        }

        public void WoundplastMoveEvent(Transform trans)
        {
            trans.GetChild(0).gameObject.SetActive(false);
            AudioManager.Instance.PlaySoundEffect("bandage");
            // Example: after two plasters woundNum is 2. The two move animations raise it to 3 and
            // then 4, and at 4 the cure animation plays and tools[2] is marked done.
            trans.GetComponent<Bone2D.Armature>().PlayAnimation("2move", () =>
                {
                    woundNum++;
                    if (woundNum >= 4)
                    {
                        mainArmature.PlayAnimation("3standby_cure_wounds", 1f);
                        SetToolDone(tools[2].gameObject);
                    }
                }, 0.5f);
        }

        /// <summary>
        /// Waits 2 s, then enables the placed plaster's collider and shows its first child, which
        /// WoundplastMoveEvent hides again.
        /// </summary>
        IEnumerator ThrowWoundplast(Transform plast)
        {
            yield return new WaitForSeconds(2);
            plast.GetComponent<CircleCollider2D>().enabled = true;
            plast.transform.GetChild(0).gameObject.SetActive(true);
        }

        /// <summary>
        /// Massager handler with the same 0.01 step and slot fade as OnTool1Hover. After the second
        /// finished target it marks tools[0] done along with this tool.
        /// </summary>
        public void OnTool4Hover(CollisionTriggerTool tool)
        {
            // 按摩片
            Transform currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            HandleTarget ht = currentTarget.GetComponent<HandleTarget>();
            ht.userFloat += 0.01f;
            float percent = ht.userFloat;
            Bone2D.Slot slot = currentTarget.parent.GetComponent<Bone2D.Slot>();
            Color color = slot.color;
            color.a = 1f - percent;
            slot.color = color;
            Messenger.DispatchEvent("event_show_progress_indicator", tool.name + currentTarget.name);
            Messenger.DispatchEvent("event_set_progress_indicator_progress", tool.name + currentTarget.name, percent);
            if (percent >= 1f)
            {
                tool.RemoveCurrentCollider(() =>
                {
                    massagerNum++;
                    tool.drager.BackPosition();
                    tool.drager.OnTweenOverAction += (UGUIDrag obj) =>
                                    {
                                        if (massagerNum >= 2)
                                        {
                                            SetToolDone(tools[0].gameObject);
                                        }
                                        tool.StopSounds();
                                        SetToolDone(tool.gameObject);
                                    };
                }, true);
                LevelPageManager.Instance.quanpingsmallParticle.transform.position = currentTarget.position;
                LevelPageManager.Instance.quanpingsmallParticle.Play();
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
            }
        }

        public void OnTool5Hover(CollisionTriggerTool tool)
        {
            // 洗眼液
            Transform currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            HandleTarget ht = currentTarget.GetComponent<HandleTarget>();
            // Eye wash advances 0.03 per call, so about 34 calls finish a target.
            ht.userFloat += 0.03f;
            float percent = ht.userFloat;

            Bone2D.Slot slot = currentTarget.parent.GetComponent<Bone2D.Slot>();
            Color color = slot.color;
            color.a = 1f - percent;
            slot.color = color;
            // The foreign matter slots of each eye get the same colour as that eye's bloodshot
            // slot, so they fade out together.
            switch (currentTarget.parent.name)
            {
                case "bloodshot1":
                    foreign_matter1.color = color;
                    foreign_matter2.color = color;
                    break;
                case "bloodshot2":
                    foreign_matter3.color = color;
                    foreign_matter4.color = color;
                    break;
                default:
                    break;
            }
            if (percent >= 1f)
            {
                tool.RemoveCurrentCollider(() =>
                {
                    showerNum++;
                    tool.drager.BackPosition();
                    tool.drager.OnTweenOverAction += (UGUIDrag obj) =>
                                    {
                                        // At the second finished target tools[0] is marked done as
                                        // well.
                                        if (showerNum >= 2)
                                        {
                                            SetToolDone(tools[0].gameObject);
                                        }
                                        tool.StopSounds();
                                        SetToolDone(tool.gameObject);
                                    };
                }, true);
                LevelPageManager.Instance.quanpingsmallParticle.transform.position = currentTarget.position;
                LevelPageManager.Instance.quanpingsmallParticle.Play();
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
            }
        }

        /// <summary>
        /// Medicine handler. Drag is off while the tool's own armature plays its use animation;
        /// after it ends the effect plays, the tool returns and the target's collider is removed.
        /// </summary>
        public void OnTool6Hover(CollisionTriggerTool tool)
        {
            // 特效药
            Transform currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            System.Action<UGUIDrag> onBack = null;
            onBack = (UGUIDrag obj) =>
                {
                    // The medicine tool is re-enabled after its next return until it has been
                    // used on two targets.
                    tool.drager.OnTweenOverAction -= onBack;
                    if (activeNum < 2)
                    {
                        tool.SetDragEnable(true);
                    }
                };
            tool.drager.OnTweenOverAction += onBack;
            tool.SetDragEnable(false);
            Bone2D.Armature medicine = tool.GetComponentInChildren<Bone2D.Armature>();
            AudioManager.Instance.PlaySoundEffect("drop", 1f, 0.7f);
            medicine.PlayAnimation("2use", () =>
                {
                    LevelPageManager.Instance.quanpingsmallParticle.transform.position = currentTarget.position;
                    LevelPageManager.Instance.quanpingsmallParticle.Play();
                    AudioManager.Instance.PlaySoundEffect("UI/shiny");
                    tool.drager.BackPosition();
                    // activeNum rises before the return tween ends, so onBack sees the new count.
                    // After the second use it is 2 and drag stays off.
                    activeNum++;
                    tool.RemoveCurrentCollider(() =>
                    {
                    }, true);
                    // At two uses the main armature plays its standby animation, and tools[5] is
                    // marked done when that animation ends.
                    if (activeNum >= 2)
                    {
                        mainArmature.PlayAnimation("4standby", () =>
                            {
                                SetToolDone(tools[5].gameObject);
                            }, 0.5f);
                    }

                }, 0.5f);
        }

        /// <summary>
        /// Random.Range(0, 2) yields 0 or 1, so half the time a random voice plays. Drag and
        /// raycasts are switched off; after 0.2 s the tool receives OnComplete, raycasts return and
        /// completed tools are counted.
        /// </summary>
        private void SetToolDone(GameObject t)
        {
            var soundIndex = UnityEngine.Random.Range(0, 2);
            if (soundIndex == 0)
            {
                LevelPageManager.Instance.PlayRandomSoundImmediately();
            }

            CollisionTriggerTool drag = t.GetComponent<CollisionTriggerTool>();
            if (drag)
            {
                drag.SetDragEnable(false);
            }
            Image image = t.GetComponent<Image>();
            if (image)
            {
                image.raycastTarget = false;
            }
            StartCoroutine(DelayCallBack(0.2f, () =>
            {
                t.SendMessage("OnComplete");
                if (image)
                {
                    image.raycastTarget = true;
                }
                int count = 0;
                foreach (var tp in tools)
                {
                    if (tp.Complete)
                    {
                        count++;
                    }
                }

                // Every third completion reveals the next plate, for example at 3 or 6 completed
                // tools. A count of 0 also passes this test.
                if (count % 3 == 0)
                {
                    LevelPageManager.Instance.uiController.ShowNextPlate();
                }

                // Once every listed tool is complete the finish sequence starts. Otherwise, in
                // ordered mode, the tool at index count is enabled, which is the next one when
                // tools finish in list order.
                if (tools.Count == count)
                {
                    StartCoroutine(StartFinishStory());
                }
                else if (useToolInOrder)
                {
                    UIToolCompleteCheck tc = tools[count];
                    tc.SetTouchEnable(true);
                }
            }));
        }

        /// <summary>
        /// Hides the plate, waits 1 s, then dispatches EyeLensCheck over Messenger.
        /// </summary>
        IEnumerator StartFinishStory()
        {
            LevelPageManager.Instance.uiController.HidePlate();
            yield return new WaitForSeconds(1f);
            Messenger.DispatchEvent("EyeLensCheck");
        }

        public void OnGameDone()
        {
            LevelPageManager.Instance.SetLevelComplete();
        }
    }

}
