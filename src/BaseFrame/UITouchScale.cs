/*
 * Tweens to 90% of the scale it had at Awake over 0.1 s when pressed and back on release; clicks
 * are reported separately through onTouchClick.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace BaseFrame
{
    /// <summary>
    /// A UI button that shrinks a little while pressed.
    /// </summary>
    public class UITouchScale : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        public UnityEvent onTouchClick = new UnityEvent();

        Vector3 _scale;

        void Awake()
        {
            // Read once, so a scale that other code sets later is undone on the next release.
            _scale = transform.localScale;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            transform.DOScale(_scale * 0.9f, 0.1f);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            transform.DOScale(_scale, 0.1f);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            onTouchClick.Invoke();
        }
    }
}
