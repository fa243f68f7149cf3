/*
 * Drives one level's scene: an intro story, a tap on a light that turns the grey main armature
 * white, then a series of dragged tools whose hover handlers animate each target and mark the tool
 * complete. Start gathers every UIToolCompleteCheck under the bottom plates into tools, and that
 * list's order decides the indices used by ShowClipSwitch and by ordered play. The tool handlers
 * reach SetToolDone either directly or through a return tween. SetToolDone counts completed tools,
 * advances plates and, once all are done, runs StartFinishStory, which leads to OnGameDone. The
 * zoom methods tween container and bg together, and BlockLayer covers some multi-step animations
 * until they end.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Level3
{
    public class GameViewController : BaseView
    {
        /// <summary>
        /// When true, each completion in SetToolDone enables touch on tools[toolDoneCount], the
        /// next tool in list order; when false this class enables no next tool.
        /// </summary>
        [Header("是否按顺序使用工具")]
        public bool useToolInOrder = false;
        [Space]
        public Transform container;
        /// <summary>
        /// Zoomed together with container but to a smaller scale (1.2 against 1.3 in ZoomInHead),
        /// so the background grows less than the foreground.
        /// </summary>
        public Transform bg;
        [Space]
        public LevelStartStory startStory;
        public LevelFinishStory finishStory;

        [Space]
        public Bone2D.Armature mainArmature;

        [Space]
        public EyeCheckPopup eyeCheckPopup;

        /// <summary>
        /// Activated only when the start story ends, at the same time as container.
        /// </summary>
        public GameObject Bottom_Anchor;
        [Space]
        public List<UIToolCompleteCheck> tools = new List<UIToolCompleteCheck>();

        SpriteTouch lightTouch;

        public void Awake()
        {
            // Find returns null if the path is missing, and GetComponent on that throws, so
            // container must hold Baby/LightTouch before Awake.
            lightTouch = container.Find("Baby/LightTouch").GetComponent<SpriteTouch>();
            mainArmature.color = new Color32(110, 110, 110, 255);
        }

        void Start()
        {
            // Iterating a Transform visits its direct children, so each child of
            // bottomPlatesParent is one plate. GetComponentsInChildren without an argument skips
            // inactive objects, so a checker that is inactive at Start is left out of tools and of
            // the completion count.
            foreach (Transform plate in LevelPageManager.Instance.uiController.bottomPlatesParent)
            {
                var checkers = plate.GetComponentsInChildren<UIToolCompleteCheck>();
                foreach (var checker in checkers)
                {
                    tools.Add(checker);
                }
            }

            // Starts framed on the head over 2 s; ShowStory zooms back out once the story ends.
            ZoomInHead();
        }

        /// <summary>
        /// Holds ShowStory's callback until the light tap's animation finishes.
        /// </summary>
        Action _showStoryCallBack;
        public void ShowStory(Action callBack)
        {
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
            startStory.StartStory();
            // When the story ends this reveals the scene, stores callBack, zooms out over 1.2 s
            // and only then brings in the light.
            startStory.OnStoryEnd += () =>
            {
                Bottom_Anchor.SetActive(true);
                container.gameObject.SetActive(true);
                _showStoryCallBack = callBack;

                ZoomOut(() =>
                {
                    ShowLightTouch();
                });
            };
        }

        void ShowLightTouch()
        {
            // The crying loop started here is stopped only when the light's 2move1 animation ends.
            AudioManager.Instance.PlayMusic("baby_cry");
            var lightArm = lightTouch.GetComponentInChildren<Bone2D.Armature>();
            // Slides the light to local x 1.8 over 0.5 s; the tap listener is attached only after
            // that slide.
            lightTouch.transform.DOLocalMoveX(1.8f, 0.5f).OnComplete(() =>
            {
                AudioManager.Instance.PlaySoundEffect("Vo/60");
                LevelPageManager.Instance.uiController.ShowHandClickTip(lightTouch.transform.position);
                lightTouch.onClick.AddListener(() =>
                 {
                     // The first tap disables lightTouch, so later taps return here and the
                     // brightening and callback run once.
                     if (!lightTouch.enabled)
                         return;

                     // Tweens the main armature from its grey start to white over 0.5 s, then
                     // plays a random sound.
                     DOTween.To(() => mainArmature.color,
                                 (c) => mainArmature.color = c,
                                 Color.white,
                                 0.5f
                                 ).OnComplete(() =>
                                 {
                                     LevelPageManager.Instance.PlayRandomSoundImmediately();
                                 });

                     AudioManager.Instance.PlaySoundEffect("light");
                     LevelPageManager.Instance.uiController.HideHandClickTip();
                     lightTouch.enabled = false;
                     // When 2move1 ends, the light idles, the crying stops, the main armature
                     // idles and the stored ShowStory callback runs.
                     lightArm.PlayAnimation("2move1", () =>
                     {
                         lightArm.PlayAnimation("3standby");
                         AudioManager.Instance.StopMusicByPath("baby_cry");
                         mainArmature.PlayAnimation("1stand_by");
                         _showStoryCallBack();
                     });
                 });

            });
        }

        protected override void PreLoadComplete()
        {
            base.PreLoadComplete();
        }

        /// <summary>
        /// Not called in this class; it zooms to scale 1.5 in 0.4 s with different eases for scale
        /// and move, and leaves bg as it is.
        /// </summary>
        public void ZoomInBody()
        {
            float t = 0.4f;
            Ease ease = Ease.OutQuart;
            container.DOScale(1.5f, t).SetEase(ease);
            container.DOLocalMove(new Vector3(-0.31f, 2.64f, 0), t)
                    .SetEase(Ease.OutSine);
        }

        /// <summary>
        /// The callback runs when the container move ends; the bg tweens use the same 2 s, so both
        /// layers finish together.
        /// </summary>
        public void ZoomInHead(Action callback = null)
        {
            float t = 2f;
            Ease ease = Ease.OutQuad;

            container.DOScale(1.3f, t).SetEase(ease);
            container.DOLocalMove(new Vector3(0.2f, -0.5f, 0), t)
                    .SetEase(ease)
                    .OnComplete(() =>
                    {
                        if (callback != null)
                            callback();
                    });

            bg.DOScale(1.2f, t).SetEase(ease);
            bg.DOLocalMove(new Vector3(0.2f, 0.5f, 0), t)
                    .SetEase(ease);
        }

        /// <summary>
        /// Returns container and bg to scale 1 at the local origin over 1.2 s, undoing either
        /// zoom-in; the callback follows the container move.
        /// </summary>
        public void ZoomOut(Action callback = null)
        {

            float t = 1.2f;
            Ease ease = Ease.OutQuad;

            container.DOScale(1, t).SetEase(ease);
            container.DOLocalMove(Vector3.zero, t)
                    .SetEase(ease)
                    .OnComplete(() =>
                    {
                        if (callback != null)
                            callback();
                    });

            bg.DOScale(1f, t).SetEase(ease);
            bg.DOLocalMove(Vector3.zero, t)
                    .SetEase(ease);

        }

        void ShowMainArmature()
        {

        }

        /// <summary>
        /// Gets every armature under each clip target that OnTool1Hover handles and is never
        /// cleared, so the switch tap animates all clips handled so far.
        /// </summary>
        List<Bone2D.Armature> clipArmatures = new List<Bone2D.Armature>();
        public void OnTool1Hover(CollisionTriggerTool tool)
        {
            Transform currentTarget = tool.currentCollider.transform;
            // Hides the target's arrow hint by scaling it to zero rather than deactivating it.
            currentTarget.Find("Arrow").localScale = Vector2.zero;

            tool.SetDragEnable(false);
            tool.transform.DOScale(Vector2.zero, 0.1f);
            // Parks the shrunken tool at world (20,20), out of the scene, until BackPosition
            // brings it back.
            tool.transform.position = new Vector3(20, 20);
            BlockLayer.Show("BlockLayer2");

            foreach (var arm in currentTarget.GetComponentsInChildren<Bone2D.Armature>())
            {
                clipArmatures.Add(arm);
            }

            // A target named ClipLeftTarget moves to local y -2.83; a target with any other name
            // moves to +2.83.
            float currentTargetpos = currentTarget.name == "ClipLeftTarget" ? -2.83f : 2.83f;

            currentTarget.transform.DOLocalMoveY(currentTargetpos, 0.5f).OnComplete(() =>
            {
                // Once the target arrives, its down and up parts spread to local y -2.51 and 2.6.
                // Both take 0.5 s, and the flow continues from the up tween's end.
                currentTarget.Find("down").DOLocalMoveY(-2.51f, 0.5f);
                currentTarget.Find("up").DOLocalMoveY(2.6f, 0.5f).OnComplete(() =>
                {
                    tool.SetDragEnable(true);
                    // The tool was shrunk to zero, so this one BackPosition uses a scale tween;
                    // the position effect is restored right after for later drags.
                    tool.drager.backEffect = UGUIDrag.DragBackEffect.TweenScale;
                    tool.drager.BackPosition();
                    tool.drager.backEffect = UGUIDrag.DragBackEffect.TweenPosition;

                    // ShowClipSwitch is passed as the removal callback, so the switch appears only
                    // through this removal.
                    tool.RemoveCurrentCollider(() =>
                    {
                        ShowClipSwitch(tool);
                        tool.SetTouchEnable(false);
                    }, false);

                    // The block layer is removed here without waiting for the removal callback.
                    BlockLayer.Remove();
                });
            });
        }

        void ShowClipSwitch(CollisionTriggerTool tool)
        {
            // The switch stays disabled while it slides to anchored x -148, and is enabled and
            // pointed at by the hand tip only when it arrives.
            clipSwich.enabled = false;
            clipSwich.GetComponent<RectTransform>().DOAnchorPosX(-148, 0.5f).OnComplete(() =>
             {
                 clipSwich.enabled = true;
                 LevelPageManager.Instance.uiController.ShowHandClickTip(clipSwich.transform.position);
             });

            // Tapping the switch runs the clip, switch and eye animations together and zooms to
            // the head.
            clipSwich.onTouchClick.AddListener(() =>
            {
                LevelPageManager.Instance.uiController.HideHandClickTip();
                clipSwich.enabled = false;
                foreach (var clip in clipArmatures)
                {
                    clip.PlayAnimation("2move", () =>
                    {
                        clip.PlayAnimation("3shtand by");
                    });
                }

                var arm = clipSwich.GetComponentInChildren<Bone2D.Armature>();
                arm.PlayAnimation("2move", () =>
                {
                    arm.PlayAnimation("3stand by");
                    // The switch slides back out to x 199 after its own 2move animation.
                    clipSwich.GetComponent<RectTransform>().DOAnchorPosX(199, 0.5f);
                });

                mainArmature.PlayAnimation("3open_eyes", () =>
                {
                    mainArmature.PlayAnimation("4open_eyes_standby");
                });

                AudioManager.Instance.PlaySoundEffect("spreader");
                // When the 2 s zoom ends, tools[0] is marked done and each target armature of
                // tools[5] grows to scale one after a random 0.1 to 0.3 s delay, so they appear
                // one after another. This needs tools to hold at least six entries.
                ZoomInHead(() =>
                {
                    SetToolDone(tools[0].gameObject);

                    foreach (var collider in tools[5].GetComponent<CollisionTriggerTool>().colliders)
                    {
                        collider.GetComponentInChildren<Bone2D.Armature>().transform
                                .DOScale(Vector3.one, 0.3f).SetDelay(UnityEngine.Random.Range(0.1f, 0.3f));

                    }
                });
            });
        }

        public void OnDragClipStartEvent()
        {
            PlaySoundOnceByPath("Vo/61");
        }

        /// <summary>
        /// Each call adds 0.01 to the target's HandleTarget.userFloat, so about 100 hover calls
        /// fill it; for example, 50 calls give 0.5.
        /// </summary>
        public void OnTool2Hover(CollisionTriggerTool tool)
        {
            Transform currentTarget = tool.currentCollider.transform;

            HandleTarget handle = currentTarget.GetComponent<HandleTarget>();
            handle.userFloat += 0.01f;
            var progress = handle.userFloat;

            // The indicator key is the tool name followed by the target name, so each tool and
            // target pair has its own indicator.
            Messenger.DispatchEvent<string>("event_show_progress_indicator", tool.name + currentTarget.name);
            Messenger.DispatchEvent<string, float>("event_set_progress_indicator_progress", tool.name + currentTarget.name, progress);


            // At full progress the target is removed, a particle burst and sound play at it, and
            // after the tool's return tween its sounds stop and it is marked done.
            if (progress >= 1f)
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

        public void OnTool3Hover(CollisionTriggerTool tool)
        {
            Transform currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            // The target's first child's name selects the slot of the same name under
            // mainArmature's slots node, so the two names must match.
            string eyeBallName = currentTarget.GetChild(0).name;
            Bone2D.Slot eyeBallSlot = mainArmature.transform.Find("slots/" + eyeBallName).GetComponent<Bone2D.Slot>();
            // GetComponentInParent includes the target itself, so this is the nearest Bone2D.Slot
            // on the target or above it.
            var displaySlot = currentTarget.GetComponentInParent<Bone2D.Slot>();
            tool.SetDragEnable(false);
            BlockLayer.Show("BlockLayer2");

            Bone2D.Armature arm = tool.GetComponentInChildren<Bone2D.Armature>();

            Vector3 relaPos = new Vector3(0.5f, 2.2f, 0f);

            // Tilts the tool 30 degrees and shifts it by target position minus trigger position,
            // so its trigger point lands on the target.
            tool.transform.DORotate(new Vector3(0, 0, -30f), 0.5f).SetRelative();
            tool.transform.DOMove(tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position, 0.2f)
                          .SetRelative().OnComplete(() =>
                          {
                          });

            // When 3use ends, the tool returns and both slots fade to clear over 1 s, the display
            // slot 0.2 s later. The tool is marked done only once targetColliderCount is zero.
            arm.PlayAnimation("3use", () =>
            {

                tool.drager.BackPosition();
                tool.RemoveCurrentCollider(() =>
                {
                }, false);

                DOTween.To(() => eyeBallSlot.color,
                          (c) => eyeBallSlot.color = c,
                          Color.clear,
                          1f
                          );

                DOTween.To(() => displaySlot.color,
                          (c) => displaySlot.color = c,
                          Color.clear,
                          1f
                          ).SetDelay(0.2f).OnComplete(() =>
                          {
                              tool.SetDragEnable(true);
                              BlockLayer.Remove(0.2f);
                              LevelPageManager.Instance.quanpingsmallParticle.transform.position = currentTarget.position;
                              LevelPageManager.Instance.quanpingsmallParticle.Play();
                              AudioManager.Instance.PlaySoundEffect("UI/shiny");

                              if (tool.targetColliderCount == 0)
                              {
                                  SetToolDone(tool.gameObject);
                              }
                          });

                arm.PlayAnimation("1standby");
            });

            // This 2 s relative drift by (0.5, 2.2) runs alongside the 0.2 s snap above.
            tool.transform.DOMove(relaPos, 2.0f).SetRelative();
            AudioManager.Instance.PlaySoundEffect("drop", 1f, 1);
        }

        /// <summary>
        /// Plays the path only while isPlayed is false and then sets the flag; SetToolDone clears
        /// it. For example, three clip drags before completion play Vo/61 once, and also block
        /// Vo/64 until the next completion.
        /// </summary>
        void PlaySoundOnceByPath(string Path)
        {
            if (!isPlayed)
            {
                AudioManager.Instance.PlaySoundEffect(Path);
            }
            isPlayed = true;
        }

        void SetPlaySoundEffect()
        {
            isPlayed = false;
        }

        public void OnTool4Hover(CollisionTriggerTool tool)
        {
            Transform currentTarget = tool.currentCollider.transform;
            Vector3 currentTargetPos = currentTarget.position;

            tool.SetDragEnable(false);

            Bone2D.Armature arm = tool.GetComponentInChildren<Bone2D.Armature>();
            // animIndex is local to this call, so each target counts its own taps; the first tap
            // plays animation index 1.
            var animIndex = 0;

            Vector3 relaPos = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;

            Bone2D.Slot displaySlot = currentTarget.GetComponentInParent<Bone2D.Slot>();

            var touchTool = tool.GetComponent<TouchTool>();
            // The listener of an earlier target is dropped, so each tap runs this target's alone.
            touchTool.OnTouchDown.RemoveAllListeners();
            touchTool.OnTouchDown.AddListener(() =>
            {
                // Touch stays off while the tap animation runs.
                touchTool.SetTouchEnable(false);
                LevelPageManager.Instance.uiController.HideHandClickTip();
                animIndex++;
                AudioManager.Instance.PlaySoundEffect("inject");

                DOTween.To(() => displaySlot.color,
                           (c) => displaySlot.color = c,
                           Color.clear,
                           1f
                           );

                arm.PlayAnimationByIndex(animIndex, () =>
                {
                    arm.PlayAnimationByIndex(0);

                    // After the first tap's animation the tool goes back. If targets remain, drag
                    // is re-enabled; otherwise completion waits for the return tween. Any later
                    // tap index re-enables touch instead.
                    if (animIndex == 1)
                    {
                        if (tool.targetColliderCount != 0)
                        {
                            tool.SetDragEnable(true);
                        }
                        else
                        {
                            tool.drager.OnTweenOverAction += (UGUIDrag obj) =>
                                {
                                    SetToolDone(tool.gameObject);
                                };
                        }

                        tool.drager.BackPosition();

                        LevelPageManager.Instance.quanpingsmallParticle.transform.position = currentTargetPos;
                        LevelPageManager.Instance.quanpingsmallParticle.Play();
                        AudioManager.Instance.PlaySoundEffect("UI/shiny");
                    }
                    else
                    {
                        touchTool.SetTouchEnable(true);
                    }
                });
            });

            // The Vector2 cast drops z, so the relative move keeps the tool's depth; touch and the
            // hand tip come only after the 0.3 s snap.
            tool.transform.DOMove((Vector2)relaPos, 0.3f).SetRelative().OnComplete(() =>
            {
                touchTool.SetTouchEnable(true);
                LevelPageManager.Instance.uiController.ShowHandClickTip(touchTool.transform.position);
            });

            // Called right after the tap listener is set up, before any tap can run.
            tool.RemoveCurrentCollider(() =>
            {
            }, true);
        }

        public void OnDragNeedleStartEvent()
        {
            PlaySoundOnceByPath("Vo/64");
        }

        public void OnTool5Hover(CollisionTriggerTool tool)
        {
            Transform currentTarget = tool.currentCollider.transform;

            tool.SetDragEnable(false);

            TweezerLogic tweezer = tool.GetComponent<TweezerLogic>();

            BlockLayer.Show("BlockLayer2");
            tool.transform.DOMove(tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position, 0.2f)
                         .SetRelative().OnComplete(() =>
                         {
                             // Four yoyo loops of a relative -20 degree turn end at the starting
                             // angle, giving a wiggle before the grab.
                             tool.transform.DORotate(new Vector3(0, 0, -20f), 0.2f)
                             .SetRelative().SetLoops(4, LoopType.Yoyo).SetEase(Ease.InOutSine)
                             .OnComplete(() =>
                             {
                                 // At the squeeze the target sprite is handed to the tweezer and
                                 // hidden on the target; the tool then turns 45 degrees and leaves
                                 // to world x 7.68 with a back ease.
                                 tool.transform.DOScale(Vector3.one * 0.9f, 0.3f).OnComplete(() =>
                                 {
                                     tool.transform.DOScale(Vector3.one, 0.2f);
                                     tool.transform.DORotate(new Vector3(0, 0, -45f), 0.5f).SetRelative();
                                     tool.transform.DOMoveX(7.68f, 0.5f).SetDelay(0.5f).SetEase(Ease.InBack).SetDelay(0.8f).OnComplete(() =>
                                     {
                                         // When the tool has left, the carried item is cleared,
                                         // the target's first child is hidden and the tool returns
                                         // by a scale tween.
                                         tweezer.ClearItem();
                                         tool.SetDragEnable(true);
                                         currentTarget.GetChild(0).gameObject.SetActive(false);
                                         tool.drager.backEffect = UGUIDrag.DragBackEffect.TweenScale;
                                         tool.drager.BackPosition();
                                         BlockLayer.Remove(0.2f);
                                         tool.RemoveCurrentCollider(() =>
                                         {
                                             SetToolDone(tool.gameObject);
                                         }, false);

                                         LevelPageManager.Instance.quanpingsmallParticle.transform.position = currentTarget.position;
                                         LevelPageManager.Instance.quanpingsmallParticle.Play();
                                         AudioManager.Instance.PlaySoundEffect("UI/shiny");
                                     });

                                     tweezer.AddItem(currentTarget.GetComponent<SpriteRenderer>());
                                     currentTarget.GetComponent<SpriteRenderer>().color = Color.clear;
                                     AudioManager.Instance.PlaySoundEffect("tweezer");
                                 });
                             });

                             // Plays while the wiggle runs, closing the tweezer as it reaches the
                             // target.
                             tool.GetComponent<Bone2D.Armature>().PlayAnimation("3close");
                         });

        }

        public void OnTool6Hover(CollisionTriggerTool tool)
        {
            Transform currentTarget = tool.currentCollider.transform;

            // The target armature is set to scale zero and tinted toward black over 0.3 s. After
            // the tool's return tween, the two clips move 5 units apart, the view zooms out and
            // the tool is marked done.
            Bone2D.Armature arm = currentTarget.GetComponentInChildren<Bone2D.Armature>();

            arm.transform.localScale = Vector3.zero;
            arm.transform.DOScale(Vector3.zero, 0.5f);

            DOTween.To(() => arm.color,
                       (c) => arm.color = c,
                       Color.black,
                       0.3f
                       );

            tool.RemoveCurrentCollider(() =>
            {
                tool.drager.BackPosition();
                tool.drager.OnTweenOverAction += (UGUIDrag obj) =>
                {
                    leftClipTransform.DOMoveX(-5f, 0.5f).SetRelative();
                    rightClipTransform.DOMoveX(5f, 0.5f).SetRelative();
                    ZoomOut();
                    SetToolDone(tool.gameObject);
                };
                LevelPageManager.Instance.quanpingsmallParticle.transform.position = currentTarget.position;
                LevelPageManager.Instance.quanpingsmallParticle.Play();
                AudioManager.Instance.PlaySoundEffect("UI/shiny");

            }, true);

        }

        #region 左右夹子开关
        public Transform leftClipTransform;
        public Transform rightClipTransform;

        public UITouchScale clipSwich;
        #endregion

        /// <summary>
        /// Shared completion step for every tool. The object must carry a receiver for OnComplete,
        /// and the counting below reads UIToolCompleteCheck.Complete, which this class never sets
        /// itself.
        /// </summary>
        void SetToolDone(GameObject t)
        {
            SetPlaySoundEffect();

            // The integer Random.Range excludes its upper bound, so soundIndex is 0 or 1 and a
            // random sound plays about half the time.
            var soundIndex = UnityEngine.Random.Range(0, 2);
            if (soundIndex == 0)
            {
                LevelPageManager.Instance.PlayRandomSoundImmediately();
            }

            var tool = t.GetComponent<CollisionTriggerTool>();
            if (tool)
            {
                tool.SetDragEnable(false);
            }

            // The image stops catching raycasts during the 0.2 s delay and is restored afterwards.
            Image image = t.GetComponent<Image>();

            if (image)
            {
                image.raycastTarget = false;
            }

            StartCoroutine(DelayCallBack(0.2f, () =>
            {

                // SendMessage calls OnComplete on every component of the object and, by default,
                // logs an error if none has it.
                t.SendMessage("OnComplete");

                if (image)
                {
                    image.raycastTarget = true;
                }

                var toolDoneCount = 0;
                foreach (var tl in tools)
                {
                    if (tl.Complete)
                    {
                        toolDoneCount++;
                    }
                }

                // Fires at every multiple of three completed tools, for example 3 and 6; a count
                // of 0 also passes this test.
                if (toolDoneCount % 3 == 0)
                {
                    LevelPageManager.Instance.uiController.ShowNextPlate();
                }

                // In the else branch toolDoneCount is below tools.Count, so tools[toolDoneCount]
                // is in range.
                if (tools.Count == toolDoneCount)
                {
                    StartCoroutine(StartFinishStory());
                }
                else
                {
                    if (useToolInOrder)
                    {
                        var toolPanel = tools[toolDoneCount];
                        toolPanel.SetTouchEnable(true);
                    }
                }
            })
            );
        }

        /// <summary>
        /// Hides the plate, waits 0.7 s and shows the eye check popup. When the popup reports done,
        /// the cure animation and laughs play and the level completes 1 s later.
        /// </summary>
        private IEnumerator StartFinishStory()
        {
            LevelPageManager.Instance.uiController.HidePlate();
            yield return new WaitForSeconds(0.7f);
            eyeCheckPopup.gameObject.SetActive(true);
            eyeCheckPopup.OnGameDone += () =>
             {
                 mainArmature.PlayAnimation("6cure_2", 0.1f);
                 AudioManager.Instance.PlaySoundEffect("babylaugh2", 1, 0.5f);
                 AudioManager.Instance.PlaySoundEffect("babylaugh2", 1, 3f);

                 StartCoroutine(DelayCallBack(1f, () =>
                 {
                     OnGameDone();
                 }));
             };
        }

        /// <summary>
        /// A single flag covers both drag-start voices, Vo/61 and Vo/64.
        /// </summary>
        bool isPlayed = false;

        /// <summary>
        /// Within this class it is reached only from the popup's done handler, after the 1 s delay.
        /// </summary>
        public void OnGameDone()
        {
            LevelPageManager.Instance.SetLevelComplete();
        }


    }
}
