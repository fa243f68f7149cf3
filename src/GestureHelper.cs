/*
 * Makes a number button for the gesture round: a click is checked against GestureCheck's current
 * gesture and reported as correct or wrong.
 */
using UnityEngine;

public class GestureHelper : MonoBehaviour {
    public enum GestureEnum
    {
        ONE,
        TWO,
        THREE,
         FOUR,
          FIVE,
    }
    public GestureEnum CurIndex;
	// Use this for initialization
	void Start () 
    {
        GetComponent<UITouchScale>().onTouchClick.AddListener(OnNumClickEvent);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
    public void OnNumClickEvent()
    {
        // The click sound plays even when clicks are blocked.
        AudioManager.Instance.PlaySoundEffect("choose");
        if(!GestureCheck.Instance.couldClick)
        {
            return;
        }
        // Enum order ONE to FIVE gives 0 to 4, the range GestureCheck draws from.
        if(GestureCheck.Instance.gestureIndex == (int)CurIndex)
        {
            GestureCheck.Instance.Correct();

        }
        else
        {
            GestureCheck.Instance.Wrong();
        }
    }
}
