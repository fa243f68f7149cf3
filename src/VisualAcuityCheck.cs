/*
 * Runs a tumbling-E sight test. Awake shifts the panel 768 right and the answer buttons 440 down,
 * both off-screen. It wires each answer button to its sibling index and fills _orders with every
 * question index. StartGame raises the answers and picks a random unused E; only the first pick
 * also slides the panel in. Clicking the answer that matches the E's direction pulses the E, plays
 * the particle and turns the E black. Another E is picked until six indices remain unused; then
 * Dismiss shrinks the panel, raises OnGameDone and destroys the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class VisualAcuityCheck : MonoBehaviour
{

    private RectTransform _bg;

    private RectTransform _answerParent;

    private RectTransform _questionParent;

    private ParticleSystem doneParticle;

    /// <summary>
    /// Question child indices not yet shown; each pick removes one, so no E repeats.
    /// </summary>
    private List<int> _orders = new List<int>();

    public event Action OnGameDone;

    private void Awake()
    {
        _bg = transform.Find("BG").GetComponent<RectTransform>();
        _answerParent = _bg.Find("A").GetComponent<RectTransform>();
        foreach (Transform child in _answerParent) {
            child.GetComponent<Button>().onClick.AddListener(() => {
                OnClickAnswer(DisplayGameObjects.GetIndexInParent(child.gameObject));
            });
        }

        _questionParent = _bg.Find("Question").GetComponent<RectTransform>();

        _bg.anchoredPosition += new Vector2(768f, 0);
        _answerParent.anchoredPosition -= new Vector2(0, 440f);

        for (int i = 0; i < _questionParent.childCount; i++) {
            _orders.Add(i);
        }

        doneParticle = GetComponentInChildren<ParticleSystem>();
    }

    private void Start()
    {

    }

    private void ShowAnswers(bool show)
    {
        if (show) {
            _answerParent.DOAnchorPosY(440f, 0.5f).SetEase(Ease.OutBack).SetRelative();
        } else {
            _answerParent.DOAnchorPosY(-440f, 0.5f).SetEase(Ease.InBack).SetRelative();
        }
    }

    public void StartGame()
    {
        ShowAnswers(true);
        ChangeQestion();
    }

    /// <summary>
    /// Only the first question waits for the panel to slide in before its E becomes active.
    /// </summary>
    private bool _isFirstShow = true;

    private void ChangeQestion()
    {
        int newIndex = UnityEngine.Random.Range(0, _orders.Count);
        int childIndex = _orders[newIndex];
        _orders.RemoveAt(newIndex);

        Image img = _questionParent.GetChild(childIndex).GetComponent<Image>();

        Action doAction = () => {
            // The E pulses toward white and back endlessly until OnAnswerRight kills its tweens.
            img.DOColor(Color.white, 0.5f).SetLoops(-1, LoopType.Yoyo);

            // Clicks are accepted only once this is set.
            _currentEImage = img;
        };

        if (_isFirstShow) {
            _isFirstShow = false;
            _bg.DOAnchorPosX(-768f, 0.5f).SetEase(Ease.OutBack).SetRelative().OnComplete(()=>{
                doAction();
            });
        } else {
            doAction();
        }
    }

    /// <summary>
    /// Null while no E is accepting answers, so such clicks are ignored.
    /// </summary>
    private Image _currentEImage;

    private void OnClickAnswer(int ans)
    {
        if (_currentEImage == null) {
            return;
        }

        var cacheScale = _currentEImage.rectTransform.localScale;
        var answerImg = _currentEImage;
        // The answer button's index is compared with the Direction enum values: LEFT 0, RIGHT 1,
        // UP 2, DOWN 3.
        if ((int)_currentEImage.GetComponent<VisualLetterE>().dir == ans) {
            // Cleared before the pulse, so clicks during the 0.4 s scale animation are ignored.
            _currentEImage = null;
            answerImg.rectTransform.DOScale(cacheScale * 1.1f, 0.2f).OnComplete(()=>{
                answerImg.rectTransform.DOScale(cacheScale, 0.2f).OnComplete(()=>{
                    OnAnswerRight(answerImg);
                });
            });
        } else {
            // A wrong answer shakes the E and leaves it current, so another click can try again.
            _currentEImage.rectTransform.DOShakePosition(0.2f, new Vector3(50, 10, 0), 30, 90f, false, true).OnComplete(()=>{
                OnAnswerWrong();
            });
        }
    }

    private void OnAnswerRight(Image answer)
    {
        doneParticle.Play();
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
        answer.DOKill();
        answer.color = Color.black;
        // With 10 questions, _orders falls to 6 after the fourth pick, so the test ends after four
        // correct answers.
        if (_orders.Count == 6) {
            Dismiss();
        } else {
            ChangeQestion();
        }
    }

    private void OnAnswerWrong()
    {

    }

    public void Dismiss()
    {
        _bg.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InBack).OnComplete(()=>{
            if (OnGameDone != null) {
                OnGameDone();
            }
            Destroy(gameObject);
        }).SetDelay(0.2f);
    }
}

public class VisualLetterE : MonoBehaviour
{
    public enum Direction
    {
        LEFT,
        RIGHT,
        UP,
        DOWN,
    }

    public Direction dir;

    /// <summary>
    /// Reads the direction from how the E is placed. An x scale of -1 means LEFT and is checked
    /// first, even if the E is also rotated. A z rotation of 270 means DOWN, 90 means UP, and
    /// anything else means RIGHT. Each value must match within 0.001.
    /// </summary>
    private void Awake() 
    {
        var delta = 0.001f;
        if (Mathf.Abs(transform.localScale.x + 1f) < delta) {
            dir = Direction.LEFT;
        } else if (Mathf.Abs(transform.eulerAngles.z - 270f) < delta) {
            dir = Direction.DOWN;
        } else if (Mathf.Abs(transform.eulerAngles.z - 90f) < delta) {
            dir = Direction.UP;
        } else {
            dir = Direction.RIGHT;
        }
    }
}
