using UnityEngine;

namespace BaseFrame
{
    public static class DisplayGameObjects
    {
        /// <summary>
        /// The object's place among its parent's children.
        /// </summary>
        public static int GetIndexInParent(this GameObject go)
        {
            return go.transform.GetSiblingIndex();
        }
    }
}
