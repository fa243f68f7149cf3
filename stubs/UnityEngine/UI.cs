// Stand-in for UnityEngine.UI, UnityEngine.Events and UnityEngine.EventSystems, with only the
// members this project calls. Not Unity's code: written from the project's calls. Pointer events
// are delivered by the host (position in world units).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke()
        {
            foreach (var l in listeners.ToList()) EngineLoop.Guard(() => l());
        }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke(T0 arg0)
        {
            foreach (var l in listeners.ToList()) EngineLoop.Guard(() => l(arg0));
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position;
        public PointerEventData(Vector2 position) { this.position = position; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public Material material;
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Button : Behaviour, IPointerClickHandler
    {
        public Events.UnityEvent onClick = new Events.UnityEvent();
        /// <summary>
        /// Invokes onClick without checking that the button is active and interactable, unlike
        /// Unity's Button, which ignores the click otherwise.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) => onClick.Invoke();
    }

    public class ToggleGroup : Behaviour
    {
        public bool allowSwitchOff;
        internal readonly List<Toggle> toggles = new List<Toggle>();
    }

    public class Toggle : Behaviour, IPointerClickHandler
    {
        bool _isOn;
        ToggleGroup _group;

        public ToggleGroup group
        {
            get => _group;
            set
            {
                _group?.toggles.Remove(this);
                _group = value;
                _group?.toggles.Add(this);
            }
        }

        /// <summary>In a group, turning one on turns the others off; the last one on stays on
        /// unless the group allows switch-off.</summary>
        public bool isOn
        {
            get => _isOn;
            set
            {
                if (!value && _group != null && !_group.allowSwitchOff && !_group.toggles.Any(t => t != this && t._isOn)) return;
                _isOn = value;
                if (value && _group != null)
                    foreach (var other in _group.toggles.Where(t => t != this)) other._isOn = false;
            }
        }

        public void OnPointerClick(PointerEventData eventData) => isOn = !isOn || (_group != null && !_group.allowSwitchOff);
    }

    public class HorizontalLayoutGroup : Behaviour { }
}
