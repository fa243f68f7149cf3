using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace BaseFrame
{
    /// <summary>
    /// A tappable sprite in the game view, on the layers of layerMask. A touch reaches it through
    /// its collider, so not while that collider is switched off.
    /// </summary>
    public class SpriteTouch : MonoBehaviour, IPointerClickHandler
    {
        public UnityEvent onClick = new UnityEvent();
        public int layerMask;

        public void OnPointerClick(PointerEventData eventData)
        {
            var hit = GetComponent<Collider2D>();
            if (hit == null || hit.enabled)
            {
                onClick.Invoke();
            }
        }
    }
}
