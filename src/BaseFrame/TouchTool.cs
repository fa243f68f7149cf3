using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace BaseFrame
{
    /// <summary>
    /// A part of a tool that is tapped while the tool works (a syringe's plunger).
    /// </summary>
    public class TouchTool : MonoBehaviour, IPointerDownHandler
    {
        public UnityEvent OnTouchDown = new UnityEvent();

        bool _touchEnable = true;

        public void SetTouchEnable(bool enable)
        {
            _touchEnable = enable;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (_touchEnable)
            {
                OnTouchDown.Invoke();
            }
        }
    }
}
