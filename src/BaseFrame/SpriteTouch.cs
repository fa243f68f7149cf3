using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace BaseFrame
{
    /// <summary>
    /// A tappable sprite in the game view, on the layers of layerMask.
    /// </summary>
    public class SpriteTouch : MonoBehaviour, IPointerClickHandler
    {
        public UnityEvent onClick = new UnityEvent();
        public int layerMask;

        public void OnPointerClick(PointerEventData eventData)
        {
            onClick.Invoke();
        }
    }
}
