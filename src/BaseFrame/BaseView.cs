using System;
using System.Collections;
using UnityEngine;

namespace BaseFrame
{
    /// <summary>
    /// Base of each level's GameViewController. StartPreLoad ends in PreLoadComplete, which raises
    /// OnPreloaded.
    /// </summary>
    public class BaseView : MonoBehaviour
    {
        public event Action OnPreloaded;

        public void StartPreLoad()
        {
            StartCoroutine(PreLoad());
        }

        /// <summary>
        /// Art and sound are loaded from Resources when first used, so preloading takes one frame.
        /// </summary>
        IEnumerator PreLoad()
        {
            yield return null;
            PreLoadComplete();
        }

        protected virtual void PreLoadComplete()
        {
            if (OnPreloaded != null)
            {
                OnPreloaded();
            }
        }

        public IEnumerator DelayCallBack(float delay, Action callBack)
        {
            yield return new WaitForSeconds(delay);
            callBack();
        }
    }
}
