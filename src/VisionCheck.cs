/*
 * Runs a three-tap alignment exercise: tags sweep back and forth, and a tap counts only when the
 * active tag sits within 0.09 units of its target. Update recomputes that distance every frame for
 * the current stage, while OnClickTapEvent advances tapNum and dispatches to Step1, Step2 or
 * Step3. Each step freezes the aligned tag and starts the next movement. couldClick blocks a
 * second counted tap until a step reopens it, and the hit flags stop each step from running twice.
 * After the third hit the object slides out and EyeNumCheck is dispatched.
 */
using System.Collections;
using System;
using DG.Tweening;
using Level4;
using UnityEngine;
using Bone2D;
using UnityEngine.UI;

public class VisionCheck : MonoBehaviour
{
    private Armature toolArm;
    private Transform tag1;
    private Transform tag2;
    private Transform target1;
    private Transform target2;
    private Transform TAP;
    private Transform TAP2;
    private int tapNum = 0;
    /// <summary>
    /// Starts at 10 so no tap can count before Update has measured a real distance.
    /// </summary>
    private float dis = 10;
    private Color c = new Color(1, 1, 1, 1);
    /// <summary>
    /// Cleared after each counted tap; Step1 and MoveVertical set it again, while Step3 leaves it
    /// cleared.
    /// </summary>
    private bool couldClick = true;
    bool hit1 = false, hit2 = false, hit3 = false;

    void Start()
    {
        toolArm = transform.Find("vision_corrector").GetComponent<Armature>();
        tag1 = transform.Find("vision_corrector/slots/tag1/tag1");
        tag2 = transform.Find("vision_corrector/slots/tag2/tag2");
        target1 = transform.Find("vision_corrector/slots/move_line/tag1Target");
        target2 = transform.Find("vision_corrector/slots/move_line/tag2Target");
        TAP = transform.Find("vision_corrector/slots/TAP/TAP");
        TAP2 = transform.Find("vision_corrector/slots/TAP2/TAP2");
        StartCoroutine(GameStart());
    }

    void Update()
    {
        // Stages 0 and 1 compare the x positions of tag1 and tag2 with their targets, and stage 2
        // compares only tag1's y; from stage 3 on, dis keeps its last value.
        switch (tapNum)
        {
            case 0:
                dis = Math.Abs(tag1.position.x - target1.position.x);
                break;
            case 1:
                dis = Math.Abs(tag2.position.x - target2.position.x);
                break;
            case 2:
                dis = Math.Abs(tag1.position.y - target1.position.y);
                break;
            default:
                break;
        }
    }

    public void OnClickTapEvent()
    {
        LevelPageManager.Instance.uiController.HideHandClickTip();
        AudioManager.Instance.PlaySoundEffect("choose");

        // Example: tag1 at x 0.05 with target1 at x 0 gives dis 0.05, so tapNum goes from 0 to 1
        // and Step1 runs; at x 0.2 the tap only plays the sound.
        if (couldClick && dis <= 0.09f)
        {
            tapNum++;
            couldClick = false;
        }

        // The switch runs on every tap even when nothing counted, so a miss at tapNum 1 calls
        // Step1 again; the hit flags turn such repeats into no-ops.
        switch (tapNum)
        {
            case 1:
                Step1();
                break;
            case 2:
                Step2();
                break;
            case 3:
                Step3();
                break;
            default:
                break;
        }
    }

    //游戏开始
    IEnumerator GameStart()
    {
        // The object slides in, the two TAP buttons pop in, and then the hand tip points at the
        // TAP slot; tag1 starts moving only after the 4-second wait.
        transform.DOMoveX(-0.1f, 1.2f).SetEase(Ease.OutBack).OnComplete(() =>
         {
             TAP2.DOScale(Vector3.one * 0.01f, 0.7f).SetEase(Ease.OutBack);
             TAP.DOScale(Vector3.one * 0.01f, 0.7f).SetEase(Ease.OutBack).OnComplete(() =>
             {
                 LevelPageManager.Instance.uiController.ShowHandClickTip(transform.Find("vision_corrector/slots/TAP").position);
             });
         });
        yield return new WaitForSeconds(4f);
       
        // A 200-loop yoyo sweeps tag1 between its start and world x 0, 3 seconds per pass, until a
        // hit kills it.
        tag1.DOMoveX(0f, 3f).SetLoops(200, LoopType.Yoyo);
    }

    void Step1()
    {
        if (hit1) return;
        hit1 = true;
        PlayParticle(tag1);
        // Killing the tween leaves tag1 where it was when the tap counted.
        tag1.DOKill();
        couldClick = true;
        tag2.DOMoveX(0f, 3).SetLoops(200, LoopType.Yoyo);
    }
    void Step2()
    {
        if (hit2) return;
        hit2 = true;
        PlayParticle(tag2);
        tag2.DOKill();
        MoveVertical();
    }
    void Step3()
    {
        if (hit3) return;
        hit3 = true;
        PlayParticle(tag1);
        PlayParticle(tag2);
        tag1.DOKill();
        tag2.DOKill();
        StartCoroutine(OnGameDone());
    }

    //两个镜片边回原位边变颜色再闪烁
    void MoveVertical()
    {
        // Both slot colours fade to clear together; the follow-up chain hangs off tag2's fade,
        // which has the same 0.5 second duration.
        DOTween.To(() => tag1.parent.GetComponent<Slot>().color, c => tag1.parent.GetComponent<Slot>().color = c,
                Color.clear, 0.5f);
        DOTween.To(() => tag2.parent.GetComponent<Slot>().color, c => tag2.parent.GetComponent<Slot>().color = c, Color.clear,
                0.5f).OnComplete(() =>
            {
                // While invisible, both tags jump back to local (0.74, 0, 0) and clicks reopen;
                // they then fade back to white and start a vertical yoyo toward world y 0.2.
                tag1.localPosition = new Vector3(0.74f, 0, 0);
                tag2.localPosition = new Vector3(0.74f, 0, 0);
                couldClick = true;

                DOTween.To(() => tag1.parent.GetComponent<Slot>().color, c => tag1.parent.GetComponent<Slot>().color = c
                       , Color.white, 1f);
                DOTween.To(() => tag2.parent.GetComponent<Slot>().color, c => tag2.parent.GetComponent<Slot>().color = c
                       , Color.white, 1f).OnComplete(() =>
                   {
                       tag1.DOMoveY(0.2f, 3f).SetLoops(200, LoopType.Yoyo);
                       tag2.DOMoveY(0.2f, 3f).SetLoops(200, LoopType.Yoyo);

                   });
            });
    }

    /// <summary>
    /// The shared full-screen particle is moved to the given tag before playing, so in Step3 it
    /// ends at tag2.
    /// </summary>
    void PlayParticle(Transform t)
    {
        LevelPageManager.Instance.quanpingsmallParticle.transform.position = t.position;
        LevelPageManager.Instance.quanpingsmallParticle.Play();
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
    }

    /// <summary>
    /// Same exit as the lens stage: random sound, a 1.5 second wait, a slide to world x -5, then
    /// EyeNumCheck is dispatched.
    /// </summary>
    IEnumerator OnGameDone()
    {
        LevelPageManager.Instance.PlayRandomSoundImmediately();
        yield return new WaitForSeconds(1.5f);
        transform.DOMoveX(-5f,1f).SetEase(Ease.InBack).OnComplete(() =>
        {
            Messenger.DispatchEvent("EyeNumCheck");
        });
    }
}
