/*
 * Runs the eye check as a chain of stages driven by Messenger events. Each stage plays a voice
 * clip, hides the previous stage's panel and shows its own, so the stages are expected in the
 * order lens, vision, number. The game-over event plays a closing armature animation and, once it
 * finishes, reports the level complete through Level4's page manager. Listeners are added in Start
 * and removed in OnDisable.
 */
using UnityEngine;

public class EyeCheckManager : MonoBehaviour {
    public const string EYELENSCHECK = "EyeLensCheck";
    public const string EYEVISIONCHECK = "EyeVisionCheck";
    public const string EYENUMCHECK = "EyeNumCheck";
    /// <summary>
    /// Matches the literal event name GestureCheck dispatches when its round ends.
    /// </summary>
    public const string GAMEOVER = "GameOver";

    public Transform EyeLensCheck;
    public Transform EyeVisionCheck;
    public Transform EyeNumCheck;

    public Bone2D.Armature MainArmature;
	// Use this for initialization
	void Start () 
    {
        Messenger.AddListener(EYELENSCHECK, LensCheckStart);
        Messenger.AddListener(EYEVISIONCHECK,VisionCheckStart);
        Messenger.AddListener(EYENUMCHECK, NumCheckStart);
        Messenger.AddListener(GAMEOVER, GameOver);
	}
    void OnDisable()
    {
        Messenger.RemoveListener(EYELENSCHECK, LensCheckStart);
        Messenger.RemoveListener(EYEVISIONCHECK, VisionCheckStart);
        Messenger.RemoveListener(EYENUMCHECK, NumCheckStart);
        Messenger.RemoveListener(GAMEOVER, GameOver);
    }
    void LensCheckStart()
    {
        AudioManager.Instance.PlaySoundEffect("Vo/85");
        EyeLensCheck.gameObject.SetActive(true);
    }
    void VisionCheckStart()
    {
        AudioManager.Instance.PlaySoundEffect("Vo/86");
        EyeLensCheck.gameObject.SetActive(false);
        EyeVisionCheck.gameObject.SetActive(true);
    }
    void NumCheckStart()
    {
        AudioManager.Instance.PlaySoundEffect("Vo/87");
        EyeVisionCheck.gameObject.SetActive(false);
        EyeNumCheck.gameObject.SetActive(true);
    }
    void GameOver()
    {
        // The level is reported complete only from the animation's completion callback.
        MainArmature.PlayAnimation("5standby_heal",()=> 
        {
            Level4.LevelPageManager.Instance.SetLevelComplete();
        },0.5f);
    }
}
