/*
 * Drives the level 4 page. Awake publishes the singleton and looks up scene objects by name. Once
 * loading is removed, the level index is read from the namespace, the scene lock is shown, and
 * StartGame preloads the game view, plays its story and then brings in the UI. SetLevelComplete
 * raises the stored map level, plays the finish effect, blocks input for two seconds and then
 * opens either the map or the present popup.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections;
using UnityEngine.SocialPlatforms.Impl;

namespace Level4
{
	public class LevelPageManager : GamePageManager
	{
		public static LevelPageManager Instance;

		private int currentLevelIndex;

		[Space, HideInInspector]
		public GameUIController uiController;
		[HideInInspector]
		public GameViewController gameViewController;
		[HideInInspector]
		public ParticleSystem toolDoneParticle;

		private void Awake()
		{
			Instance = this;

			// Each named object must exist and be active at Awake; GameObject.Find returns null
			// otherwise and the GetComponent call throws.
			levelfinishParticle = GameObject.Find("leveldone").GetComponent<ParticleSystem>();
			quanpingParticle = GameObject.Find("tooldone_fullscreen").GetComponent<ParticleSystem>();
			quanpingsmallParticle = GameObject.Find("tool_small").GetComponent<ParticleSystem>();
			uiController = GameObject.Find("Canvas").GetComponent<GameUIController>();
			gameViewController = GameObject.Find("GameView").GetComponent<GameViewController>();
			fingerTip = GameObject.Find("Canvas").transform.Find("FingerUITip");
		}

		protected override void Init()
		{

		}

		protected override void OnLoadingRemoved()
		{
			ModuleManager.Instance.EnterModule("xxx", !PluginManager.Instance.IsAdRemovedByIAP);

			string levelName = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Namespace;

			Debug.Log("currentLevelName: " + levelName);
			// The last character of the namespace is the index: "Level4" gives 4, so only
			// single-digit levels parse.
			currentLevelIndex = int.Parse(levelName.Substring(levelName.Length - 1, 1));

			ShowSceneLock(levelName, () =>
			{
				StartGame();
			});
		}

		public void StartGame()
		{
			BlockLayer.Show("BlockLayer2");

			gameViewController.gameObject.SetActive(true);
			// The handler is attached before StartPreLoad so the preload completion is not missed.
			gameViewController.OnPreloaded += () =>
			{
				BlockLayer.Remove();
				gameViewController.ShowStory(() =>
				{
					uiController.StartCoroutine(uiController.ShowUI(1f));
				});
			};

			gameViewController.StartPreLoad();
		}

		protected override void OnUnlockContents()
		{
			uiController.UnlockToolsAndDecoras();
		}

		protected override void OnUnlockLevels()
		{
			uiController.UnlockLevels();
		}

		public void SetLevelComplete()
		{
			StartCoroutine(ShowLevelComplete());
		}

		IEnumerator ShowLevelComplete()
		{   //手动解锁下一关
			// The stored level only rises: with 6 stored and index 4, nothing is written.
			if (UnlockManager.instance.GetUnlockMapLevel() < currentLevelIndex + 1)
			{
				sharedData["UnlockedMap"] = currentLevelIndex + 1;
				UnlockManager.instance.SetMapLevel(currentLevelIndex + 1);
			}
			UnlockManager.instance.SaveLvCompleteCount();

			AudioManager.Instance.PlaySoundEffect("UI/all_done");
			levelfinishParticle.Play();

			BlockLayer.Show("BlockLayer2");

			yield return new WaitForSeconds(2f);

			BlockLayer.Remove();

			if (UnlockManager.instance.GetUnlockAllContent() || UnlockManager.instance.GetUnlockFullVersion() || PresentPopupController.AllPresentGot)
			{
				Loading.Create("MapPage");
			}
			else
			{
				BasePopUp.Show<PresentPopupController>("PresentPopup");
			}
		}

	}
}
