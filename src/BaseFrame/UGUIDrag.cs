using System;
using DG.Tweening;
using UnityEngine;

namespace BaseFrame
{
    /// <summary>
    /// Moves its object with the pointer while dragged, and takes it back to where it started;
    /// going back ends the drag. triggerPos is the point of the tool that works on a target.
    /// </summary>
    public class UGUIDrag : MonoBehaviour
    {
        public enum DragBackEffect
        {
            TweenPosition,
            TweenScale,
        }

        public Transform triggerPos;
        public DragBackEffect backEffect;

        /// <summary>
        /// Raised each time the way back ends.
        /// </summary>
        public event Action<UGUIDrag> OnTweenOverAction;

        public bool isDragging { get; private set; }

        Vector3 _startLocalPosition;
        Vector3 _startScale;
        Vector3 _offset;

        void Awake()
        {
            _startLocalPosition = transform.localPosition;
            _startScale = transform.localScale;
        }

        internal void BeginDrag(Vector2 pointer)
        {
            transform.DOKill();
            _offset = transform.position - (Vector3)pointer;
            isDragging = true;
        }

        internal void Drag(Vector2 pointer)
        {
            if (isDragging && enabled)
            {
                transform.position = (Vector3)pointer + _offset;
            }
        }

        internal void EndDrag()
        {
            if (isDragging)
            {
                BackPosition();
            }
        }

        internal void StopDrag()
        {
            isDragging = false;
        }

        public void BackPosition()
        {
            isDragging = false;
            if (backEffect == DragBackEffect.TweenScale)
            {
                transform.localPosition = _startLocalPosition;
                transform.localScale = Vector3.zero;
                transform.DOScale(_startScale, 0.3f).OnComplete(TweenOver);
            }
            else
            {
                transform.DOLocalMove(_startLocalPosition, 0.3f).OnComplete(TweenOver);
            }
        }

        void TweenOver()
        {
            if (OnTweenOverAction != null)
            {
                OnTweenOverAction(this);
            }
        }
    }
}
