/*
 * Runs three eye checks one after another: color-blind, then color, then visual acuity. Each step
 * plays a voice clip, subscribes to that check's completion event, activates its object and starts
 * it. Each completion handler plays a random sound from the level page manager and starts the next
 * step. After the last check, the popup's background Image fades out over 0.5 s, then the popup
 * raises its own OnGameDone and destroys itself. Start calls Show, so the sequence begins when the
 * component starts.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class EyeCheckPopup : MonoBehaviour
{
    public ColorBlindCheck eyeColorBlindCheck;

    public ColorCheck eyeColorCheck;

    public VisualAcuityCheck eyeVisualAcuityCheck;

    public event Action OnGameDone;

    private void Start()
    {
        Show();
    }

    public void Show()
    {
        StartColorBlindCheck();
    }

    private void StartColorBlindCheck()
    {
        AudioManager.Instance.PlaySoundEffect("Vo/67", 1f, 1f);
        // The handler is attached before StartGame, so a check that finishes at once still
        // advances the sequence.
        eyeColorBlindCheck.OnGameDone += EyeColorBlindCheck_OnGameDone;
        eyeColorBlindCheck.gameObject.SetActive(true);
        eyeColorBlindCheck.StartGame();
    }

    private void EyeColorBlindCheck_OnGameDone()
    {
        Level3.LevelPageManager.Instance.PlayRandomSoundImmediately();
        StartColorCheck();
    }


    private void StartColorCheck()
    {
        AudioManager.Instance.PlaySoundEffect("Vo/68", 1f, 1f);
        eyeColorCheck.OnGameDone += EyeColorCheck_OnGameDone;
        eyeColorCheck.gameObject.SetActive(true);
        eyeColorCheck.StartGame();
    }

    private void EyeColorCheck_OnGameDone()
    {
        Level3.LevelPageManager.Instance.PlayRandomSoundImmediately();
        StartVisualAcuityCheck();
    }

    private void StartVisualAcuityCheck()
    {
        AudioManager.Instance.PlaySoundEffect("Vo/69", 1f, 1f);
        eyeVisualAcuityCheck.OnGameDone += EyeVisualAcuityCheck_OnGameDone;
        eyeVisualAcuityCheck.gameObject.SetActive(true);
        eyeVisualAcuityCheck.StartGame();
    }

    private void EyeVisualAcuityCheck_OnGameDone()
    {
        Level3.LevelPageManager.Instance.PlayRandomSoundImmediately();
        // Needs an Image on this same GameObject; that background is what fades.
        Image bgImage = GetComponent<Image>();
        // Listeners are notified only after the fade, and before the popup is destroyed.
        bgImage.DOFade(0, 0.5f).OnComplete(() => {
            if (OnGameDone != null) {
                OnGameDone();
            }
            DestroyObject(gameObject);
        });
    }
}
