/*
 * Runs one level of a tool-by-tool operation game: after the opening story, the player drags tools
 * onto targets, and each OnToolNHover handler plays that tool's animation and moves the character
 * or eye objects. Each tool's chain of tweens, animations and coroutines ends in SetToolDone.
 * SetToolDone counts the completed entries in tools, shows the next plate at each multiple of
 * three, unlocks the next tool when useToolInOrder is set, and shows EyeCheck once every entry is
 * done. The handlers share state. isPlaying keeps repeated hover calls from replaying a sound, and
 * mTool holds the tool that later confirm or finish callbacks act on. The tool 2 and tool 5
 * selection methods therefore need their hover or drag-start handler to run first.
 */
using System.Collections;
using System.Collections.Generic;
using Bone2D;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Level5
{
    public class GameViewController : BaseView
    {
        [Header("是否按顺序使用工具")]
        public bool useToolInOrder;
        /// <summary>
        /// Set by the tool 2, 4, 5, 6, 8 and 9 handlers; OnScalpelConfirmed, OnChangeEye and the
        /// finish callbacks read it later, so it must hold the tool of the handler that just ran.
        /// </summary>
        private CollisionTriggerTool mTool;
        /// <summary>
        /// Start appends to whatever the inspector already holds. The handlers address entries by
        /// fixed index (tools[2] to tools[8]), so the list order decides which tool each index
        /// completes.
        /// </summary>
        [Space] public List<UIToolCompleteCheck> tools = new List<UIToolCompleteCheck>();
        /// <summary>
        /// Found in Awake by the case-sensitive names "Eye" and "eye", so eyeInside and eyeOutside
        /// are two different children of container.
        /// </summary>
        private Transform eyeInside;
        private Transform eyeOutside;

        [Space] public Transform container;
        [Space] public LevelStartStory startStory;
        public LevelFinishStory finishStory;
        /// <summary>
        /// Sprite chosen in OnChangeScalpel; it stays null until an option is picked.
        /// </summary>
        private Sprite scalpeSprite;
        private UITouchScale touchScale;
        private TouchTool touchTool;
        /// <summary>
        /// Counts targets fully cleared by tool 4; reaching 5 ends that tool even if colliders
        /// remain.
        /// </summary>
        private int colliderNum = 0;
        /// <summary>
        /// Shared by tools 2, 4, 6, 8 and 9: it is set while an action runs, so repeated hover
        /// calls skip the start sound, and it is cleared when the action ends.
        /// </summary>
        private bool isPlaying;
        /// <summary>
        /// Cleared on the first accepted OnTool5DragStart; nothing in this class sets it back, so
        /// that handler goes on only once.
        /// </summary>
        private bool couldTouch = true;
        [Space] public Armature mainArmature;
        /// <summary>
        /// Index into EyeIconFolder of the eye chosen in OnChangeEye; it keeps its previous value
        /// (0 at first) when no name matches.
        /// </summary>
        private int eyeSpriteIndex;
        private string eyeSpriteName = string.Empty;

        private void Awake()
        {
            // Looked up in Awake so that Start and every handler can use them.
            eyeInside = container.Find("Eye");
            eyeOutside = container.Find("eye");
        }

        private void Start()
        {
            // Walks each bottom plate in hierarchy order and gathers its UIToolCompleteCheck
            // components, which fixes the index each handler uses for its tool.
            foreach (Transform child in LevelPageManager.Instance.uiController.bottomPlatesParent)
            {
                var checks = child.GetComponentsInChildren<UIToolCompleteCheck>();
                foreach (var t in checks)
                {
                    tools.Add(t);
                }
            }
        }

        /// <summary>
        /// Starts the opening story and plays its sound. When the story ends, only tools[0] is made
        /// touchable and the caller's callback runs. The handler is added with +=, so each call
        /// adds another one.
        /// </summary>
        public void ShowStory(System.Action callBack)
        {
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
            startStory.StartStory();
            startStory.OnStoryEnd += () =>
            {
                tools[0].touchEnable = true;
                callBack();
                ShowMainArmature();
            };
        }

        protected override void PreLoadComplete()
        {
            base.PreLoadComplete();
        }

        #region zoom

        [Space] public Transform EyeIconFolder;

        /// <summary>
        /// The scale and move tweens run side by side over 0.4 s with OutQuart easing, and neither
        /// reports completion.
        /// </summary>
        public void ZoomInBody()
        {
            container.DOScale(1.5f, 0.4f).SetEase(Ease.OutQuart);
            container.DOLocalMove(new Vector3(-0.31f, 2.64f), 0.4f, false).SetEase(Ease.OutQuart);
        }

        /// <summary>
        /// Both tweens last 0.4 s, so the callback, which is attached to the move tween only, fires
        /// when the zoom has finished.
        /// </summary>
        public void ZoomInHead(System.Action callBack = null)
        {
            container.DOScale(1.8f, 0.4f).SetEase(Ease.OutQuart);
            container.DOLocalMove(new Vector3(-0.5f, -2.6f), 0.4f, false).SetEase(Ease.OutQuart)
                .OnComplete(
                    () =>
                    {
                        if (callBack != null)
                        {
                            callBack();
                        }
                    });
        }

        /// <summary>
        /// Restores scale 1 and local position zero, undoing either zoom; the optional callback
        /// runs when the move ends.
        /// </summary>
        public void ZoomOut(System.Action callBack = null)
        {
            container.DOScale(1f, 0.4f).SetEase(Ease.OutQuart);
            container.DOLocalMove(Vector3.zero, 0.4f, false).SetEase(Ease.OutQuart)
                .OnComplete(() =>
                {
                    if (callBack != null)
                    {
                        callBack();
                    }
                });
        }

        #endregion

        void ShowMainArmature()
        {
        }

        #region toolone

        /// <summary>
        /// Moves the tool onto the hovered target, then needs three taps. animIndex starts at 8,
        /// and each tap raises it and plays that animation: 9, then 10, then 11. Touch is turned
        /// off during each animation and back on after it. After animation 11 the tool returns. If
        /// other targets remain, dragging is turned back on; otherwise SetToolDone is hooked onto
        /// the end of the return tween.
        /// </summary>
        public void OnTool1Hover(CollisionTriggerTool tool)
        {
            var target = tool.currentCollider.transform;
            // Saved before RemoveCurrentCollider runs below, so the sparkle particle later plays
            // at this target's position.
            var currentTargetPos = target.position;
            target.Find("Arrow").gameObject.SetActive(false);
            tool.SetDragEnable(false);
            var arm = tool.GetComponentInChildren<Armature>();
            var animIndex = 8;
            // Offset from the tool's trigger point to the target. With SetRelative below, the
            // tween moves the tool by this amount so its trigger point lands on the target; the
            // cast to Vector2 drops the z part.
            var pos = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
            var touchTool = tool.GetComponentInChildren<TouchTool>();
            // The listener captures arm, animIndex and this call's touchTool, so each tap
            // continues the same three-step sequence; touch stays off until the move tween
            // finishes. The listener of an earlier target is dropped first.
            touchTool.OnTouchDown.RemoveAllListeners();
            touchTool.OnTouchDown.AddListener(() =>
            {
                LevelPageManager.Instance.uiController.HideHandClickTip();
                touchTool.SetTouchEnable(false);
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
                            tool.drager.OnTweenOverAction += o =>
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
            // Touch turns on only once the tool is in place, and the hand hint then points at the
            // touch area.
            tool.transform.DOMove((Vector2)pos, 0.3f).OnComplete(() =>
            {
                touchTool.SetTouchEnable(true);
                LevelPageManager.Instance.uiController.ShowHandClickTip(touchTool.transform.position);
            }).SetRelative();
            // Detaches the target right away, so targetColliderCount already leaves it out when
            // the count is checked after the third tap.
            tool.RemoveCurrentCollider(() => { }, true);
        }

        #endregion

        #region tooltwo

        /// <summary>
        /// Takes the sprite from the Image on the chosen option's second child; OnScalpelConfirmed
        /// and the return-tween handler both apply it.
        /// </summary>
        public void OnChangeScalpel(GameObject go)
        {
            AudioManager.Instance.PlaySoundEffect("choose");
            scalpeSprite = go.transform.GetChild(1).GetComponent<Image>().sprite;
        }

        /// <summary>
        /// Relies on mTool, touchTool and touchScale set by OnTool2Hover. Touch scaling turns on at
        /// once, but the touch area only takes raycasts after 1.1 s, when the hand hint also
        /// appears.
        /// </summary>
        public void OnScalpelConfirmed()
        {
            StartCoroutine(DelayCallBack(1.1f, () =>
            {
                touchTool.transform.GetComponent<Image>().raycastTarget = true;
                LevelPageManager.Instance.uiController.ShowHandClickTip(mTool.transform.GetChild(1).position +
                                                                        new Vector3(1f, -0.1f, 0));
            }));
            touchScale.enabled = true;
            mTool.GetComponent<Image>().sprite = scalpeSprite;
        }

        /// <summary>
        /// Moves the tool to the target's child 1, then opens the second bar at index 0 so a
        /// scalpel can be picked. The touch area stays off for raycasts until OnScalpelConfirmed. A
        /// tap slides the tool to child 2 over 1 s. The tool then returns, the eye-removal
        /// animation plays, and the tool is completed.
        /// </summary>
        public void OnTool2Hover(CollisionTriggerTool tool)
        {
            mTool = tool;
            var currentTarget = tool.currentCollider.transform;
            var followPos = currentTarget.GetChild(1);
            var finishPos = currentTarget.GetChild(2);
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            tool.SetDragEnable(false);
            tool.transform.DOMove(followPos.position, 0.2f).OnComplete(() =>
            {
                LevelPageManager.Instance.uiController.ShowSecondBar(0);
            });
            touchTool = tool.GetComponentInChildren<TouchTool>();
            touchTool.transform.GetComponent<Image>().raycastTarget = false;
            touchScale = touchTool.transform.GetComponent<UITouchScale>();
            touchTool.OnTouchDown.AddListener(() =>
            {
                if (!isPlaying)
                {
                    AudioManager.Instance.PlaySoundEffect("scissors");
                }

                // Set after the check, so a second tap during the slide skips the sound but still
                // starts another move tween.
                isPlaying = true;
                LevelPageManager.Instance.uiController.HideHandClickTip();
                tool.transform.DOMove(finishPos.position, 1f).OnComplete(() =>
                {
                    touchScale.enabled = false;
                    tool.drager.BackPosition();
                    mainArmature.PlayAnimation("2move_eyeball", () =>
                    {
                        mainArmature.PlayAnimation("2standby_noeyeball", 1);
                        SetToolDone(tool.gameObject);
                        isPlaying = false;
                    }, 0.5f);
                });
            });
            // Each time the tool's return tween ends, its image becomes the chosen scalpel sprite,
            // so the tool keeps the chosen look after it comes back.
            tool.drager.OnTweenOverAction += o =>
            {
                tool.GetComponent<Image>().sprite = scalpeSprite;
            };
        }

        #endregion

        #region toolthree

        /// <summary>
        /// 拉钩
        /// </summary>
        /// <param name="tool"></param>
        public void OnTool3Hover(CollisionTriggerTool tool)
        {
            // Completes at once on hover. It returns the tool and marks tools[2] done, then moves
            // the main armature down 2 units while scaling it to 1.5 over 1.5 s. At the end it
            // swaps the outside view for eyeInside.
            var currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            AudioManager.Instance.PlaySoundEffect("spreader");
            tool.drager.BackPosition();

            SetToolDone(tools[2].gameObject);
            mainArmature.transform.DOMove(mainArmature.transform.position + new Vector3(0, -2), 1.5f);
            mainArmature.transform.DOScale(Vector3.one * 1.5f, 1.5f).OnComplete(() =>
            {
                eyeInside.gameObject.SetActive(true);
                mainArmature.gameObject.SetActive(false);
            });
        }

        #endregion

        #region toolfour

        /// <summary>
        /// Starts the looping sound only while no action is running.
        /// </summary>
        void PlayLoop(string path)
        {
            if (!isPlaying)
            {
                AudioManager.Instance.PlayMusic(path);
            }
        }

        /// <summary>
        /// 针管
        /// </summary>
        /// <param name="tool"></param>
        public void OnTool4Hover(CollisionTriggerTool tool)
        {
            mTool = tool;
            var currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            var arm = tool.GetComponentInChildren<Armature>();
            arm.PlayAnimation("2use", 0.3f);
            if (!isPlaying)
            {
                PlayLoop("suck");
            }

            // Set after PlayLoop, so only the first call of a run starts the "suck" loop.
            isPlaying = true;

            var slot = currentTarget.parent.GetComponent<Slot>();
            slot.color.a -= 0.03f;
            if (slot.color.a < 0.1f)
            {
                slot.color.a = 0;
                colliderNum++;

                AudioManager.Instance.StopMusicByPath("suck");
                isPlaying = false;
                LevelPageManager.Instance.quanpingsmallParticle.transform.position = currentTarget.position;
                LevelPageManager.Instance.quanpingsmallParticle.Play();
                AudioManager.Instance.PlaySoundEffect("UI/shiny");

                tool.RemoveCurrentCollider(() =>
                {
                    if (tool.colliders.Length == 0 || colliderNum >= 5)
                    {
                        tool.StopSounds();

                        tool.drager.BackPosition();
                        SetToolDone(tools[3].gameObject);
                        SetTouchEvent();
                    }
                }, true);
            }

            // Pins the main armature to a fixed world position and scale on every call, replacing
            // whatever earlier tweens left.
            mainArmature.transform.position = new Vector3(0, -2.25f);
            mainArmature.transform.localScale = Vector3.one * 1.136f;
        }

        public void StopMusic(string path)
        {
            AudioManager.Instance.StopMusicByPath(path);
        }

        /// <summary>
        /// Unlocks tools[4] by making its image take raycasts and turning on its touch scaling.
        /// </summary>
        private void SetTouchEvent()
        {
            tools[4].transform.GetComponent<Image>().raycastTarget = true;
            tools[4].transform.GetComponent<UITouchScale>().enabled = true;
        }

        #endregion

        #region toolfive

        /// <summary>
        /// Accepted only if PlayerPrefs holds a key equal to the tool's id, and only once because
        /// of couldTouch; it then opens the second bar at index 1 for choosing an eye.
        /// </summary>
        public void OnTool5DragStart(CollisionTriggerTool tool)
        {
            if (!PlayerPrefs.HasKey(tool.id))
            {
                return;
            }

            if (!couldTouch)
            {
                return;
            }

            couldTouch = false;
            AudioManager.Instance.PlaySoundEffect("choose");
            mTool = tool;
            LevelPageManager.Instance.uiController.ShowSecondBar(1);
        }

        /// <summary>
        /// Previews the choice on mTool using the option's second child image. The option's name is
        /// stored so OnEyeConfirmed can find its index.
        /// </summary>
        public void OnChangeEye(GameObject go)
        {
            AudioManager.Instance.PlaySoundEffect("choose");
            mTool.GetComponent<Image>().sprite = go.transform.GetChild(1).GetComponent<Image>().sprite;
            eyeSpriteName = go.name;
        }

        /// <summary>
        /// Looks up the stored name among EyeIconFolder's children; with duplicate names the last
        /// match wins. That index becomes the display index of four slots on the outside eye. After
        /// 1 s the eye scales in and plays its idle animation, whose end calls MoveEyeCallBack.
        /// BlockLayer holds input until that callback removes it.
        /// </summary>
        public void OnEyeConfirmed()
        {
            for (var i = 0; i < EyeIconFolder.childCount; i++)
            {
                if (EyeIconFolder.GetChild(i).name.Equals(eyeSpriteName))
                {
                    eyeSpriteIndex = i;
                }
            }

            eyeOutside.Find("slots/liquid_down_1").GetComponent<Slot>().displayIndex = eyeSpriteIndex;
            eyeOutside.Find("slots/liquid_up_1").GetComponent<Slot>().displayIndex = eyeSpriteIndex;
            eyeOutside.Find("slots/1").GetComponent<Slot>().displayIndex = eyeSpriteIndex;
            eyeOutside.Find("slots/pupil2").GetComponent<Slot>().displayIndex = eyeSpriteIndex;
            StartCoroutine(DelayCallBack(1f, () =>
            {
                // Same child as eyeOutside, found again by name.
                Transform eye = container.Find("eye");

                AudioManager.Instance.PlaySoundEffect("UI/fly");
                eye.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
                var arm = eye.GetComponentInChildren<Armature>();
                arm.PlayAnimation("1standby", MoveEyeCallBack, 0.3f);
            }));
            BlockLayer.Show("BlockLayer2");
        }

        /// <summary>
        /// Removes the input block and completes tools[4] while the pupil coroutine runs on.
        /// </summary>
        private void MoveEyeCallBack()
        {
            StartCoroutine(EyePupilChangeDelay());
            BlockLayer.Remove();
            SetToolDone(tools[4].gameObject);
        }

        /// <summary>
        /// Brings back the main armature without its eyeball. pupil2 is set at once and pupil1
        /// after 1.8 s.
        /// </summary>
        private IEnumerator EyePupilChangeDelay()
        {
            eyeInside.gameObject.SetActive(false);
            mainArmature.gameObject.SetActive(true);
            mainArmature.PlayAnimation("2standby_noeyeball", 0.2f);
            var pupil = container.Find("eye/slots/pupil2");
            pupil.GetComponent<Slot>().displayIndex = eyeSpriteIndex;
            yield return new WaitForSeconds(1.8f);
            container.Find("eye/slots/pupil1").GetComponent<Slot>().displayIndex = eyeSpriteIndex;
        }

        #endregion

        #region toolsix

        /// <summary>
        /// The outside eye is cached by OnTool6Hover so the later callbacks in the chain can reach
        /// it.
        /// </summary>
        private Transform mEye;

        /// <summary>
        /// 配置装置
        /// </summary>
        /// <param name="tool"></param>
        public void OnTool6Hover(CollisionTriggerTool tool)
        {
            var currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            tool.SetDragEnable(false);
            mTool = tool;
            mEye = container.Find("eye");

            if (!isPlaying)
            {
                AudioManager.Instance.PlaySoundEffect("drop");
            }

            isPlaying = true;
            var arm = tool.GetComponentInChildren<Armature>();
            arm.PlayAnimation("2use", ToolFinishCallBack, 0.3f);
        }

        void ToolFinishCallBack()
        {
            isPlaying = false;
            var arm = mEye.GetComponent<Armature>();
            arm.PlayAnimation("5activate_eye", EyeActiveCallBack, 0.5f);
            mTool.drager.BackPosition();
        }

        /// <summary>
        /// Hides child 0 and every child from index 4 upward of the eye's second child. With six
        /// children, that hides 0, 4 and 5 and leaves 1 to 3. The background shrinks, the plate
        /// moves in, and the eye drops onto it. Only then is the second child shown again.
        /// </summary>
        void EyeActiveCallBack()
        {
            mEye.GetChild(1).GetChild(0).gameObject.SetActive(false);
            for (var i = 0; i < mEye.GetChild(1).childCount; i++)
            {
                if (i > 3)
                {
                    mEye.GetChild(1).GetChild(i).gameObject.SetActive(false);
                }
            }

            AudioManager.Instance.PlaySoundEffect("UI/close");
            mEye.Find("bg").transform.DOScale(Vector3.zero, 0.8f).SetEase(Ease.InBack).OnComplete(() =>
            {
                EyePlate.DOMove(new Vector3(0, -1.6f, -17), 1f).OnComplete(() =>
                {
                    mEye.transform.DOMove(EyePlate.position + new Vector3(0, -0.6f), 0.5f)
                        .OnComplete(() => { mEye.GetChild(1).gameObject.SetActive(true); });
                    // Started as the eye begins its 0.5 s move onto the plate. The coroutine's 1 s
                    // wait lets that move finish before the plate moves away.
                    StartCoroutine(EyeMoveCoroutine());
                });
            });
        }

        [Space] public Transform EyePlate;

        /// <summary>
        /// Slides the plate out to x 10 and shrinks the eye to half size. It then moves the eye to
        /// just below the character's eye1 slot and parents it to the main armature.
        /// </summary>
        IEnumerator EyeMoveCoroutine()
        {
            yield return new WaitForSeconds(1f);
            var boyEyePos = container.Find("fatboy/slots/eye1");
            EyePlate.DOMove(new Vector3(10f, -1.6f, -17), 1f).OnComplete(() =>
            {
                mEye.transform.DOScale(Vector3.one * 0.5f, 0.5f);
                mEye.transform.DOMove(boyEyePos.position + new Vector3(0, -0.5f), 0.5f).OnComplete(() =>
                {
                    mEye.SetParent(mainArmature.transform);
                    // Overrides the position SetParent kept with a fixed local offset on the
                    // armature.
                    mEye.localPosition = new Vector3(-1.1f, 2.6f);
                    SetToolDone(tools[5].gameObject);
                    // Same zoom as tool 3: down 2 units and scale 1.5 over 1.5 s, then the inside
                    // view takes over with the next eye animation.
                    mainArmature.transform.DOMove(mainArmature.transform.position + new Vector3(0, -2), 1.5f);
                    mainArmature.transform.DOScale(Vector3.one * 1.5f, 1.5f).OnComplete(() =>
                    {
                        eyeInside.gameObject.SetActive(true);
                        eyeInside.GetComponent<Armature>().PlayAnimation("4move_eye_new1", 0.5f);
                        mainArmature.gameObject.SetActive(false);
                        mEye.gameObject.SetActive(false);
                    });
                });
            });
        }

        #endregion

        #region toolseven

        /// <summary>
        /// Follows the same three-tap sequence as tool 1 (animations 9, 10, 11), with these
        /// differences. The TouchTool sits on the tool itself. The listener is added without
        /// clearing earlier ones. The hand hint points at its first child. The tool always
        /// completes after the third tap, and its target is never removed.
        /// </summary>
        public void OnTool7Hover(CollisionTriggerTool tool)
        {
            var currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            tool.SetDragEnable(false);
            var arm = tool.GetComponentInChildren<Armature>();
            var animIndex = 8;
            var pos = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
            var touchTool = tool.GetComponent<TouchTool>();
            touchTool.OnTouchDown.AddListener(() =>
            {
                LevelPageManager.Instance.uiController.HideHandClickTip();
                touchTool.SetTouchEnable(false);
                animIndex++;
                AudioManager.Instance.PlaySoundEffect("inject");
                arm.PlayAnimationByIndex(animIndex, () =>
                {
                    if (animIndex == 11)
                    {
                        tool.drager.OnTweenOverAction += o =>
                        {
                            SetToolDone(tool.gameObject);
                        };
                        tool.drager.BackPosition();
                        LevelPageManager.Instance.quanpingsmallParticle.transform.position =
                            currentTarget.position;
                        LevelPageManager.Instance.quanpingsmallParticle.Play();
                        AudioManager.Instance.PlaySoundEffect("UI/shiny");
                    }
                    else
                    {
                        touchTool.SetTouchEnable(true);
                    }
                });
            });

            tool.transform.DOMove((Vector2)pos, 0.3f).OnComplete(() =>
            {
                touchTool.SetTouchEnable(true);
                LevelPageManager.Instance.uiController.ShowHandClickTip(touchTool.transform.GetChild(0)
                    .position);
            }).SetRelative();
        }

        #endregion

        #region tooleight

        /// <summary>
        /// Offset from the trigger point to the target, written by both tool 8 and tool 9; only the
        /// most recent hover's value is kept.
        /// </summary>
        Vector3 position;

        /// <summary>
        /// 软膏
        /// </summary>
        /// <param name="tool"></param>
        public void OnTool8Hover(CollisionTriggerTool tool)
        {
            var currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            tool.SetDragEnable(false);
            position = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
            tool.transform.DOMove((Vector2)position, 0.3f).OnComplete(() =>
            {
                arm = tool.GetComponentInChildren<Armature>();
                mTool = tool;
                if (!isPlaying)
                {
                    AudioManager.Instance.PlaySoundEffect("squeezecream");
                }

                isPlaying = true;
                arm.PlayAnimation("3use", () =>
                {
                    mTool.drager.BackPosition();
                    StartCoroutine(SetTool7Done(currentTarget));
                    isPlaying = false;
                }, 0.3f);
            }).SetRelative();
        }

        /// <summary>
        /// Plays the next inside-eye animation and waits 2 s. It then sparkles at the target and
        /// completes tools[7].
        /// </summary>
        IEnumerator SetTool7Done(Transform currentTarget)
        {
            eyeInside.GetComponent<Armature>().PlayAnimation("4move_eye_new2", 0.5f);
            yield return new WaitForSeconds(2f);
            LevelPageManager.Instance.quanpingsmallParticle.transform.position =
                currentTarget.position;
            LevelPageManager.Instance.quanpingsmallParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            SetToolDone(tools[7].gameObject);
        }

        #endregion

        #region toolnine

        Armature arm;
        ParticleSystem spray;

        /// <summary>
        /// 喷雾器
        /// </summary>
        /// <param name="tool"></param>
        public void OnTool9Hover(CollisionTriggerTool tool)
        {
            mTool = tool;
            arm = tool.GetComponentInChildren<Armature>();
            spray = tool.transform.GetComponentInChildren<ParticleSystem>();
            position = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
            var currentTarget = tool.currentCollider.transform;
            currentTarget.Find("Arrow").gameObject.SetActive(false);
            tool.SetDragEnable(false);
            tool.transform.DOMove((Vector2)position, 0.3f).OnComplete(() =>
            {
                if (!isPlaying)
                {
                    AudioManager.Instance.PlaySoundEffect("spray");
                    AudioManager.Instance.PlaySoundEffect("spray", 1f, 1.3f);
                    AudioManager.Instance.PlaySoundEffect("spray", 1f, 2.3f);
                }

                isPlaying = true;
                spray.Play();
                arm.PlayAnimation("3use", 0.3f);
                StartCoroutine(DelayCallBack(2.7f, () =>
                {
                    spray.Stop();
                    mTool.drager.BackPosition();
                    StartCoroutine(EyeCuredCallBack(currentTarget));
                }));
            }).SetRelative();
        }

        /// <summary>
        /// After 1.5 s it sparkles and completes tools[8]. After another 1.5 s it swaps the inside
        /// view back to the main armature in its healed idle.
        /// </summary>
        IEnumerator EyeCuredCallBack(Transform currentTarget)
        {
            yield return new WaitForSeconds(1.5f);
            LevelPageManager.Instance.quanpingsmallParticle.transform.position =
                currentTarget.position;
            LevelPageManager.Instance.quanpingsmallParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            SetToolDone(tools[8].gameObject);
            yield return new WaitForSeconds(1.5f);
            eyeInside.gameObject.SetActive(false);
            mainArmature.gameObject.SetActive(true);
            mainArmature.PlayAnimation("4standby_heal", 0.5f);
        }

        #endregion

        /// <summary>
        /// Turns off dragging and raycasts on the tool at once. After 0.2 s it sends OnComplete and
        /// turns raycasts back on. It then counts completed entries: with nine entries, counts 3, 6
        /// and 9 each show the next plate, and 9 also starts the finish. In order mode,
        /// tools[completeNum] is unlocked; that is the next unfinished tool only while tools finish
        /// in list order.
        /// </summary>
        private void SetToolDone(GameObject t)
        {
            // Random.Range with int bounds excludes the upper bound, so soundIndex is 0 or 1 and the
            // random voice line plays about half the time.
            var soundIndex = Random.Range(0, 2);
            if (soundIndex == 0)
            {
                LevelPageManager.Instance.PlayRandomSoundImmediately();
            }

            var ct = t.GetComponent<CollisionTriggerTool>();
            if (ct)
            {
                ct.SetDragEnable(false);
            }

            var image = t.GetComponent<Image>();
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

                var completeNum = 0;
                var controller = LevelPageManager.Instance.uiController;
                foreach (var tool in tools)
                {
                    if (tool.Complete)
                    {
                        completeNum++;
                    }
                }

                if (completeNum % 3 == 0)
                {
                    controller.ShowNextPlate();
                }

                if (tools.Count == completeNum)
                {
                    StartCoroutine(StartFinishStory());
                }
                else if (useToolInOrder)
                {
                    var tool = tools[completeNum];
                    tool.SetTouchEnable(true);
                }
            }));
        }

        /// <summary>
        /// Waits 2 s after the last tool, then shows EyeCheck.
        /// </summary>
        IEnumerator StartFinishStory()
        {
            yield return new WaitForSeconds(2f);
            EyeCheck.gameObject.SetActive(true);
        }

        [Space] public Transform EyeCheck;

        /// <summary>
        /// Reports the level as complete to LevelPageManager.
        /// </summary>
        public void OnGameDone()
        {
            LevelPageManager.Instance.SetLevelComplete();
        }
    }
}
