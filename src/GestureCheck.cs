/*
 * Runs the gesture round. The panel slides in and shows a random hand gesture, and GestureHelper
 * buttons call Correct or Wrong after comparing against gestureIndex. Three correct answers end
 * the round: clicks are blocked, the panel slides out and the GameOver event is dispatched.
 */
using UnityEngine;
using DG.Tweening;
using Level4;

public class GestureCheck : MonoBehaviour 
{
    public static GestureCheck Instance;
    int guestureNum = 0;
    public bool couldClick = true;
    /// <summary>
    /// Starts at -1 so the first RandomIndex draw is never rejected.
    /// </summary>
    public int gestureIndex = -1;
    Transform hand;
    Transform gesture;
    Transform pos;
	// Use this for initialization
	void Awake () 
    {
        Instance = this;
        hand = transform.Find("gestures_check_hand");
        gesture = transform.Find("gestures_check_hand/slots/1");
        pos = transform.Find("gestures_check_hand/Pos");
	}
    void Start()
    {
        transform.DOMoveX(-0.1f, 2).SetEase(Ease.OutBack);
        ShowGesture();
    }
	public void Correct()
    {
        LevelPageManager.Instance.quanpingsmallParticle.transform.position = pos.position;
        LevelPageManager.Instance.quanpingsmallParticle.Play();
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
        DOTween.To(() => hand.GetComponent<Bone2D.Armature>().color,
        c => hand.GetComponent<Bone2D.Armature>().color = c, Color.clear, 1f);
        ++guestureNum;
        // On the third correct answer ShowGesture is skipped, so no new gesture is drawn.
        if(guestureNum >= 3)
        {
            //游戏结束
            OnGameDone();
            return;
        }
        ShowGesture();
    }
    public void Wrong()
    {
        hand.DOShakePosition(1,30,50);
    }
    void ShowGesture()
    {
        gestureIndex = RandomIndex();
        gesture.GetComponent<Bone2D.Slot>().displayIndex = gestureIndex;
        DOTween.To(() => hand.GetComponent<Bone2D.Armature>().color,
        c => hand.GetComponent<Bone2D.Armature>().color = c, Color.white, 1f);
    }
    int RandomIndex()
    {
        while(true)
        {
            // Draws 0 to 4, one per GestureEnum value, and redraws until the value differs from
            // the current gesture. For example, with current 2, a draw of 2 is rejected and a draw
            // of 4 is returned.
            int index = Random.Range(0, 5);
            if(index != gestureIndex)
            {
                return index;
            }
        }
    }
    void OnGameDone()
    {
        LevelPageManager.Instance.PlayRandomSoundImmediately();
        // Cleared before the slide-out so taps during and after the exit are ignored.
        couldClick = false;
        transform.DOMoveX(-7,1).SetEase(Ease.InBack).OnComplete(()=> 
        {
            Messenger.DispatchEvent("GameOver");
        });
    }
}
