using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace BaseFrame
{
    /// <summary>
    /// An icon on the second bar. A locked icon shows the purchase popup instead.
    /// </summary>
    public class ToolIconButton : BaseTool, IPointerClickHandler
    {
        public UnityEvent onClickEvent = new UnityEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (CheckUnlocked())
            {
                onClickEvent.Invoke();
            }
        }
    }
}
