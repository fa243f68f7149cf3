/*
 * Runs the Level3 page. Awake publishes Instance and finds particles, UI and game view by scene
 * name. Once loading is removed, the level index comes from this class's namespace, and the scene
 * lock is shown before StartGame. StartGame preloads the game view, then plays its story, then
 * shows the UI. SetLevelComplete raises unlock progress, plays the finish effects and moves to the
 * map page or a present popup.
 */
using System.Collections;
using System.Reflection;
using UnityEngine;

namespace Level3
{
    public class LevelPageManager : GamePageManager
    {
        public static LevelPageManager Instance;
        public int currentLevelIndex;
        
        [Space]
        public GameUIController uiController;
        public GameViewController gameViewController;
        public ParticleSystem toolDoneParticle;

        void Awake()
        {
            Instance = this;
            // Each name must exist in the scene, or GetComponent is called on null and Awake
            // throws.
            levelfinishParticle = GameObject.Find("leveldone").GetComponent<ParticleSystem>();
            quanpingParticle = GameObject.Find("tooldone_fullscreen").GetComponent<ParticleSystem>();
            quanpingsmallParticle = GameObject.Find("tool_small").GetComponent<ParticleSystem>();
            uiController = GameObject.Find("Canvas").GetComponent<GameUIController>();
            gameViewController = GameObject.Find("GameView").GetComponent<GameViewController>();
        }
        protected override void Init()
        {

        }


        protected override void OnLoadingRemoved()
        {
            var currentLevelName = MethodBase.GetCurrentMethod().DeclaringType.Namespace;
            Debug.Log("currentLevelName: " + currentLevelName);
            // Reads only the last character, so Level3 gives 3.
            currentLevelIndex = int.Parse(currentLevelName.Substring(currentLevelName.Length - 1, 1));

            // The namespace here is Level3, so the lock branch runs.
            if (currentLevelName=="Level1")
            {
                StartGame();
            }
            else
            {
                ShowSceneLock(currentLevelName, StartGame);
            }
        }

        public void StartGame()
        {
            BlockLayer.Show("BlockLayer2");
            gameViewController.gameObject.SetActive(true);

            // Subscribed before StartPreLoad so the handler is in place when preloading finishes;
            // each StartGame call adds another handler.
            gameViewController.OnPreloaded += () =>
            {
                BlockLayer.Remove();

                gameViewController.ShowStory(() =>
                {
                    uiController.StartCoroutine(uiController.ShowUI(0.5f));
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
        {
            // Raises the unlocked map level only forward: index 3 with 2 unlocked stores 4, and
            // with 5 unlocked nothing changes.
            if (currentLevelIndex + 1 > UnlockManager.instance.GetUnlockMapLevel())
            {
                sharedData["UnlockedMap"] = currentLevelIndex + 1;
                UnlockManager.instance.SetMapLevel(currentLevelIndex + 1);
            }
            UnlockManager.instance.SaveLvCompleteCount();
            AudioManager.Instance.PlaySoundEffect("UI/all_done");
            levelfinishParticle.Play();
            // Input is blocked for the two seconds the finish particle plays.
            BlockLayer.Show("BlockLayer2");
            yield return new WaitForSeconds(2);
            BlockLayer.Remove();

            if (UnlockManager.instance.GetUnlockAllContent() || UnlockManager.instance.GetUnlockFullVersion() || PresentPopupController.AllPresentGot)
            {
                Loading.Create("MapPage", 0.5f);
            }
            else
            {
                BasePopUp.Show<PresentPopupController>("PresentPopup");
            }
            
        }
    }
}
