/*
 * Runs a three-round picking game. A panel slides in showing one of three frames, the player taps
 * the answer button at the matching position, and once all three frames are answered the panel
 * shrinks away. Awake parks both panels off-screen, StartGame slides them in and draws the first
 * round, and each correct tap chains two scale tweens into OnAnswerRight, which draws the next
 * round or dismisses. _currentAnswer doubles as an input lock, holding -1 while panels move so
 * that taps are ignored until a slide-in finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;

public class ColorBlindCheck : MonoBehaviour
{
    ParticleSystem doneParticle;

    public event System.Action OnGameDone;

    RectTransform _bg;
    RectTransform _answerParent;

    DisplaySpriteFrames _questionDisplay;

    /// <summary>
    /// Question indices not yet asked; each round removes one at random, so the three entries give
    /// exactly three rounds.
    /// </summary>
    List<int> _orders = new List<int>() { 0, 1, 2 };

    int _currentAnswer = -1;

    bool _isFirstShow = true;

    void Awake()
    {
        _bg = transform.Find("BG").GetComponent<RectTransform>();
        _answerParent = transform.Find("A").GetComponent<RectTransform>();
        _questionDisplay = _bg.GetComponentInChildren<DisplaySpriteFrames>();

        foreach (Transform t in _answerParent)
        {
            // GetIndexInParent is evaluated at click time and compared with the shown frame index,
            // so the child order under A must match the frames of _questionDisplay.
            t.GetComponent<Button>().onClick.AddListener(() => OnClickAnswer(t.gameObject.GetIndexInParent()));
        }

        // These offsets put both panels off-screen; the relative tweens in ShowAnswers(true) and
        // ChangeQestion move by the same 768 and 440 to bring them back.
        _bg.anchoredPosition += new Vector2(768, 0);
        _answerParent.anchoredPosition -= new Vector2(0, 440);

        doneParticle = GetComponentInChildren<ParticleSystem>();
    }

    // Use this for initialization
    void Start()
    {
    }

    void ShowAnswers(bool show)
    {
        if (show)
            _answerParent.DOAnchorPosY(440, 0.5f).SetEase(Ease.OutBack).SetRelative();
        else
            _answerParent.DOAnchorPosY(-440, 0.5f).SetEase(Ease.InBack).SetRelative();
    }

    public void StartGame()
    {
        ShowAnswers(true);
        ChangeQestion();
    }

    void ChangeQestion()
    {
        int index = Random.Range(0, _orders.Count);
        int answer = _orders[index];

        _orders.RemoveAt(index);

        if (_isFirstShow)
        {
            _isFirstShow = false;
            _bg.DOAnchorPosX(-768, 0.5f).SetEase(Ease.OutBack).SetRelative().OnComplete(() =>
            {
                _currentAnswer = answer;
            });

            // On the first round the panel is still off-screen from Awake, so the frame can be set
            // at once instead of after a slide-out.
            _questionDisplay.displayIndex = answer;
        }
        else
        {
            // 出去
            _bg.DOAnchorPosX(768, 0.5f).SetEase(Ease.InBack).SetRelative().OnComplete(() =>
            {
                // 回来
                _bg.DOAnchorPosX(-768, 0.5f).SetEase(Ease.OutBack).SetRelative().OnComplete(() =>
                {
                    _currentAnswer = answer;
                });

                _questionDisplay.displayIndex = answer;
            });
        }
    }

    void OnClickAnswer(int ans)
    {
        if (_currentAnswer == -1)
            return;

        if (_currentAnswer == ans)
        {
            // Locking before the bounce tweens means a second tap during the bounce is ignored
            // rather than scoring again.
            _currentAnswer = -1;

            _bg.DOScale(Vector3.one * 1.1f, 0.2f).OnComplete(() =>
            {
                _bg.DOScale(Vector3.one, 0.2f).OnComplete(() =>
                {
                    OnAnswerRight();
                });
            });
        }
        else
        {
            _bg.DOShakePosition(0.2f, new Vector3(50, 10, 0)).OnComplete(() =>
            {
                OnAnswerWrong();
            });
        }
    }

    void OnAnswerRight()
    {
        doneParticle.Play();
        AudioManager.Instance.PlaySoundEffect("UI/shiny");

        if (_orders.Count == 0)
        {
            Dismiss();
        }
        else
        {
            ChangeQestion();
        }
    }

    void OnAnswerWrong()
    {
    }

    public void Dismiss()
    {
        ShowAnswers(false);

        // The 0.2-second delay lets the answer row start sliding down first; OnGameDone is raised
        // before Destroy, so listeners run while this object still exists.
        _bg.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InBack).SetDelay(0.2f).OnComplete(() =>
        {
            if (OnGameDone != null)
                OnGameDone();

            Destroy(gameObject);
        });
    }
}
