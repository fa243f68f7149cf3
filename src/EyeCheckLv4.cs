/*
 * Chains two sub-games: the color-blind check runs first, and its done event starts the color
 * check. When the color check finishes, this object's Image fades out over 0.5 s, and only after
 * the fade does it raise OnGameDone, destroy itself and ask the Level5 page manager to show level
 * completion.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class EyeCheckLv4 : MonoBehaviour
{
	public ColorBlindCheck eyeColorBlindCheck;
	public ColorCheck eyeColorCheck;
	public event System.Action OnGameDone;

	private void Start()
	{
		Show();
	}

	public void Show()
	{
		StartColorBlindCheck();
	}

	void StartColorBlindCheck()
	{
		AudioManager.Instance.PlaySoundEffect("Vo/67", 1f, 1f);
		// Subscribed before StartGame so that a done event raised during StartGame is still
		// caught.
		eyeColorBlindCheck.OnGameDone += EyeColorBlindCheck_OnGameDone;
		eyeColorBlindCheck.gameObject.SetActive(true);
		eyeColorBlindCheck.StartGame();
	}


	private void EyeColorBlindCheck_OnGameDone()
	{
		Level5.LevelPageManager.Instance.PlayRandomSoundImmediately();
		StartColorCheck();
	}

	void StartColorCheck()
	{
		AudioManager.Instance.PlaySoundEffect("Vo/68", 1f, 1f);
		eyeColorCheck.OnGameDone += EyeColorCheck_OnGameDone;
		eyeColorCheck.gameObject.SetActive(true);
		eyeColorCheck.StartGame();
	}

	void EyeColorCheck_OnGameDone()
	{
		var image = GetComponent<Image>();

		image.DOFade(0, 0.5f).OnComplete(() =>
		{
			if (OnGameDone != null)
			{
				OnGameDone();
			}
			DestroyObject(gameObject);
			Level5.LevelPageManager.Instance.SetLevelComplete();
		});

		Level5.LevelPageManager.Instance.PlayRandomSoundImmediately();
	}

	/// <summary>
	/// Same fade-out and teardown, but without the level-completion call or the extra sound.
	/// </summary>
	void EyeVisualAcuityCheck_OnGameDone()
	{
		var image = GetComponent<Image>();

		image.DOFade(0, 0.5f).OnComplete(() =>
		{
			if (OnGameDone != null)
			{
				OnGameDone();
			}
			DestroyObject(gameObject);
		});
	}
}
