using UnityEngine;

namespace BaseFrame
{
    /// <summary>
    /// A tool or icon that may be for sale. Free tools are unlocked from the start, the others once
    /// their purchase is made. An unlocked tool's id is kept in PlayerPrefs.
    /// </summary>
    public class BaseTool : MonoBehaviour
    {
        public string id = string.Empty;
        public IapPopUp.IapShopType iapShopType;

        protected bool unlocked;

        protected virtual void Awake()
        {
            if (UnlockManager.instance.IsBought(iapShopType))
            {
                Unlock();
            }
        }

        /// <summary>
        /// With save, the unlocked id is kept in PlayerPrefs.
        /// </summary>
        public void Unlock(bool save = true)
        {
            unlocked = true;
            if (save)
            {
                PlayerPrefs.SetInt(id, 1);
            }
        }

        /// <summary>
        /// A locked tool shows the purchase popup for what unlocks it and does nothing else.
        /// </summary>
        protected bool CheckUnlocked()
        {
            if (!unlocked)
            {
                BasePopUp.Show<IapPopUp>("IapPopUp").shopType = iapShopType;
            }

            return unlocked;
        }
    }
}
