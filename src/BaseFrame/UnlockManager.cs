/*
 * Reads and writes progress and purchase flags in PlayerPrefs through one shared instance. A
 * purchase flag counts as set only when it is stored as exactly 1.
 */
using UnityEngine;

namespace BaseFrame
{
    /// <summary>
    /// Progress and purchases, kept in PlayerPrefs. The map level starts at 1; the purchase answers
    /// are true only after a purchase.
    /// </summary>
    public class UnlockManager
    {
        public static readonly UnlockManager instance = new UnlockManager();

        public const string MapLevelKey = "UnlockedMapLevel";
        public const string LvCompleteCountKey = "LvCompleteCount";
        const string AllContentKey = "UnlockAllContent";
        const string FullVersionKey = "UnlockFullVersion";

        public int GetUnlockMapLevel()
        {
            // Returns 1 when nothing is saved, so a fresh install starts with level 1 unlocked.
            return PlayerPrefs.GetInt(MapLevelKey, 1);
        }

        public void SetMapLevel(int level)
        {
            PlayerPrefs.SetInt(MapLevelKey, level);
        }

        public void SaveLvCompleteCount()
        {
            // A missing key reads as 0, so the first call stores 1.
            PlayerPrefs.SetInt(LvCompleteCountKey, PlayerPrefs.GetInt(LvCompleteCountKey) + 1);
        }

        public bool GetUnlockAllContent()
        {
            return PlayerPrefs.GetInt(AllContentKey) == 1;
        }

        public bool GetUnlockFullVersion()
        {
            return PlayerPrefs.GetInt(FullVersionKey) == 1;
        }

        internal void SetUnlockAllContent()
        {
            PlayerPrefs.SetInt(AllContentKey, 1);
        }

        internal void SetUnlockFullVersion()
        {
            PlayerPrefs.SetInt(FullVersionKey, 1);
        }

        internal bool IsBought(IapPopUp.IapShopType shopType)
        {
            switch (shopType)
            {
                case IapPopUp.IapShopType.Full_Level:
                    return GetUnlockFullVersion();
                case IapPopUp.IapShopType.All_Content:
                    return GetUnlockAllContent();
                default:
                    // Any shop type other than Full_Level and All_Content counts as already
                    // bought.
                    return true;
            }
        }
    }
}
