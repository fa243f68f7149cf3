using UnityEngine;

namespace BaseFrame
{
    /// <summary>
    /// A popup shown over the page by name.
    /// </summary>
    public class BasePopUp : MonoBehaviour
    {
        public static T Show<T>(string name) where T : BasePopUp
        {
            Debug.Log("Show popup: " + name);
            return new GameObject(name, typeof(RectTransform)).AddComponent<T>();
        }
    }
}
