/*
 * Runs the Level5 page. Awake finds its particles, canvas UI and game view by scene object name.
 * Once loading is removed it reads the level number from its own namespace and gives StartGame to
 * ShowSceneLock. StartGame preloads the game view, then plays its story and shows the UI.
 * SetLevelComplete raises the saved map level, plays the finish effect, and then opens the map
 * page or the present popup.
 */
using UnityEngine;
using System.Reflection;
using System.Collections;


namespace Level5
{
    public class LevelPageManager : GamePageManager
    {
        /// <summary>
        /// The level's story reaches uiController through this; each Awake overwrites it with the
        /// newest page.
        /// </summary>
        public static LevelPageManager Instance;
        /// <summary>
        /// Stays 0 until OnLoadingRemoved parses it; ShowLevelComplete adds 1 to it for the next
        /// map.
        /// </summary>
        int currentLevelIndex;

        [Space]

        public GameUIController uiController;

        public GameViewController gameViewController;

        public ParticleSystem toolDoneParticle;

        void Awake()
        {
            Instance = this;

            // GameObject.Find returns null for a missing or inactive object, and GetComponent on
            // that null throws, ending Awake before the lookups that follow.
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
            // Ads are asked for only while IsAdRemovedByIAP is false.
            ModuleManager.Instance.EnterModule("xxx", !PluginManager.Instance.IsAdRemovedByIAP);

            var currentLevelName = MethodInfo.GetCurrentMethod().DeclaringType.Namespace;   //获取当前命名空间的名字
            Debug.Log("currentLevelName: " + currentLevelName);
            // Only the last character is read, so this handles levels 0–9. Namespace Level5 gives
            // 5.
            currentLevelIndex = int.Parse(currentLevelName.Substring(currentLevelName.Length - 1, 1));     // 获取当前场景的Level, 比如Level01 -> 1

            ShowSceneLock(currentLevelName, () => StartGame());
        }

        public void StartGame()
        {
            // Input stays blocked through the preload; the OnPreloaded handler removes the layer.
            BlockLayer.Show("BlockLayer2");

            gameViewController.gameObject.SetActive(true);

            // The handler is attached before StartPreLoad, so it is already in place whenever
            // OnPreloaded is raised.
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
        {
            // The unlocked map only ever rises, so replaying an earlier level leaves it unchanged.
            // For Level5 the next map is 6.
            if (UnlockManager.instance.GetUnlockMapLevel() < currentLevelIndex + 1)
            {
                sharedData["UnlockedMap"] = currentLevelIndex + 1;
                UnlockManager.instance.SetMapLevel(currentLevelIndex + 1);
            }

            // This runs on every completion, replays included, unlike the map update above.
            UnlockManager.instance.SaveLvCompleteCount();

            AudioManager.Instance.PlaySoundEffect("UI/all_done");
            levelfinishParticle.Play();
            BlockLayer.Show("BlockLayer2");
            // Input is blocked for the 2 seconds of the finish effect, before any page change.
            yield return new WaitForSeconds(2f);
            BlockLayer.Remove();

            // Any one of these three flags skips the present popup.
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
