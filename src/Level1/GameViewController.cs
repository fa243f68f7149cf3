/*
 * Runs one level as a chain of tool steps. Each public handler receives the tool that fired or the
 * UI choice that was made. It plays DOTween moves, armature animations and sounds, then calls
 * SetToolDone. SetToolDone counts the completed entries in tools, shows the next plate on every
 * multiple of three, unlocks tools[count] when useToolInOrder is set, and ends the level once
 * every entry is complete. The steps share state and must run in order: mainArmature is swapped
 * between the mom, eye and inner-eye armatures, clip and joyStick come from the clamp step,
 * eyeSpriteIndex comes from the scalpel choice, and handTipPos comes from DragBackEbent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BaseFrame;
using Bone2D;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Level1
{
    /// <summary>
    /// Each OnToolNHover and drag handler drives one step, and each hardcodes the tools index it
    /// reports as done, from tools[0] to tools[11].
    /// </summary>
    public class GameViewController : BaseView
    {
        /// <summary>
        /// When true, each completion enables touch only on tools[count], so tools unlock one at a
        /// time in list order rather than all at once.
        /// </summary>
        [Header("是否按顺序使用工具")] public bool useToolInOrder;

        [Space] public Transform container;
        public Transform bg;

        [Space] public LevelStartStory startStory;

        public LevelFinishStory finishStory;

        [Space] public Armature mainArmature;

        public CollisionTriggerTool mTool;
        [Space] public Transform EyeDragCollider;
        [Space] public Transform EyeIconFolder;
        [Space] public Transform ClipPos;

        /// <summary>
        /// Start appends to this list in hierarchy order, so an entry's index is its step number
        /// minus one. SetToolDone compares the number of complete entries against Count to decide
        /// when the level ends.
        /// </summary>
        [Space] public List<UIToolCompleteCheck> tools = new List<UIToolCompleteCheck>();
        /// <summary>
        /// Indexed by colliderIndex in OnDragStartEvent, so it needs an entry with a "TargetPos"
        /// child for every binding point the rubber-band step can reach.
        /// </summary>
        public List<Transform> HandTipPos = new List<Transform>();

        /// <summary>
        /// Moving a CircleCollider2D offset to (1000, 1000) leaves the object active for its
        /// visuals but puts the hit area out of reach, so a bound point cannot trigger again.
        /// </summary>
        private Vector2 hideColliderPos = new Vector2(1000f, 1000f);
        public Transform JoyStickPos;
        private Transform Mom;
        private Transform EyePlate;
        private Transform EyeInside;
        /// <summary>
        /// Gate for PlaySoundOnceByPath. SetToolDone clears it, so the voice line plays at most
        /// once per step however many drags start.
        /// </summary>
        private bool isPlayed;
        /// <summary>
        /// Once this is set by the injection step, the ambient zombie loop in PlaySoundRandomTimes
        /// stops at its next check.
        /// </summary>
        private bool stopNoice;
        /// <summary>
        /// Number of rubber-band binding points completed so far. It also indexes the next collider
        /// to bind and the next HandTipPos entry.
        /// </summary>
        private int colliderIndex;
        private Transform handTipPos;
        private Transform joyStick;
        private Transform clip;
        /// <summary>
        /// Counts drawer slots faded fully out in OnTool6Hover. Reaching 5 finishes that step even
        /// if colliders remain.
        /// </summary>
        private int colliderNum;
        /// <summary>
        /// Shared flag: OnTool6Hover uses it to track whether the looping suction music is running,
        /// and OnTool12Hover uses it to play the spray sounds only the first time.
        /// </summary>
        private bool isPlaying;
        /// <summary>
        /// Index of the chosen scalpel option within EyeIconFolder. It picks a child in the eye
        /// slot groups and is offset by +1 or +2 when used as a Slot.displayIndex.
        /// </summary>
        private int eyeSpriteIndex;
        private string eyeSpriteName = string.Empty;
        private Transform mEye;
        private Armature arm;
        private bool isDraged;
        /// <summary>
        /// One-shot gate for OnTool7DragStart. Nothing in this class sets it back to true, so the
        /// selection bar opens only on the first drag start.
        /// </summary>
        private bool couldTouch = true;
        /// <summary>
        /// Offset from the tool's trigger point to the collider it hit. Tools 11 and 12 use it as a
        /// relative move that lands the trigger point on the target.
        /// </summary>
        private Vector3 position = new Vector3();
        private ParticleSystem spray;

        /// <summary>
        /// Caches transforms by child path. Transform.Find returns null when a path is missing, and
        /// the handlers that use these fields would then throw.
        /// </summary>
        public void Awake()
        {
            Mom = container.Find("mom");
            EyePlate = transform.Find("EyePlate");
            EyeInside = container.Find("Eye/eye_inside");
        }

        private void Start()
        {
            // Walks every child plate of the bottom bar and collects their UIToolCompleteCheck
            // components in hierarchy order; that order fixes the tools indices the handlers rely
            // on.
            foreach (Transform T in LevelPageManager.Instance.uiController.bottomPlatesParent)
            {
                foreach (UIToolCompleteCheck item in T.GetComponentsInChildren<UIToolCompleteCheck>())
                {
                    tools.Add(item);
                }
            }
            
        }

        /// <summary>
        /// Starts the intro story and subscribes an end handler. When the story ends, the handler
        /// reveals the scene, plays the first idle animation, enables only the first tool, invokes
        /// callBack and starts the ambient sound loop.
        /// </summary>
        public void ShowStory(Action callBack)
        {
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
            startStory.StartStory();
            startStory.OnStoryEnd += () =>
            {
                container.gameObject.SetActive(true);
                mainArmature.PlayAnimation("1stabdby_zb");
                tools[0].touchEnable = true;   
                // Jumping to its own position twice with height 0.3 over 0.8 s makes the first
                // tool bounce in place without changing where it rests.
                tools[0].transform.DOJump(tools[0].transform.position, 0.3f, 2, 0.8f);
                callBack.Invoke();
                AudioManager.Instance.PlaySoundEffect("zombie_die4");
                StartCoroutine(PlaySoundRandomTimes());
            };
        }

        protected override void PreLoadComplete()
        {
            base.PreLoadComplete();
        }

        /// <summary>
        /// Scales only the container to 1.5 over 0.4 s and shifts it; the background is left as it
        /// is.
        /// </summary>
        public void ZoomInBody()
        {
            container.DOScale(1.5f, 0.4f).SetEase(Ease.OutQuart);
            container.DOLocalMove(new Vector3(-0.31f, 2.64f, 0), 0.4f).SetEase(Ease.OutSine);
        }

        /// <summary>
        /// Container and background tween together over 1.2 s with the same ease but different
        /// targets (scale 1.5 vs 1.4). Only the container's move completion invokes callback.
        /// </summary>
        public void ZoomInHead(Action callback)
        {
            var t = 1.2f;
            var ease = Ease.OutCubic;
            container.DOScale(1.5f, t).SetEase(ease);
            container.DOLocalMove(new Vector3(0.2f, -3.2f, 0), t).SetEase(ease).OnComplete(() =>
            {
                callback();
            });
            bg.DOScale(1.4f, t).SetEase(ease);
            bg.DOLocalMove(new Vector3(0.1f, -2.2f, 0), t).SetEase(ease);
        }

        /// <summary>
        /// Undoes either zoom over 1.2 s: both go back to scale 1, the container to local origin
        /// and the background to local (1, 1, 1).
        /// </summary>
        public void ZoomOut()
        {
            var t = 1.2f;
            var ease = Ease.OutCubic;
            container.DOScale(1f, t).SetEase(ease);
            container.DOLocalMove(Vector3.zero, t).SetEase(ease);
            bg.DOScale(1f, t).SetEase(ease);
            bg.DOLocalMove(Vector3.one, t).SetEase(ease);
        }

        private void ShowMainArmature()
        {
            mainArmature.gameObject.SetActive(true);
            mainArmature.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Plays the clip only while isPlayed is clear, then sets the flag either way. Further
        /// calls stay silent until SetPlaySoundEffect clears it again.
        /// </summary>
        private void PlaySoundOnceByPath(string Path)
        {
            if (!isPlayed)
            {
                AudioManager.Instance.PlaySoundEffect(Path);
            }

            isPlayed = true;
        }

        private void SetPlaySoundEffect()
        {
            isPlayed = false;
        }


        /// <summary>
        /// Forms a loop by starting a fresh copy of itself after each 6 s wait. Random.Range(0, 3)
        /// on ints gives 0, 1 or 2. The loop ends when stopNoice is already set at the start of an
        /// iteration.
        /// </summary>
        IEnumerator PlaySoundRandomTimes()
        {
            if (stopNoice)
            {
                yield break;
            }

            int soundIndex = UnityEngine.Random.Range(0, 3);
            yield return new WaitForSeconds(6);
            switch (soundIndex)
            {
                case 0:
                    // Checked again after the wait because the injection step can set stopNoice
                    // during those 6 seconds.
                    if (!stopNoice)
                    {
                        AudioManager.Instance.PlaySoundEffect("zombie_die4");
                    }

                    break;
                case 1:
                    if (!stopNoice)
                    {
                        AudioManager.Instance.PlaySoundEffect("zombie_die4");
                    }

                    break;
                case 2:
                    if (!stopNoice)
                    {
                        AudioManager.Instance.PlaySoundEffect("zombie_die4");
                    }

                    break;
            }

            StartCoroutine(PlaySoundRandomTimes());
        }


        ///第一关工具1 橡皮筋
        public void OnTool1Hover(CollisionTriggerTool tool)
        {
            // Drag stays off until bindAction turns it back on after the binding animation. The
            // bind itself happens only if the collider at colliderIndex is active and enabled.
            tool.SetDragEnable(false);
            mTool = tool;
            AudioManager.Instance.PlaySoundEffect("tie");
            if (tool.colliders[colliderIndex].isActiveAndEnabled)
            {
                Bind(tool);
            }
        }

        /// <summary>
        /// Hides the current binding point's hit area and shows its first child as the bound
        /// marker. It then calls drager.BackPosition and picks the armature animation from the new
        /// colliderIndex. For example, the first bind moves colliderIndex from 0 to 1 and plays
        /// "2stabdby_zb2". The fourth plays the bind animation and stops the tool's sounds.
        /// </summary>
        void Bind(CollisionTriggerTool tool)
        {
            mTool = tool;
            tool.colliders[colliderIndex].transform.GetComponent<CircleCollider2D>().offset = hideColliderPos;
            tool.colliders[colliderIndex].transform.GetChild(0).gameObject.SetActive(true);

            LevelPageManager.Instance.uiController.HideHandClickTip();
            tool.drager.BackPosition();
            // Incremented before the switch, so case n is the nth completed binding, and
            // bindAction later reads colliderIndex - 1 to find the point just bound.
            colliderIndex++;
            switch (colliderIndex)
            {
                case 1:
                    mainArmature.PlayAnimation("2stabdby_zb2", bindAction);
                    break;
                case 2:
                    mainArmature.PlayAnimation("3stabdby_zb3", bindAction);
                    break;
                case 3:
                    mainArmature.PlayAnimation("4stabdby_zb4", bindAction);
                    break;
                case 4:
                    mainArmature.PlayAnimation("5stabdby_zb_bind", bindAction);
                    tool.StopSounds();
                    break;
            }
        }

        /// <summary>
        /// Runs when the binding animation ends and re-enables dragging. After the third bind
        /// colliderIndex is 3: the particle plays at colliders[2]'s TargetPos and colliders[3] is
        /// activated. At 4 the rubber band is reported done.
        /// </summary>
        void bindAction()
        {
            mTool.SetDragEnable(true);
            LevelPageManager.Instance.quanpingsmallParticle.transform
                .position = mTool.colliders[colliderIndex - 1].transform.Find("TargetPos").position;
            LevelPageManager.Instance.quanpingsmallParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            // Guards against activating past the end of the collider array after the last binding
            // point.
            if (colliderIndex < mTool.colliders.Length)
            {
                mTool.colliders[colliderIndex].transform.gameObject.SetActive(true);
            }

            if (colliderIndex >= 4)
            {
                SetToolDone(mTool.gameObject);
            }
        }

        public void OnDragStartEvent()
        {
            PlaySoundOnceByPath("Vo/17");
            // The hint points at HandTipPos[colliderIndex], so it follows the next unbound point
            // as binding progresses.
            LevelPageManager.Instance.uiController.ShowHandClickTip(HandTipPos[colliderIndex].Find("TargetPos")
                .position);
        }

        public void OnDragEndEvent()
        {
            LevelPageManager.Instance.uiController.HideHandClickTip();
        }

        ///第一关工具2 针管
        public void OnTool2Hover(CollisionTriggerTool tool)
        {
            var t = tool.currentCollider.transform;
            var currentTargetPos = t.position;
            tool.SetDragEnable(false);
            var arm = tool.GetComponentInChildren<Armature>();
            int animIndex = 6;
            // Difference between the collider and the trigger point. It is applied below as a
            // relative move, so the trigger point lands on the collider.
            Vector3 position = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
            TouchTool touchTool = tool.GetComponentInChildren<TouchTool>();
            touchTool.OnTouchDown.AddListener(() =>
            {
                // Touch is disabled for the length of each animation and re-enabled in the else
                // branch, so a tap cannot skip ahead while an injection animation plays.
                touchTool.SetTouchEnable(false);
                LevelPageManager.Instance.uiController.HideHandClickTip();
                animIndex++;
                AudioManager.Instance.PlaySoundEffect("inject");
                arm.PlayAnimationByIndex(animIndex, () =>
                {
                    if (animIndex == 11)
                    {
                        // If the tool still has targets, dragging is re-enabled so the remaining
                        // ones can be reached.
                        if (tool.targetColliderCount != 0)
                        {
                            tool.SetDragEnable(true);
                        }

                        tool.drager.BackPosition();
                        LevelPageManager.Instance.quanpingsmallParticle.transform.position = currentTargetPos;
                        LevelPageManager.Instance.quanpingsmallParticle.Play();
                        AudioManager.Instance.PlaySoundEffect("UI/shiny");

                        // tools[1] is reported at once. The dragged tool's own GameObject is
                        // reported separately, only when the sleep animation finishes.
                        SetToolDone(tools[1].gameObject);
                        mainArmature.PlayAnimation("6stabdby_zb_sleep", () => { SetToolDone(tool.gameObject); },0.5f);
                        AudioManager.Instance.StopSoundEffect("zombie_die4");
                        AudioManager.Instance.StopSoundEffect("zombie2");
                        AudioManager.Instance.StopSoundEffect("zombie_attact3");
                        // The current zombie clips are stopped directly, and the flag keeps
                        // PlaySoundRandomTimes from starting new ones.
                        stopNoice = true;
                    }
                    else
                    {
                        touchTool.SetTouchEnable(true);
                    }
                });
            });
            // SetRelative makes the end value an offset from the current position, and the Vector2
            // cast drops z. Touch turns on only after this 0.3 s move, so taps during the move do
            // nothing.
            tool.transform.DOMove((Vector2)position, 0.3f).OnComplete(() =>
            {
                touchTool.SetTouchEnable(true);
                LevelPageManager.Instance.uiController.ShowHandClickTip(touchTool.transform.position);
            }).SetRelative();
            // The collider is removed right away, with an empty callback, so the same target
            // cannot fire this handler a second time.
            tool.RemoveCurrentCollider(() =>
            {
            }, true);
        }

        /// <summary>
        /// 第一关工具3 手术钳
        /// </summary>

        public void OnTool3Hover(CollisionTriggerTool tool)
        {
            clip = container.Find("mom/clips");
            tool.SetDragEnable(false);
            tool.drager.BackPosition();
            clip.transform.DOMove(ClipPos.position, 1.5f).OnComplete(() =>
            {
                // SetParent with one argument keeps the world position, so the following local
                // move to zero is what snaps the clips onto ClipPos.
                clip.SetParent(ClipPos);
                clip.transform.DOLocalMove(Vector3.zero, 0.5f).OnComplete(() =>
                {
                    StartCoroutine(DelayCallBack(1.5f,() =>
                    {
                        joyStick = tool.transform.parent.Find("joystick");
                        AudioManager.Instance.PlaySoundEffect("UI/tray_in");
                        joyStick.transform.DOMove(JoyStickPos.position, 0.8f).OnComplete(() =>
                        {
                            LevelPageManager.Instance.uiController.ShowHandClickTip(joyStick.position);
                            joyStick.GetComponent<SpriteTouch>().enabled = true;
                        });
                    }));
                   
                    // Starts together with the delayed joystick callback, not after it.
                    mainArmature.PlayAnimation("8stabdby_zb_open_eye", 0.3f);
                });
                clip.GetComponent<Armature>().PlayAnimation("2move");
                clip.GetChild(0).GetComponent<Armature>().PlayAnimation("2move");
                AudioManager.Instance.PlaySoundEffect("tweezer");
            });
        }
        
        //摇杆飞出动画
        public void PlayJoyStick()
        {
            LevelPageManager.Instance.uiController.HideHandClickTip();
            joyStick.GetComponent<SpriteTouch>().enabled = false;
            AudioManager.Instance.PlaySoundEffect("spreader");
            
            joyStick.GetComponent<Armature>().PlayAnimation("2move", () =>
            {
                AudioManager.Instance.PlaySoundEffect("UI/tray_out");
                // Relative X move of 10 units over 1 s carries the joystick out to the right after
                // its "2move" animation.
                joyStick.DOMoveX(10, 1).SetRelative();
            },0.3f);
            Mom.transform.DOMove(Mom.position+new Vector3(0,-1.5f,0), 1.5f);
            Mom.transform.DOScale(Vector3.one * 1.5f, 1.5f).OnComplete(()=>
            {
                SetToolDone(tools[2].gameObject);
                StartCoroutine(DelayCallBack(1.5f,() =>
                {
                    Armature arm = container.Find("Eye").GetChild(0).GetComponent<Armature>();
                    // From here mainArmature is the eye armature, so DragEye's "2move_eye" plays
                    // on it rather than on the mom.
                    mainArmature = arm;
                    arm.transform.parent.gameObject.SetActive(true);
                    Mom.gameObject.SetActive(false);
                    // Forces the new armature active and back to scale 1 in case it was shown
                    // scaled.
                    ShowMainArmature();
                    // Cleared once used; another PlayJoyStick call before OnTool3Hover runs again
                    // would find it null.
                    joyStick = null;
                }));
            });
        }
        
        //钳子工具
        public void OnTool4Hover(CollisionTriggerTool tool)
        {
            var t = tool.currentCollider.transform;
            t.Find("Arrow").gameObject.SetActive(false);
            var slot = t.GetComponent<Slot>();
            var color = slot.color;
            color.a -= 0.01f;
            float targetValue = 1 - color.a;
            // Progress goes out on the Messenger event keyed by tool.name, as a value between 0
            // and 1.
            Messenger.DispatchEvent("event_set_progress_indicator_progress",tool.name,targetValue);
            if (color.a <= 0.02f)
            {
                // Snapped to 0 so the slot ends fully transparent rather than at the small
                // leftover alpha.
                color.a = 0;
                tool.RemoveCurrentCollider(()=>
                {
                    tool.drager.BackPosition();
                    // tools[3] is reported only when the drager's return tween ends, not as soon
                    // as the slot clears.
                    tool.drager.OnTweenOverAction += (obj) =>
                    {
                        tool.StopSounds();
                        SetToolDone(tools[3].gameObject);
                    };
                },false);
                LevelPageManager.Instance.quanpingsmallParticle.transform.position = t.position;
                LevelPageManager.Instance.quanpingsmallParticle.Play();
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
            }

            // Written back on every call, including the final snap to zero.
            slot.color = color;
        }
        
        /// <summary>
        /// 第一关工具5 清眼罩
        /// </summary>

        public void OnTool5Hover(CollisionTriggerTool tool)
        {
            mTool = tool;
            var t = tool.currentCollider.transform;
            foreach (Transform item in t)
            {
                item.gameObject.SetActive(false);
            }

            tool.SetDragEnable(false);
            tool.transform.DOMove(t.position, 0.3f).OnComplete(() =>
            {
                tool.transform.GetComponentInChildren<Animator>().SetBool("2close", true);
                tool.transform.GetComponentInChildren<Armature>().PlayAnimation("2close");
                tool.transform.DOMoveX(-2.5f, 2f).OnComplete(() =>
                {
                    tool.drager.BackPosition();
                    StartCoroutine(DelayCallBack(0.8f,()=>
                    {
                        EyeDragCollider.gameObject.SetActive(true);
                        EyeDragCollider.GetChild(0).gameObject.SetActive(true);
                    }));
                   

                    tool.transform.GetComponentInChildren<Animator>().SetBool("2close", false);
                    // Brings the eye plate to (0, -2, -17) so EyePlateMove can later slide it back
                    // out.
                    EyePlate.DOMove(new Vector3(0, -2, -17), 1f);
                });
            });
        }

        /// <summary>
        /// Hides the drag collider and its child first so the drag fires only once. The animation
        /// plays on the eye armature set in PlayJoyStick, and its completion runs EyePlateMove.
        /// </summary>
        public void DragEye()
        {
            EyeDragCollider.gameObject.SetActive(false);
            EyeDragCollider.GetChild(0).gameObject.SetActive(false);
            mainArmature.PlayAnimation("2move_eye", EyePlateMove, 0.3f);
        }

        /// <summary>
        /// Shows the plate's first child and tweens the plate's x to 0.001 over 1 s. When that
        /// ends, the plate slides to x = 10 and tools[4] is reported, with the particle at the eye
        /// drag collider.
        /// </summary>
        void EyePlateMove()
        {
            EyePlate.GetChild(0).gameObject.SetActive(true);
            EyePlate.transform.DOMoveX(0.001f, 1f).OnComplete(() =>
            {
                EyePlate.transform.DOMove(new Vector3(10, -2, -17), 1f).OnComplete(() =>
                {
                    EyePlate.GetChild(0).gameObject.SetActive(false);
                });
                SetToolDone(tools[4].gameObject);
                LevelPageManager.Instance.quanpingsmallParticle.transform.position = EyeDragCollider.position;
                LevelPageManager.Instance.quanpingsmallParticle.Play();
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
            });
        }
        
        /// <summary>
        /// 第一关工具6抽屉
        /// </summary>
        void PlayLoop(string path)
        {
            if (!isPlaying)
            {
                AudioManager.Instance.PlayMusic(path, 1, true, false);
            }
        }
        /// <summary>
        /// Each call starts the suction loop if needed, plays "2use" and fades the collider's
        /// parent slot by 0.03. From alpha 1, about 31 calls bring it under 0.1. The slot is then
        /// zeroed and counted, and the loop stops. The step finishes when the tool has no colliders
        /// left or five slots are done.
        /// </summary>
        public void OnTool6Hover(CollisionTriggerTool tool)
        {
            if (!isPlaying)
            {
                PlayLoop("suck");
            }

            isPlaying = true;
            tool.drager.OnTweenOverAction += (obj) => { };
            mTool = tool;
            var t = tool.currentCollider.transform;
            var arm = tool.GetComponentInChildren<Armature>();
            arm.PlayAnimation("2use", 0.3f);
            //抽屉渐隐
            t.parent.GetComponent<Slot>().color.a -= 0.03f;
            if (t.parent.GetComponent<Slot>().color.a < 0.1f)
            {
                //抽屉渐隐
                t.parent.GetComponent<Slot>().color.a = 0;
                colliderNum++;
                AudioManager.Instance.StopMusicByPath("suck");
                // Cleared so hovering the next slot restarts the suction loop.
                isPlaying = false;
                LevelPageManager.Instance.quanpingsmallParticle.transform.position = t.position;
                LevelPageManager.Instance.quanpingsmallParticle.Play();
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
                tool.RemoveCurrentCollider(() =>
                {
                    if (tool.colliders.Length == 0 || colliderNum >= 5)
                    {
                        SetToolDone(tools[5].gameObject);
                        // Makes the scalpel tool, tools[6], touchable, since it becomes usable
                        // only after the drawers are cleared.
                        SetTouchEvent();
                        tool.StopSounds();
                        tool.drager.BackPosition();
                        StartCoroutine(DelayCallBack(1.5f, () =>
                        {
                            mainArmature.gameObject.SetActive(false);
                            // Swaps mainArmature back to the mom: it is placed at local y -0.64
                            // with scale 1.136 while its Background child is reset to scale 1 at
                            // local y 0.64.
                            mainArmature = Mom.GetComponent<Armature>();
                            mainArmature.gameObject.SetActive(true);
                            mainArmature.transform.localPosition = new Vector3(0, -0.64f, 0);
                            mainArmature.transform.localScale = Vector3.one * 1.136f;
                            mainArmature.transform.Find("Background").localScale = Vector3.one;
                            mainArmature.transform.Find("Background").localPosition = new Vector3(0, 0.64f, 0);
                            mainArmature.PlayAnimation("10stabdby_zb_no_eye", 0.3f);
                        }));
                    }
                }, true);
            }
        }

        public void StopMusic(string path)
        {
            AudioManager.Instance.StopMusicByPath(path);
        }

        /// <summary>
        /// Turns on raycasts and UITouchScale on tools[6]'s Image, which is what lets the scalpel
        /// step begin.
        /// </summary>
        private void SetTouchEvent()
        {
            tools[6].transform.GetComponent<Image>().raycastTarget = true;
            tools[6].transform.GetComponent<UITouchScale>().enabled = true;
        }

        ///第一关工具7 手术刀
        public void OnTool7DragStart(CollisionTriggerTool tool)
        {
            if (!couldTouch)
            {
                return;
            }
            couldTouch = false;
            mTool = tool;
            AudioManager.Instance.PlaySoundEffect("choose");
            LevelPageManager.Instance.uiController.ShowSecondBar(0);
        }

        /// <summary>
        /// Requires mTool from OnTool7DragStart. It copies the sprite of the option's second child
        /// onto the tool and keeps the option's name. It can be called repeatedly, and the last
        /// choice is the one confirmed.
        /// </summary>
        public void OnChangeScalpel(GameObject go)
        {
            AudioManager.Instance.PlaySoundEffect("choose");
            mTool.GetComponent<Image>().sprite = go.transform.GetChild(1).GetComponent<Image>().sprite;
            eyeSpriteName = go.name;
        }

        /// <summary>
        /// Finds the EyeIconFolder child whose name equals the chosen option. If several match, the
        /// last wins; if none does, eyeSpriteIndex keeps its earlier value, 0 at first. That index
        /// picks a child in four eye slot groups. A block layer covers the delay and bounce until
        /// the "1standby" animation ends.
        /// </summary>
        public void OnScalpelConfirmed()
        {
            for (int i = 0; i < EyeIconFolder.childCount; i++)
            {
                if (EyeIconFolder.GetChild(i).name.Equals(eyeSpriteName))
                {
                    eyeSpriteIndex = i;
                }
            }

            // All four groups must have at least eyeSpriteIndex + 1 children, because GetChild
            // throws on an index out of range.
            container.Find("eye/slots/liquid_down_1").GetChild(eyeSpriteIndex).gameObject.SetActive(true);
            container.Find("eye/slots/liquid_up_1").GetChild(eyeSpriteIndex).gameObject.SetActive(true);
            container.Find("eye/slots/1").GetChild(eyeSpriteIndex).gameObject.SetActive(true);
            container.Find("eye/slots/pupil2").GetChild(eyeSpriteIndex).gameObject.SetActive(true);
            BlockLayer.Show("BlockLayer2");
            StartCoroutine(DelayCallBack(1.5f, () =>
            {
                Transform eye = container.Find("eye");
                AudioManager.Instance.PlaySoundEffect("UI/fly");
                eye.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBounce).OnComplete(
                    () =>
                    {
                        var e = eye.GetComponentInChildren<Armature>();
                        e.PlayAnimation("1standby", () =>
                        {
                            StartCoroutine(EyePupilChangeDelay());
                            // The block layer is removed only once the standby animation has
                            // finished, so input stays blocked for the whole reveal.
                            BlockLayer.Remove();
                        },0.3f);
                        e.transform.DOScale(Vector3.one, 2.7f);
                    });
            }));
        }

        /// <summary>
        /// Hides the pupil2 variant at once and waits 1.8 s. It then reports tools[6] and shows the
        /// pupil1 variant with the same index.
        /// </summary>
        IEnumerator EyePupilChangeDelay()
        {
            container.Find("eye/slots/pupil2").GetChild(eyeSpriteIndex).gameObject.SetActive(false);
            yield return new WaitForSeconds(1.8f);
            SetToolDone(tools[6].gameObject);
            container.Find("eye/slots/pupil1").GetChild(eyeSpriteIndex).gameObject.SetActive(true);
        }

        ///第一关工具8 探针
        public void OnTool8Hover(CollisionTriggerTool tool)
        {
            var t = tool.currentCollider.transform;
            t.Find("Arrow").gameObject.SetActive(false);
            var slot = t.parent.GetComponent<Slot>();
            var color = slot.color;
            color.a -= 0.01f;
            if (color.a <= 0.1f)
            {
                color.a = 0;
                tool.RemoveCurrentCollider(() =>
                {
                    tool.drager.BackPosition();
                    tool.drager.OnTweenOverAction += (obj) =>
                    {
                        tool.StopSounds();
                        SetToolDone(tools[7].gameObject);
                    };
                }, true);
                LevelPageManager.Instance.quanpingsmallParticle.transform.position = t.position;
                LevelPageManager.Instance.quanpingsmallParticle.Play();
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
            }

            slot.color = color;
        }

        ///第一关工具9 眼药水
        public void OnTool9Hover(CollisionTriggerTool tool)
        {
            tool.SetDragEnable(false);
            mTool = tool;
            mEye = container.Find("eye");
            AudioManager.Instance.PlaySoundEffect("drop");
            tool.RemoveCurrentCollider(() => { }, true);
            tool.GetComponentInChildren<Armature>()
                .PlayAnimation("2use", ToolFinishCallBack,0.3f);
        }

        /// <summary>
        /// Activates the eye after the drop animation and sends the tool back at the same moment.
        /// </summary>
        void ToolFinishCallBack()
        {
            mEye.GetComponent<Armature>().PlayAnimation("5activate_eye", EyeActiveCallBack, 0.5f);
            mTool.drager.BackPosition();
        }

        /// <summary>
        /// Shrinks the eye's background to zero. The plate then slides in to (0, -2, -17). When it
        /// arrives, the eye drops to y -2.7 and shows its second child, while EyeMoveCoroutine
        /// starts alongside.
        /// </summary>
        void EyeActiveCallBack()
        {
            AudioManager.Instance.PlaySoundEffect("UI/close");
            mEye.Find("bg").transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InBounce).OnComplete(()=>
            {
                EyePlate.DOMove(new Vector3(0, -2, -17), 1f).OnComplete(() =>
                {
                    mEye.DOMoveY(-2.7f, 0.5f).OnComplete(() =>
                    {
                        mEye.GetChild(1).gameObject.SetActive(true);
                    });
                    EyeMoveCoroutine();
                });
            });
            
            
        }

        /// <summary>
        /// Not an iterator; it schedules its steps through DelayCallBack. The plate slides out, the
        /// eye shrinks to 0.4 and moves onto the mom's eye socket, and tools[8] is reported. Later,
        /// with eyeSpriteIndex 1, the mom's eye3 slot shows displayIndex 3 and the inner eye slot
        /// shows displayIndex 2.
        /// </summary>
        void EyeMoveCoroutine()
        {
            StartCoroutine(DelayCallBack(1,() =>
            {
                Transform momEyePos = container.Find("mom/slots/eye3");
                EyePlate.DOMove(new Vector3(10, -2, -17), 1f).OnComplete(() =>
                {
                    Transform slots = container.Find("eye/slots");
                    
                    for (int i = 0; i < slots.childCount; i++)
                    {
                        // Only the first three slot children stay visible; the others are hidden
                        // before the eye shrinks into the socket.
                        if (i > 2)
                        {
                            slots.GetChild(i).gameObject.SetActive(false);
                        }
                    }
                    mEye.transform.DOScale(Vector3.one * 0.4f, 0.5f);
                    // Targets the socket's first child, shifted by (0.05, 0.39) down and left.
                    mEye.DOMove(momEyePos.GetChild(0).position - new Vector3(0.05f, .39f), 0.5f)
                    .OnComplete(() =>
                    {
                        SetToolDone(tools[8].gameObject);
                        StartCoroutine(DelayCallBack(1.5f,() =>
                        {
                            mainArmature.PlayAnimation("9stabdby_zb_with_eye");
                            mEye.gameObject.SetActive(false);
                            momEyePos.GetComponent<Slot>().displayIndex = eyeSpriteIndex + 2;
                            mainArmature.gameObject.SetActive(false);
                            // mainArmature now points at the inner-eye armature, which
                            // DragBackEbent animates later.
                            mainArmature = container.Find("Eye/eye_inside").GetComponent<Armature>();
                            container.Find("Eye").gameObject.SetActive(true);
                            mainArmature.gameObject.SetActive(true);
                            mainArmature.PlayAnimation("4move_eye_new1");
                            // Only the completion of this 0.4 s tween matters; it sets the inner
                            // eye's displayIndex.
                            mEye.transform.DOMoveX(0.001f, 0.4f).OnComplete(() =>
                            {
                                container.Find("Eye/eye_inside/slots/eye").GetComponent<Slot>().displayIndex =
                                    eyeSpriteIndex + 1;
                            });
                        }));
                    });
                });
            }));
        }

        ///第一关工具10 注射器
        public void OnTool10Hover(CollisionTriggerTool tool)
        {
            var t = tool.currentCollider.transform;
            t.Find("Arrow").gameObject.SetActive(false);
            var currentTargetPos = t.position;
            tool.SetDragEnable(false);
            var arm = tool.GetComponentInChildren<Armature>();
            int animIndex = 6;
            Vector3 position = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
            TouchTool touchTool = tool.GetComponentInChildren<TouchTool>();
            touchTool.OnTouchDown.AddListener(() =>
            {
                touchTool.SetTouchEnable(false);
                LevelPageManager.Instance.uiController.HideHandClickTip();
                animIndex++;
                AudioManager.Instance.PlaySoundEffect("inject");
                arm.PlayAnimationByIndex(animIndex, () =>
                {
                    if (animIndex == 11)
                    {
                        if (tool.targetColliderCount != 0)
                        {
                            tool.SetDragEnable(true);
                        }
                        else
                        {
                            // Subscribed before BackPosition on the next line, so the handler is
                            // in place when this return finishes.
                            tool.drager.OnTweenOverAction += (obj) =>
                            {
                                SetToolDone(tool.gameObject);
                            };
                        }

                        tool.drager.BackPosition();
                        LevelPageManager.Instance.quanpingsmallParticle.transform.position = currentTargetPos;
                        LevelPageManager.Instance.quanpingsmallParticle.Play();
                        AudioManager.Instance.PlaySoundEffect("UI/shiny");
                        SetToolDone(tools[9].gameObject);
                    }
                    else
                    {
                        touchTool.SetTouchEnable(true);
                    }
                },0);
            });
            tool.transform.DOMove((Vector2)position, 0.3f).OnComplete(() =>
            {
                touchTool.SetTouchEnable(true);
                LevelPageManager.Instance.uiController.ShowHandClickTip(touchTool.transform.position);
            }).SetRelative();
            tool.RemoveCurrentCollider(() => { }, true);
        }


        /// <summary>
        /// 工具11 拖把手
        /// </summary>
        /// <param name="tool"></param>
        public void OnTool11Hover(CollisionTriggerTool tool)
        {
            arm = tool.GetComponentInChildren<Armature>();
            mTool = tool;
            mTool.SetDragEnable(false);
            var t = tool.currentCollider.transform;
            t.Find("Arrow").gameObject.SetActive(false);
            position = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
            tool.transform.DOMove((Vector2)position, 0.3f).OnComplete(() =>
            {
                arm.PlayAnimation("3use", () =>
                {
                    container.Find("Eye/Positions/EyeDragBackCollider").gameObject.SetActive(true);
                    container.Find("Eye/Positions/Arrow").gameObject.SetActive(true);
                    mTool.drager.BackPosition();
                },0.3f);
                AudioManager.Instance.PlaySoundEffect("squeezecream");
                tool.RemoveCurrentCollider(() => { }, true);
            }).SetRelative();
        }

        /// <summary>
        /// Reads mTool only when the wait ends, so it returns whichever tool mTool refers to at
        /// that moment.
        /// </summary>
        IEnumerator BackPositionDelay(float timer)
        {
            yield return new WaitForSeconds(timer);
            mTool.drager.BackPosition();
        }

        /// <summary>
        /// Turns off dragging on mTool. isDraged makes the animation and report run only once.
        /// handTipPos is set here and used by EyeCuredCallBack for its particle, so this must run
        /// before the spray step finishes.
        /// </summary>
        public void DragBackEbent()
        {
            mTool.transform.GetComponent<UGUIDrag>().enabled = false;
            if (!isDraged)
            {
                isDraged = true;
                mainArmature.PlayAnimation("4move_eye_new2", () =>
                {
                    handTipPos = Mom.Find("slots/eye3");
                    LevelPageManager.Instance.quanpingsmallParticle.transform.position = handTipPos.position;
                    LevelPageManager.Instance.quanpingsmallParticle.Play();
                    AudioManager.Instance.PlaySoundEffect("UI/shiny");

                    SetToolDone(tools[10].gameObject);
                },0.3f);
                container.Find("Eye/Positions/Arrow").gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Moves the spray onto its target and plays the spray, with its sounds only while
        /// isPlaying is false. After the delayed callback the particles stop and two coroutines
        /// start: one sends the tool back after 0.8 s, the other restores the mom.
        /// </summary>
        public void OnTool12Hover(CollisionTriggerTool tool)
        {
            mTool = tool;
            spray = tool.transform.GetComponentInChildren<ParticleSystem>();
            arm = tool.GetComponentInChildren<Armature>();
            position = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
            var t = tool.currentCollider.transform;
            t.Find("Arrow").gameObject.SetActive(false);
            tool.SetDragEnable(false);
            tool.transform.DOMove((Vector2)position, 0.3f).OnComplete(() =>
            {
                if (!isPlaying)
                {
                    AudioManager.Instance.PlaySoundEffect("spray");
                    // Three calls to the same clip with different trailing arguments; they happen
                    // only the first time isPlaying is false.
                    AudioManager.Instance.PlaySoundEffect("spray",1,1.3f);
                    AudioManager.Instance.PlaySoundEffect("spray",1,2.3f);
                }

                isPlaying = true;
                spray.Play();
                arm.PlayAnimation("3use",0.3f);
                StartCoroutine(DelayCallBack(2.7f, () =>
                {
                    spray.Stop();
                    StartCoroutine(BackPositionDelay(0.8f));
                    StartCoroutine(EyeCuredCallBack());
                }));
                tool.RemoveCurrentCollider(() => { }, true);
            }).SetRelative();
        }

        /// <summary>
        /// After 1.5 s it hides the eye view and the clips. It then restores the mom with the same
        /// placement as the drawer step and plays the human animation. It waits 1 s more before
        /// reporting tools[11], which as the last entry normally triggers the finish.
        /// </summary>
        IEnumerator EyeCuredCallBack()
        {
            yield return new WaitForSeconds(1.5f);
            container.Find("Eye").gameObject.SetActive(false);
            // Needs clip from OnTool3Hover; the clamp step must have run earlier.
            clip.gameObject.SetActive(false);
            Mom.localPosition = new Vector3(0,-0.64f,0);
            Mom.localScale = Vector3.one * 1.136f;
            Mom.gameObject.SetActive(true);
            Mom.GetComponent<Armature>().PlayAnimation("11stabdby_zb_human",0.5f);
            Mom.DOMoveX(0.001f, 0.5f).OnComplete(() =>
            {
                // Uses the same +2 offset as EyeMoveCoroutine, so the mom's socket shows the
                // chosen eye again.
                container.Find("mom/slots/eye3").GetComponent<Slot>().displayIndex = eyeSpriteIndex + 2;
            });
            LevelPageManager.Instance.quanpingsmallParticle.transform.position = handTipPos.position;
            LevelPageManager.Instance.quanpingsmallParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            yield return new WaitForSeconds(1);
            SetToolDone(tools[11].gameObject);
        }

        /// <summary>
        /// Random.Range(0, 2) gives 0 or 1, so half of the completions play a random sound. The
        /// object's raycasts are blocked and its drag turned off. After 0.2 s it is sent OnComplete
        /// and the complete entries are counted. For example, with 12 tools, the 12th completion
        /// gives count 12: 12 % 3 == 0 shows the next plate, and count == Count starts the finish.
        /// </summary>
        private void SetToolDone(GameObject t)
        {
            int index = UnityEngine.Random.Range(0, 2);
            if (index == 0)
            {
                LevelPageManager.Instance.PlayRandomSoundImmediately();
            }
            // Clears the once-per-step voice flag so the next step's first drag plays its line.
            SetPlaySoundEffect();
            CollisionTriggerTool tool = t.GetComponent<CollisionTriggerTool>();
            if (tool)
            {
                tool.SetDragEnable(false);
            }
            Image img = t.GetComponent<Image>();
            if (img)
            {
                img.raycastTarget = false;
            }
            
            StartCoroutine(DelayCallBack(0.2f, () =>
            {
                // The count below reads Complete after this message is sent, within the same
                // callback.
                t.SendMessage("OnComplete");
                if (img)
                {
                    img.raycastTarget = true;
                }

                int count = 0;
                foreach (var item in tools)
                {
                    if (item.Complete)
                    {
                        count++;
                    }
                }

                if (count % 3 == 0)
                {
                    LevelPageManager.Instance.uiController.ShowNextPlate();
                }
                if (tools.Count == count) StartCoroutine(StartFinishStory());
                else
                {
                    if (useToolInOrder)
                    {
                        // Assumes steps finish in list order; after four completions this enables
                        // tools[4].
                        UIToolCompleteCheck nextTool = tools[count];
                        nextTool.SetTouchEnable(true);
                    }
                }
            }));
        }

        /// <summary>
        /// Hides the tool plate first, then waits 0.5 s before marking the level complete.
        /// </summary>
        IEnumerator StartFinishStory()
        {
            LevelPageManager.Instance.uiController.HidePlate();
            
            yield return new WaitForSeconds(0.5f);
            OnGameDone();
        }

        public void OnGameDone()
        {
            LevelPageManager.Instance.SetLevelComplete();
        }
    }
}
