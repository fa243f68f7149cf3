/*
 * Runs a two-round lens matching exercise. After an intro slide, each lens dropped on a slot is
 * checked against that slot's EyeLensCheck index; a match unblurs and flashes the chart, and the
 * second match ends the stage. OnLensDragStartEvent must run before OnDragLensEvent, because it
 * stores curLens, which the drop handler reads at once. OnLensDragEndEvent then restores the
 * dropped tool's scale and clears isPlaying. checkNum counts matches and drives both the hand-tip
 * target and the chart's move to the second side.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Level4;
using UnityEngine;
using UnityEngine.UI;

public class LensCheckStart : MonoBehaviour
{
    /// <summary>
    /// Blur material put back on the chart image for the second round; each match clears it so the
    /// chart shows sharp.
    /// </summary>
    public Material blur;

    EyeLensCheck targetLens;
    EyeLensCheck curLens;
    int checkNum;//做镜片的组的次数标记
    private Transform chart;
    private Transform buttons;
    private Transform lensLeft;
    private Transform lensRight;
    private CollisionTriggerTool mTool;

    /// <summary>
    /// Set on each drop and cleared on drag end, so the choose sound plays only for the first drop
    /// of a drag.
    /// </summary>
    private bool isPlaying = false;

    void Start()
    {
        buttons = transform.Find("lensButtons");
        chart = transform.Find("chart");
        lensLeft = transform.Find("lens_corrector/slots/LensLeft");
        lensRight = transform.Find("lens_corrector/slots/LensRight");
        // Chained intro: the first child slides in over 2 seconds, then the chart, then the button
        // row, each starting only when the previous tween completes.
        transform.GetChild(0).DOLocalMove(new Vector3(-17, 83, 0), 2).SetEase(Ease.OutBack).OnComplete(() =>
         {
             chart.DOLocalMove(new Vector3(156, 0, 0), 1).OnComplete(() =>
             {
                 buttons.DOLocalMove(new Vector3(-268, 390, 0), 1);
             });
         });
    }

    /// <summary>
    /// Handles a lens dropped on a slot collider; the slot object is the collider's parent and
    /// carries the EyeLensCheck holding the correct index.
    /// </summary>
    public void OnDragLensEvent(CollisionTriggerTool tool)
    {
        if (!isPlaying)
        {
            AudioManager.Instance.PlaySoundEffect("choose");
        }

        isPlaying = true;
        mTool = tool;
        Transform currentTarget = tool.currentCollider.transform;
        targetLens = currentTarget.parent.GetComponent<EyeLensCheck>();
        // Relies on curLens having been set by OnLensDragStartEvent; the slot's child at that
        // index is the glass shown for this drop.
        Transform curGlass = currentTarget.parent.GetChild((int)curLens.CurLensIndex);
        LevelPageManager.Instance.uiController.HideHandClickTip();

        tool.transform.DOScale(Vector3.zero, 0.2f);
        tool.drager.BackPosition();
        // Every child except the last and the chosen glass is rotated back and shrunk away,
        // leaving only the chosen glass visible.
        for (int i = 0; i < currentTarget.parent.childCount - 1; i++)
        {
            if (i != (int)curLens.CurLensIndex)
            {
                currentTarget.parent.GetChild(i).DOLocalRotate(Vector3.zero, 0.2f);
                currentTarget.parent.GetChild(i).DOScale(Vector3.zero, 1f);
            }
        }

        curGlass.DOScale(Vector3.one * 0.007f, 0.5f).OnComplete(() =>
        {
            AudioManager.Instance.PlaySoundEffect("lense");

            curGlass.transform.DOLocalRotate(new Vector3(0f, 0f, 20), 1f).OnComplete(() =>
            {
                // Match test: the dragged lens index must equal the slot's index; otherwise the
                // chart only shakes and checkNum stays unchanged.
                if (curLens.CurLensIndex.Equals(targetLens.CurLensIndex))
                {
                    ColliderActiveFun();
                    LevelPageManager.Instance.quanpingsmallParticle.transform.position =
                        currentTarget.parent.GetChild(0).position;
                    LevelPageManager.Instance.quanpingsmallParticle.Play();
                    AudioManager.Instance.PlaySoundEffect("UI/shiny");

                    chart.GetComponent<Image>().material = null;
                    chart.GetComponent<Image>().DOFade(1, 1.5f).OnComplete(() =>
                    {
                        chart.GetComponent<Image>().DOFade(0, 1.5f).OnComplete(() =>
                      {
                          // This runs 3 seconds after the match, when checkNum has already been
                          // incremented below: after the first match it reads 1, so the chart and
                          // buttons move across for round two with blur restored; after the second
                          // it reads 2 and nothing moves.
                          if (checkNum == 1)
                          {
                              chart.transform.localPosition = new Vector3(-142, 0, 0);
                              buttons.transform.localPosition = new Vector3(247f, 390, 0);
                              chart.GetComponent<Image>().material = blur;

                              chart.GetComponent<Image>().DOFade(1, 1.5f);
                          }
                      });
                    });

                    // Incremented at once, before the fades finish: 0 to 1 on the first match, 1
                    // to 2 on the second, which starts OnGameDone.
                    checkNum++;
                    if (checkNum >= 2)
                    {
                        StartCoroutine(OnGameDone());
                    }
                }
                else
                {
                    chart.DOShakePosition(0.5f, 10, 50, 90, false, true);
                }
            });
        });
    }

    public void OnLensDragStartEvent(EyeLensCheck eyeLens)
    {
        curLens = eyeLens;
        // The hand tip points at the left slot in round one and the right slot in round two; from
        // checkNum 2 on, no tip is shown.
        if (checkNum == 0)
        {
            LevelPageManager.Instance.uiController.ShowHandClickTip(lensLeft.GetChild(0).position);
        }
        else if (checkNum == 1)
        {
            LevelPageManager.Instance.uiController.ShowHandClickTip(lensRight.GetChild(0).position);
        }
    }

    public void OnLensDragEndEvent()
    {
        // mTool stays null until the first drop, so a drag that ends before any drop has no tool
        // to rescale.
        if (mTool != null)
        {
            mTool.transform.DOScale(Vector3.one, 0.5f);
        }
        
        LevelPageManager.Instance.uiController.HideHandClickTip();

        isPlaying = false;
    }

    /// <summary>
    /// Both branches index child 6, so each is guarded by a count of at least 7: the left child is
    /// moved to world position (100, 100, 0), the right one is activated.
    /// </summary>
    void ColliderActiveFun()
    {
        if (lensLeft.childCount >= 7)
            lensLeft.GetChild(6).position = new Vector3(100, 100, 0);
        if (lensRight.childCount >= 7)
            lensRight.GetChild(6).gameObject.SetActive(true);
    }

    /// <summary>
    /// Shrinks the tool to half scale, then hides it and sets the slot's displayIndex to curLens's
    /// index, activating the slot's seventh child when present.
    /// </summary>
    void LensChange(CollisionTriggerTool tool,Transform currentTarget)
    {
        tool.transform.DOScale(Vector3.one * 0.5f, 0.5f).OnComplete(
         () =>
         {
             tool.transform.localScale = Vector3.zero;
             Bone2D.Slot currentSlot = currentTarget.parent.GetComponent<Bone2D.Slot>();
             currentSlot.displayIndex = (int)curLens.CurLensIndex;//改变显示的镜片球和眼睛框

             if (currentSlot.transform.childCount >= 7)
             {
                 currentSlot.transform.GetChild(6).gameObject.SetActive(true);
             }
         });
    }

    /// <summary>
    /// After one second, enables dragging on every child of the second child; each child needs a
    /// CollisionTriggerTool, since the result of GetComponent is used without a check.
    /// </summary>
    IEnumerator SetLensDragEnable()
    {
        yield return new WaitForSeconds(1f);
        foreach (Transform child in transform.GetChild(1))
        {
            child.GetComponent<CollisionTriggerTool>().SetDragEnable(true);
        }
    }

    /// <summary>
    /// Plays a random sound, waits 1.5 seconds, slides the whole object out to world x -5, and only
    /// then dispatches EyeVisionCheck.
    /// </summary>
    IEnumerator OnGameDone()
    {
        LevelPageManager.Instance.PlayRandomSoundImmediately();
        yield return new WaitForSeconds(1.5f);
        transform.DOMoveX(-5f,1f).SetEase(Ease.InBack).OnComplete(() =>
        {
            Messenger.DispatchEvent("EyeVisionCheck");
        });
    }
}
