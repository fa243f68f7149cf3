/*
 * Runs a step-by-step eye-surgery scene in which each tool handler reacts to a dragged tool
 * touching a target collider by fading sprites or slots, playing armature animations and sounds,
 * and then calling SetToolDone. SetToolDone counts completed tools, shows the next plate after
 * every third completion and, in ordered mode, enables the next tool in the list. Fields such as
 * isChoosed, isPlaying, actionNum, lineNum, scarNum, mCurTool and HandTipPos carry progress
 * between repeated handler calls and from one step to the next, so the steps depend on running in
 * their scene order. Awake caches child transforms under container, and Start appends every
 * UIToolCompleteCheck found under the bottom plates to tools. The last step is a five-row vision
 * chart quiz driven by ClickButtonEvent, PointerMove and RefreshButtonText, and it ends in
 * OnGameDone.
 */
namespace Level2
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Events;
    using DG.Tweening;
    using Bone2D;

    public class GameViewController : BaseView
    {
        #region 动画

        #region 工具1行为
        //工具1镊子悬停
        public void OnTool1Hover(CollisionTriggerTool tool)
        {
            //移除箭头
            Transform cur = tool.currentCollider.transform;
            // The hit collider must have a child named "Arrow"; Transform.Find returns null
            // otherwise, and the SetActive call would then throw.
            cur.Find("Arrow").gameObject.SetActive(false);
            //不可拖拽
            tool.SetDragEnable(false);
            //归位
            tool.drager.BackPosition();
            //获取起子GameObject
            clip = container.Find("lisa/clip");
            //获取起子目标位置
            ClipTargetPos = mainArmature.transform.Find("Positions/ClipTargetPos");
            //起子移动到目标位置
            clip.transform.DOMove(ClipTargetPos.position, 1).OnComplete(() =>
            {
                // This delayed joystick slide-in starts only after the clip's 1 second move ends,
                // while the eye-open, clip and tweezer sound calls below run at once in the same
                // callback, so the joystick arrives 0.8 seconds after them.
                StartCoroutine(DelayCallBack(0.8f, () =>
                {
                    //开启摇杆
                    joyStick = container.Find("joystick");
                    AudioManager.Instance.PlaySoundEffect("UI/tray_in");
                    joyStick.transform.DOMoveX(0, 0.8f).OnComplete(() =>
                    {
                        Transform TouchTool = joyStick.Find("TouchTool");
                        // This hand tip stays visible until PlayJoyStick hides it.
                        LevelPageManager.Instance.uiController.ShowHandClickTip(TouchTool.position);
                        TouchTool.gameObject.SetActive(true);
                    });
                }));
                //开眼 起子拉开
                mainArmature.PlayAnimation("2open_eyes", 0.3f);
                // Both the clip and its first child carry their own Armature, and both must play
                // "2move" for the clip to look pulled apart.
                clip.GetComponent<Armature>().PlayAnimation("2move", 0.5f);
                clip.GetChild(0).GetComponent<Armature>().PlayAnimation("2move", 0.5f);
                AudioManager.Instance.PlaySoundEffect("tweezer");
            });
        }
        //边钩镊子播放动画
        public void PlayJoyStick()
        {
            LevelPageManager.Instance.uiController.HideHandClickTip();
            // The joystick's own armature plays "2move" here, matching the clip animation started
            // in OnTool1Hover.
            joyStick.GetComponent<Armature>().PlayAnimation("2move", 0.2f);
            AudioManager.Instance.PlaySoundEffect("spreader");
            // Disabling SpriteTouch on the joystick's first child stops further touches from
            // replaying this sequence.
            joyStick.GetChild(0).GetComponent<SpriteTouch>().enabled = false;
            // The character moves down to y = -0.5 and grows to 1.5 times its size over 1.5
            // seconds, and the step is marked done only after the scale tween ends. OnTool9Hover
            // later resets this scale and position.
            mainArmature.transform.DOMoveY(-0.5f, 1.5f);
            mainArmature.transform.DOScale(Vector3.one * 1.5f, 1.5f).OnComplete(() =>
            {
                AudioManager.Instance.PlaySoundEffect("UI/tray_out");
                // SetRelative makes this a shift of 10 units to the right from wherever the
                // joystick is, which slides it out of view.
                joyStick.DOMoveX(10f, 1).SetRelative();
                SetToolDone(tools[0].gameObject);
            });
        }
        #endregion

        #region 工具2行为
        //工具2手术刀悬停
        public void OnTool2Hover(CollisionTriggerTool tool)
        {
            Transform cur = tool.currentCollider.transform;
            cur.Find("Arrow").gameObject.SetActive(false);
            // The tool is stored so that OnChangeScalpel, OnScalpelConfirmed and DragOverAction,
            // which get no tool argument, can act on it later. Those methods must run only after
            // this one.
            mCurTool = tool;

            Slot targetSlot = mainArmature.transform.Find("slots/swollen_eye_1").GetComponent<Slot>();
            Color targetColor = targetSlot.color;
            // Before a scalpel is confirmed, a hover only opens the choice bar and sends the tool
            // home with dragging off. After confirmation, each call lowers the swollen slot's
            // alpha by 0.010, so from 1.0 about 98 calls bring it to 0.02 or below and finish the
            // step.
            if (isChoosed)
            {
                //在播放，只播放一次
                if (!isPlaying)
                    AudioManager.Instance.PlayMusic("rub");
                // isPlaying is set on every call, so the "rub" music starts only on the first
                // fading call and keeps looping until the alpha threshold stops it.
                isPlaying = true;
                targetColor.a -= 0.010f;
                if (targetColor.a <= 0.02f)
                {
                    //目标位置颜色消除，清除该目标物体
                    targetColor.a = 0;
                    AudioManager.Instance.StopMusicByPath("rub");
                    LevelPageManager.Instance.quanpingsmallParticle.transform.position = cur.position;
                    LevelPageManager.Instance.quanpingsmallParticle.Play();
                    AudioManager.Instance.PlaySoundEffect("UI/shiny");
                    tool.drager.BackPosition();
                    SetToolDone(tools[1].gameObject);
                    //停止播放
                    isPlaying = false;
                }

            }
            else
            {
                //未选择，弹出选择框
                LevelPageManager.Instance.uiController.ShowSecondBar(0);
                //不可拖动
                tool.SetDragEnable(false);
                //归位
                tool.drager.BackPosition();

            }
            // Color is a struct, so the changed copy must be written back to the slot for the fade
            // to show.
            targetSlot.color = targetColor;
        }

        //更换手术刀
        public void OnChangeScalpel(GameObject go)
        {
            AudioManager.Instance.PlaySoundEffect("choose");
            //更换工具外框
            mIceSprite = go.transform.GetChild(1).GetComponent<Image>().sprite;
            mCurTool.GetComponent<Image>().sprite = mIceSprite;
            mCurTool.transform.GetChild(0).GetComponent<Image>().sprite = mIceSprite;
        }

        //确认更换手术刀
        public void OnScalpelConfirmed()
        {

            isChoosed = true;
            mCurTool.SetDragEnable(true);
            // Confirmation turns on the fading path in OnTool2Hover, lets the tool be dragged
            // again and re-applies the chosen sprite each time the drag tween ends.
            mCurTool.drager.OnTweenOverAction += DragOverAction;
        }

        public void DragOverAction(UGUIDrag drag)
        {
            Image image = mCurTool.GetComponent<Image>();
            image.sprite = mIceSprite;
        }
        //工具3切除行为
        public void OnTool3Hover(CollisionTriggerTool tool)
        {
            Transform cur = tool.currentCollider.transform;
            cur.Find("Arrow").gameObject.SetActive(false);
            // The blood-shot slot is the parent of the hit collider, so each target has its own
            // slot and fades on its own.
            bloodShot = cur.parent.GetComponent<Slot>();
            Color showColor = bloodShot.color;
            // Each call takes 0.020 off the alpha, so from 1.0 it reaches 0.010 or below after 50
            // calls. The alpha is then pinned to 0, the target counts once in actionNum, and its
            // collider is removed.
            showColor.a -= 0.020f;
            if (showColor.a <= 0.010f)
            {
                showColor.a = 0;
                actionNum++;
                tool.RemoveCurrentCollider(() =>
                {

                });
                tool.drager.BackPosition();
            }
            bloodShot.color = showColor;
            // Two cleared targets end the step: the character plays "3standby_2", its clip child
            // moves to x = -6 and tools[2] is marked done.
            if (actionNum >= 2)
            {
                Transform target = mainArmature.transform.Find("slots/eye_1");
                LevelPageManager.Instance.quanpingsmallParticle.transform.position = target.position;
                LevelPageManager.Instance.quanpingsmallParticle.Play();
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
                mainArmature.PlayAnimation("3standby_2", 0.5f);
                mainArmature.transform.Find("clip").transform.DOMoveX(-6, 1);
                SetToolDone(tools[2].gameObject);
            }
        }

        #endregion

        #region 工具3行为
        //工具4注射器行为
        public void OnTool4Hover(CollisionTriggerTool tool)
        {
            var target = tool.currentCollider.transform;
            Vector3 currentTargetPos = target.position;
            //不可拖动
            tool.SetDragEnable(false);
            Armature arm = tool.GetComponentInChildren<Armature>();
            //	注射器动作
            int animIndex = 0;
            //	使用注射器时位置
            Vector3 originPos = target.position - tool.drager.triggerPos.transform.position;
            Slot displaySlot = target.parent.GetComponent<Slot>();
            TouchTool touchTool = tool.GetComponent<TouchTool>();
            // The listener of an earlier target is dropped, so each tap runs this target's alone.
            touchTool.OnTouchDown.RemoveAllListeners();
            touchTool.OnTouchDown.AddListener(() =>
           {
               // Touch is turned off at once so a second tap cannot start another animation while
               // this one plays.
               touchTool.SetTouchEnable(false);
               LevelPageManager.Instance.uiController.HideHandClickTip();
               animIndex++;
               AudioManager.Instance.PlaySoundEffect("inject");
               // The target slot fades to clear over 1 second alongside the injection animation.
               DOTween.To(() => displaySlot.color, c => displaySlot.color = c, Color.clear, 1.0f);

               // The tool's armature plays the animation at animIndex, which is 1 on the first
               // tap, and goes back to animation 0 when it ends.
               arm.PlayAnimationByIndex(animIndex, () =>
               {
                   arm.PlayAnimationByIndex(0);
                   if (animIndex == 1)
                   {
                       // If targets remain, the tool can be dragged to the next one. If none
                       // remain, the step completes only when the tool's return tween ends, and
                       // isPlayed is cleared there so the "Vo/26" line can play on a later drag
                       // start.
                       if (tool.targetColliderCount != 0)
                       {
                           tool.SetDragEnable(true);
                       }
                       else
                       {
                           tool.drager.OnTweenOverAction += (obj) =>
                           {
                               SetToolDone(tool.gameObject);
                               SetPlaySoundEffect();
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

               }, 0);

           });
            //---位移
            tool.transform.DOMove((Vector2)originPos, 0.3f).OnComplete(() =>
            {
                touchTool.SetTouchEnable(true);
                LevelPageManager.Instance.uiController.ShowHandClickTip(touchTool.transform.position);
            }).SetRelative();

            // The current collider is removed as soon as the sequence is set up, before the tap.
            // The tap callback's targetColliderCount check is therefore made after this removal.
            tool.RemoveCurrentCollider(() =>
            {

            });

        }
        void PlaySoundOnceByPath(string Path)
        {
            // The sound plays only while isPlayed is false, and the flag then stays true until
            // SetPlaySoundEffect clears it.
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
        public void OnDragStartEvent()
        {
            // "Vo/26" plays on the first drag start and then stays silent on later drags until the
            // syringe step finishes and clears the flag.
            PlaySoundOnceByPath("Vo/26");
        }
        #endregion

        #region 工具4行为
        //工具4膜行为
        public void OnTool5Hover(CollisionTriggerTool tool)
        {
            Transform cur = tool.currentCollider.transform;
            cur.Find("Arrow").gameObject.SetActive(false);
            AudioManager.Instance.PlaySoundEffect("blanket");
            // The blanket step needs only one contact, so its collider is removed at once.
            tool.RemoveCurrentCollider(() =>
            {

            });
            // The tool icon fades out over 0.5 seconds while the scene blanket fades in over 0.7
            // seconds, and tools[4] is marked done when the blanket fade ends.
            tool.transform.GetComponent<Image>().DOFade(0, 0.5f);
            blanket.GetComponent<SpriteRenderer>().DOFade(1, 0.7f).OnComplete(() =>
            {
                SetToolDone(tools[4].gameObject);
            });
        }
        #endregion

        #region 工具5行为
        //工具5眼睑行为
        public void OnTool6Hover(CollisionTriggerTool tool)
        {
            Transform cur = tool.currentCollider.transform;
            cur.Find("Arrow").gameObject.SetActive(false);
            SpriteRenderer targetLine = swap.GetComponent<SpriteRenderer>();
            Color showColor = targetLine.color;
            // Each call raises the swap line's alpha by 0.010, and the new alpha is sent as the
            // progress value for this tool's indicator. Starting from 0, it takes about a hundred
            // calls to pass 1 and finish.
            showColor.a += 0.010f;
            targetLine.color = showColor;
            //进度条显示
            Messenger.DispatchEvent<string, float>("event_set_progress_indicator_progress", tool.name, showColor.a);
            if (showColor.a > 1)
            {
                showColor.a = 1f;
                tool.drager.BackPosition();
                LevelPageManager.Instance.quanpingsmallParticle.transform.position = cur.position;
                LevelPageManager.Instance.quanpingsmallParticle.Play();

                AudioManager.Instance.PlaySoundEffect("UI/shiny");
                // The character grows to scale 2 for the close-up, and OnTool9Hover later sets it
                // back to one.
                mainArmature.transform.DOScale(2, 1);
                SetToolDone(tools[5].gameObject);
                // After 1.5 seconds, the character, its Blanket and its Swap fade to clear while
                // the eyelid background fades to white. This switches the view to the eyelid scene
                // used by the next steps.
                StartCoroutine(DelayCallBack(1.5f, () =>
                {
                    //清除黑布
                    Color tempColor = eyeLid.Find("Background").GetComponent<SpriteRenderer>().color;
                    DOTween.To(() => mainArmature.color, c => mainArmature.color = c, Color.clear, 1.0f);
                    DOTween.To(() => mainArmature.transform.Find("Blanket").GetComponent<SpriteRenderer>().color, c => mainArmature.transform.Find("Blanket").GetComponent<SpriteRenderer>().color = c,
                    Color.clear, 1.0f);
                    DOTween.To(() => mainArmature.transform.Find("Swap").GetComponent<SpriteRenderer>().color, c => mainArmature.transform.Find("Swap").GetComponent<SpriteRenderer>().color = c,
                    Color.clear, 1.0f);
                    DOTween.To(() => eyeLid.Find("Background").GetComponent<SpriteRenderer>().color, c => eyeLid.Find("Background").GetComponent<SpriteRenderer>().color = c,
                   Color.white, 1.0f);

                }));
            }
        }

        #endregion

        #region 工具6行为
        //工具6画线行为
        public void OnTool7Hover(CollisionTriggerTool tool)
        {
            var target = tool.currentCollider.transform;
            // The sprite to reveal is the second child of the hit collider's parent.
            var targetParent = target.parent.GetChild(1);
            target.Find("Arrow").gameObject.SetActive(false);
            tool.RemoveCurrentCollider(() =>
            {

            });
            AudioManager.Instance.PlaySoundEffect("marker_paint");
            targetParent.GetComponent<SpriteRenderer>().DOFade(1, 0.5f).OnComplete(() =>
            {
                // lineNum rises once per finished fade, and the sixth ends the step. It also sets
                // HandTipPos, which OnTool8Hover uses, so this step must finish before the scar
                // step completes.
                lineNum++;
                if (lineNum >= 6)
                {
                    HandTipPos = line.Find("mark_line3").GetChild(0);
                    LevelPageManager.Instance.quanpingsmallParticle.transform.position = HandTipPos.position;
                    LevelPageManager.Instance.quanpingsmallParticle.Play();
                    AudioManager.Instance.PlaySoundEffect("UI/shiny");
                    tool.drager.BackPosition();
                    // Showing scar makes the scar targets available for the next step.
                    scar.gameObject.SetActive(true);
                    SetToolDone(tools[6].gameObject);
                }
            });
        }
        #endregion

        #region 工具7行为
        //工具7镊子行为
        public void OnTool8Hover(CollisionTriggerTool tool)
        {
            Transform cur = tool.currentCollider.transform;
            var targetParent = cur.parent.GetChild(1);
            cur.Find("Arrow").gameObject.SetActive(false);
            tool.RemoveCurrentCollider(() =>
            {

            });
            targetParent.GetComponent<SpriteRenderer>().DOFade(1, 0.5f).OnComplete(() =>
            {
                // Four revealed scar sprites end the step. The particle is placed at HandTipPos,
                // which OnTool7Hover set.
                scarNum++;
                if (scarNum >= 4)
                {
                    LevelPageManager.Instance.quanpingsmallParticle.transform.position = HandTipPos.position;
                    LevelPageManager.Instance.quanpingsmallParticle.Play();
                    AudioManager.Instance.PlaySoundEffect("UI/shiny");
                    tool.drager.BackPosition();
                    SetToolDone(tools[7].gameObject);
                }
            });
        }
        #endregion

        #region 工具8行为
        //工具8弯针行为
        public void OnTool9Hover(CollisionTriggerTool tool)
        {
            //不可拖动
            tool.SetDragEnable(false);
            var currentTarget = tool.currentCollider.transform;
            //移除箭头
            currentTarget.Find("Arrow").gameObject.SetActive(false);

            Armature anim = tool.GetComponentInChildren<Armature>();
            // isPlaying is shared with the scalpel step, which clears it when that step ends; here
            // it keeps the block layer, sound and stitching sequence from starting on repeat hovers.
            if (!isPlaying)
            {
                // The block layer stays up through the whole stitching sequence and is removed
                // with BlockLayer.Remove(0) after the chart has slid in.
                BlockLayer.Show("BlockLayer2");
                AudioManager.Instance.PlaySoundEffect("rub", 1f, 1.3f);
            }
            else
            {
                return;
            }
            isPlaying = true;
            //	医生缝眼动画

            StartCoroutine(DelayCallBack(3.5f, () =>
            {
                //云丝隐藏
                foreach (Transform item in line)
                {
                    item.GetChild(0).GetComponent<SpriteRenderer>().DOFade(0, 0.8f);
                }
                foreach (Transform item in scar)
                {
                    item.GetChild(0).GetComponent<SpriteRenderer>().DOFade(0, 0.8f);
                }
                container.Find("eyelid_surgery/slots/eye_lid/eye_lid").GetComponent<SpriteRenderer>().DOFade(1, 0.8f).OnComplete(() =>
                {
                    LevelPageManager.Instance.quanpingsmallParticle.transform.position = currentTarget.position;
                    LevelPageManager.Instance.quanpingsmallParticle.Play();
                    AudioManager.Instance.PlaySoundEffect("UI/shiny");
                    tool.drager.BackPosition();
                    SetToolDone(tools[8].gameObject);
                    //隐藏物体
                    swap.gameObject.SetActive(false);
                    blanket.gameObject.SetActive(false);
                    // This resets the scale and position changed by PlayJoyStick and OnTool6Hover,
                    // and the color tween below undoes the fade to clear from OnTool6Hover.
                    mainArmature.transform.localScale = Vector3.one;
                    mainArmature.transform.localPosition = Vector3.zero;

                    mainArmature.PlayAnimation("5standby_4", 0.5f);
                    DOTween.To(() => mainArmature.color, c => mainArmature.color = c, Color.white, 1.0f);
                    DOTween.To(() => eyeLid.Find("Background").GetComponent<SpriteRenderer>().color, c => eyeLid.Find("Background").GetComponent<SpriteRenderer>().color = c,
                    Color.clear, 1.0f);


                    StartCoroutine(DelayCallBack(1.5f, () =>
                    {
                        // The pointer and the chart slide to x = 0 together. After that the
                        // pointer moves to the first chart position, child 0 of Positions, which
                        // matches curCheckNum 0.
                        pointer.transform.DOMoveX(0, 1.5f);
                        alphabet.transform.DOMoveX(0, 1.5f).OnComplete(() =>
                        {
                            BlockLayer.Remove(0);
                            pointer.transform.DOMove(pointerTargetPos.GetChild(0).position, 1f);

                        });
                    }));
                });
            }));
            // The tool's stitching animation starts at once, alongside the 3.5 second delay above.
            anim.PlayAnimation("2animation", () =>
            {
            }, 0.5f);
        }
        #endregion

        #region 工具9行为 1 2 3 4 5
        //工具9视力表选择
        public void ClickButtonEvent(int buttonIndex)
        {
            // The click sound plays even while clicks are blocked during a pointer move.
            AudioManager.Instance.PlaySoundEffect("button");
            if (!couldClick)
            {
                return;
            }
            // buttonIndexs holds the correct button for each chart row. With curCheckNum 0 the
            // right answer is button 1, then 0, 1, 0 and 2 for the later rows.
            if (buttonIndex.Equals(buttonIndexs[curCheckNum]))
            {
                LevelPageManager.Instance.quanpingsmallParticle.transform.position = buttons[buttonIndex].position;
                LevelPageManager.Instance.quanpingsmallParticle.Play();
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
                // buttonTextIndexs has 5 entries, so rows 0 to 3 move on to the next row and row 4
                // ends the quiz. For example, a correct click at row 0 sets curCheckNum to 1 and
                // sends the pointer to Positions child 1.
                if (curCheckNum < buttonTextIndexs.Length - 1)
                {
                    couldClick = false;
                    curCheckNum++;
                    targetPos = pointerTargetPos.GetChild(curCheckNum);
                    PointerMove();
                    //1秒后替换文字
                }
                else
                {
                    //关闭弹出弹窗
                    couldClick = false;

                    StartCoroutine(DelayCallBack(1f, () =>
                    {
                        alphabet.transform.DOMoveX(10, 1).OnComplete(() =>
                        {
                            mainArmature.PlayAnimation("5happy", 0.5f);
                            OnGameDone();

                        });
                    }));
                }
            }
            else
            {
                // A wrong answer shakes the chart and the pressed button for 0.5 seconds, and
                // clicks stay enabled.
                chart.DOShakePosition(0.5f, 0.04f, 10, 30f);
                buttons[buttonIndex].DOShakePosition(0.5f, 0.04f, 10, 30f);
            }
        }

        private void PointerMove()
        {
            // The button texts change only after the pointer arrives, and RefreshButtonText turns
            // clicks back on.
            pointer.transform.DOMove(targetPos.position, 1).OnComplete(() =>
            {
                RefreshButtonText();
            });
        }
        //刷新按钮文字
        private void RefreshButtonText()
        {
            // For each of the three buttons, the child shown for the previous row is hidden and
            // the one for the new row is shown. Going from row 0 to row 1, texts[0] hides child 2
            // and shows child 6, texts[1] hides 4 and shows 5, and texts[2] hides 1 and shows 3.
            for (int i = 0; i < 3; i++)
            {
                texts[i].GetChild(buttonDatas[curCheckNum - 1, i]).gameObject.SetActive(false);
                texts[i].GetChild(buttonDatas[curCheckNum, i]).gameObject.SetActive(true);
            }
            couldClick = true;
        }
        #endregion
        #endregion
        //设置工具完成
        private void SetToolDone(GameObject t)
        {
            //防止音效播放完。
            int index = Random.Range(0, 2);
            // Random.Range with int bounds excludes the upper bound, so index is 0 or 1 and the
            // extra random sound plays about half the time.
            if (index == 0)
                LevelPageManager.Instance.PlayRandomSoundImmediately();
            CollisionTriggerTool tool = t.GetComponent<CollisionTriggerTool>();
            if (tool)
            {
                tool.SetDragEnable(false);
            }
            Image img = t.GetComponent<Image>();
            if (img)
            {
                // Raycasts are off for 0.2 seconds so the finished tool can't be grabbed before it
                // is marked complete.
                img.raycastTarget = false;
            }
            StartCoroutine(DelayCallBack(0.2f, () =>
            {

                // SendMessage calls a method named OnComplete on the tool's components, which is
                // expected to set the Complete flag counted below.
                t.SendMessage("OnComplete");
                if (img)
                {
                    img.raycastTarget = true;
                }
                int completeCount = 0;
                foreach (var item in tools)
                {
                    if (item.Complete)
                        completeCount++;
                }
                // A next plate is shown at 3, 6 and 9 completed tools.
                if (completeCount % 3 == 0)
                {
                    //匹配某个删除进度条响应事件
                    LevelPageManager.Instance.uiController.ShowNextPlate();
                }
                if (tools.Count == completeCount)
                { }
                else
                {
                    // In ordered mode, the tool at the index equal to the number completed is
                    // enabled. With two done, tools[2] becomes usable, so the list order must
                    // match the step order.
                    if (useToolInOrder)
                    {
                        tools[completeCount].SetTouchEnable(true);
                    }
                }



            }));
        }

        //开始显示开始剧情
        public void ShowStory(System.Action callBack)
        {
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
            startStory.StartStory();
            // The end handler is added after StartStory is called. It shows the play area, enables
            // only the first tool with a small in-place jump, and then calls callBack, which must
            // not be null.
            startStory.OnStoryEnd += () =>
            {
                Bottom_Anchor.SetActive(true);
                container.gameObject.SetActive(true);
                tools[0].touchEnable = true;
                tools[0].transform.DOJump(tools[0].transform.position, 0.3f, 2, 0.8f);
                callBack();
                mainArmature.PlayAnimation("1standby");
                startArmature.transform.localScale = Vector3.one;
            };
        }

        //开始显示结束剧情
        IEnumerator StartFinishStory()
        {
            // The plate is hidden, and the finish story is enabled and scaled up 1 second later
            // before it starts.
            LevelPageManager.Instance.uiController.HidePlate();
            yield return new WaitForSeconds(1);

            finishStory.enabled = true;
            finishStory.transform.localScale = Vector3.one;
            finishStory.StartStory();
        }

        //游戏完成
        public void OnGameDone()
        {
            // Called after the last chart answer, once the chart has slid away.
            LevelPageManager.Instance.SetLevelComplete();
        }

        //抽屉工具
        [Header("是否按顺序使用工具")]
        public bool useToolInOrder;
        #region 要销毁或者隐藏的GameObject
        [Space]
        public Transform container;

        [Space]
        public LevelStartStory startStory;
        public LevelFinishStory finishStory;

        [Space]
        public List<UIToolCompleteCheck> tools = new List<UIToolCompleteCheck>();
        //角色Armature
        [Space]
        public Armature mainArmature;
        #endregion

        #region 要修改颜色的物体
        public SpriteRenderer blackMask;
        public Transform bg;
        public Armature startArmature;
        #endregion
        #region 拉链里新增加的内容
        public GameObject Bottom_Anchor;
        #endregion
        /// <summary>
        /// Set when the line step finishes and read by the scar step for its particle position.
        /// </summary>
        Transform HandTipPos;
        //	当前选择的工具
        private CollisionTriggerTool mCurTool;

        //ui组件
        private Transform blanket, swap, eyeLid, line, scar, alphabet, text1, text2, text3, button1, button2, button3,
            pointer, pointerTargetPos, chart, joyStick, ClipTargetPos, clip;
        //工具图标
        private Sprite mIceSprite;
        private Slot bloodShot;
        /// <summary>
        /// Counts blood-shot targets cleared by OnTool3Hover, and two end that step.
        /// </summary>
        private int actionNum = 0;
        /// <summary>
        /// Set only by OnScalpelConfirmed, and it switches OnTool2Hover from opening the choice bar
        /// to fading.
        /// </summary>
        private bool isChoosed = false;
        private bool isPlayed = false;
        private int lineNum;
        private int scarNum;
        /// <summary>
        /// Shared by the scalpel and stitching steps, as described at their uses.
        /// </summary>
        private bool isPlaying = false;
        private bool couldClick = true;
        private int[] buttonIndexs = { 1, 0, 1, 0, 2 };
        /// <summary>
        /// Only its length, 5, is read in this class, and it sets the number of chart rows.
        /// </summary>
        private int[] buttonTextIndexs = { 4, 6, 2, 3, 0 };
        private Transform[] texts = new Transform[3];
        private Transform[] buttons = new Transform[3];
        /// <summary>
        /// Row r, column i is the child index of texts[i] that is visible while the chart is on row
        /// r. Each row needs three entries that are valid child indexes.
        /// </summary>
        private int[,] buttonDatas = { { 2, 4, 1 }, { 6, 5, 3 }, { 4, 2, 6 }, { 3, 0, 4 }, { 1, 5, 0 } };
        private Transform targetPos;
        private int curCheckNum;

        /// <summary>
        /// All these paths must exist under container. The texts and buttons arrays built here
        /// replace the empty arrays from the field initializers.
        /// </summary>
        private void Awake()
        {
            blanket = container.Find("lisa/Blanket");
            swap = container.Find("lisa/Swap");
            eyeLid = container.Find("eyelid_surgery");
            line = container.Find("eyelid_surgery/slots/line");
            scar = container.Find("eyelid_surgery/slots/scar");
            alphabet = container.Find("alphabet");
            chart = container.Find("alphabet/slots/alphabet/alphabet");
            text1 = container.Find("alphabet/slots/buttonText1");
            text2 = container.Find("alphabet/slots/buttonText2");
            text3 = container.Find("alphabet/slots/buttonText3");
            button1 = container.Find("alphabet/slots/button/button");
            button2 = container.Find("alphabet/slots/button2/button");
            button3 = container.Find("alphabet/slots/button3/button");
            texts = new Transform[3] { text1, text2, text3 };
            buttons = new Transform[3] { button1, button2, button3 };
            pointer = container.Find("alphabet/slots/pointer/pointer");
            pointerTargetPos = container.Find("alphabet/Positions");

        }

        #region Private

        void Start()
        {
            // Unity runs Start after Awake, so the tools list is filled before any handler can
            // index into it.
            foreach (Transform item in LevelPageManager.Instance.uiController.bottomPlatesParent)
            {
                var toolChecks = item.GetComponentsInChildren<UIToolCompleteCheck>();
                foreach (var tool in toolChecks)
                {
                    tools.Add(tool);
                }
            }
        }

        protected override void PreLoadComplete()
        {
            base.PreLoadComplete();
        }
        #endregion
        #region 镜头运动
        //放大身体
        public void ZoomInBody()
        {
            // The container zooms in to 1.5 times its size with a shift toward the body over 0.4
            // seconds, and ZoomOut undoes it.
            container.DOScale(1.5f, 0.4f).SetEase(Ease.OutQuart);
            container.DOLocalMove(new Vector3(-0.31f, 2.64f, 0), 0.4f).SetEase(Ease.OutQuart);
        }
        //放大脸
        public void ZoomInHead(System.Action callBack = null)
        {
            // The container zooms to 1.8 times its size toward the face, and the optional callback
            // runs once the move ends.
            container.DOScale(1.8f, 0.4f).SetEase(Ease.OutQuart);
            container.DOLocalMove(new Vector3(-0.5f, -2.6f, 0), 0.4f).SetEase(Ease.OutQuart).OnComplete(() =>
           {
               if (callBack != null)
               {
                   callBack();
               }
           });
        }
        //还原镜头
        public void ZoomOut(System.Action callBack = null)
        {
            // The container returns to scale 1 and local position zero, the values the zoom
            // methods start from.
            container.DOScale(1f, 0.4f).SetEase(Ease.OutQuart);
            container.DOLocalMove(Vector3.zero, 0.4f).SetEase(Ease.OutQuart).OnComplete(() =>
            {
                if (callBack != null)
                {
                    callBack();
                }
            });
        }
        #endregion

        #region  表演
        //显示角色，开场表演
        private void ShowMainArmature()
        {
            // The scene starts zoomed to 1.8, rotated 90 degrees and masked black. The character
            // starts at 1.5 times its size and 1.4 units higher, and the relative move below
            // brings it back down by 1.4 over 3 seconds.
            bg.localScale = Vector3.one * 2;
            mainArmature.transform.localScale = Vector3.one * 1.5f;
            mainArmature.transform.localPosition += new Vector3(0, 1.4f, 0);
            container.localScale = Vector3.one * 1.8f;
            container.eulerAngles = new Vector3(0, 0, 90);
            //设置角色
            blackMask.color = Color.black;
            mainArmature.transform.DOScale(Vector3.one, 2f).SetDelay(1f);
            mainArmature.transform.DOLocalMoveY(-1.4f, 3f).SetRelative();
            bg.DOScale(Vector3.one, 2f).SetDelay(1f);
            container.DORotate(Vector3.zero, 3f).SetEase(Ease.InOutQuad);
            // The container first grows to 2 over 1.5 seconds and then settles to 1 over another
            // 1.5 seconds, which matches the 3 second rotation back to upright.
            container.DOScale(Vector3.one * 2, 1.5f).OnComplete(() =>
            {
                container.DOScale(Vector3.one, 1.5f).SetEase(Ease.InOutQuad);
            });
            //设置背后
            blackMask.DOFade(0, 2f);
            AudioManager.Instance.PlaySoundEffect("Vo/46", 1f, 1f);
        }

        #endregion
    }
}
