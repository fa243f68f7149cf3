using System;
using System.Collections.Generic;
using UnityEngine;

namespace BaseFrame
{
    /// <summary>
    /// Base of each level's LevelPageManager: the scene lock, the purchases that unlock content and
    /// levels, and the praise voice.
    /// </summary>
    public class GamePageManager : MonoBehaviour
    {
        public static Dictionary<string, object> sharedData = new Dictionary<string, object>();

        public ParticleSystem levelfinishParticle;
        public ParticleSystem quanpingParticle;
        public ParticleSystem quanpingsmallParticle;
        public Transform fingerTip;

        [Header("Praise voice clips, one played at random")]
        public string[] praiseSounds = new string[0];

        /// <summary>
        /// The level start that waits behind the scene lock for the full version to be bought.
        /// </summary>
        Action _onSceneOpen;

        void Start()
        {
            PluginManager.Instance.OnPurchaseSuccess += OnPurchaseSuccess;
            Init();
        }

        void OnDestroy()
        {
            PluginManager.Instance.OnPurchaseSuccess -= OnPurchaseSuccess;
        }

        protected virtual void Init()
        {
        }

        /// <summary>
        /// Called by Loading once the loading screen has gone.
        /// </summary>
        protected virtual void OnLoadingRemoved()
        {
        }

        internal void LoadingRemoved()
        {
            OnLoadingRemoved();
        }

        protected virtual void OnUnlockContents()
        {
        }

        protected virtual void OnUnlockLevels()
        {
        }

        /// <summary>
        /// A level is open when its number (the last character of its name) is at most the
        /// unlocked map level, or when the full version is bought. Otherwise the purchase popup
        /// shows, and onOpen waits for the purchase.
        /// </summary>
        public void ShowSceneLock(string levelName, Action onOpen)
        {
            var level = int.Parse(levelName.Substring(levelName.Length - 1, 1));
            if (level <= UnlockManager.instance.GetUnlockMapLevel() || UnlockManager.instance.GetUnlockFullVersion())
            {
                onOpen();
                return;
            }

            _onSceneOpen = onOpen;
            BasePopUp.Show<IapPopUp>("IapPopUp").shopType = IapPopUp.IapShopType.Full_Level;
        }

        void OnPurchaseSuccess(string productId)
        {
            if (productId == IapPopUp.IapShopType.Full_Level.ToString())
            {
                UnlockManager.instance.SetUnlockFullVersion();
                OnUnlockLevels();
                var onOpen = _onSceneOpen;
                _onSceneOpen = null;
                if (onOpen != null)
                {
                    onOpen();
                }
            }
            else if (productId == IapPopUp.IapShopType.All_Content.ToString())
            {
                UnlockManager.instance.SetUnlockAllContent();
                OnUnlockContents();
            }
        }

        public void PlayRandomSoundImmediately()
        {
            if (praiseSounds.Length == 0)
            {
                return;
            }

            AudioManager.Instance.PlaySoundEffect(praiseSounds[UnityEngine.Random.Range(0, praiseSounds.Length)]);
        }
    }
}
