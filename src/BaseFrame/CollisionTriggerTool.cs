/*
 * Lets a plate tool be dragged through drager and reports when its trigger overlaps one of its
 * target colliders. Only a drag that passes CheckUnlocked, touchEnable and an enabled drager sets
 * _dragging, and only such a drag is moved or ended. Hover events need drager.isDragging and a
 * listed collider. The first hover starts workSound as looping music, and it plays until
 * StopSounds is called.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace BaseFrame
{
    /// <summary>
    /// A tool dragged from the plates onto its target colliders. While it is held, its trigger
    /// collider raises onHover every frame it overlaps one of its colliders; currentCollider is
    /// that target.
    /// </summary>
    public class CollisionTriggerTool : UIToolCompleteCheck, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public UGUIDrag drager;
        public Collider2D[] colliders = new Collider2D[0];
        public Collider2D currentCollider;

        [Header("Looped while the tool works on a target, until StopSounds")]
        public string workSound = string.Empty;

        public UnityEvent<CollisionTriggerTool> onHover = new UnityEvent<CollisionTriggerTool>();
        public UnityEvent<CollisionTriggerTool> onDragStart = new UnityEvent<CollisionTriggerTool>();
        public UnityEvent<CollisionTriggerTool> onDragEnd = new UnityEvent<CollisionTriggerTool>();

        bool _dragging;
        bool _soundPlaying;

        public int targetColliderCount
        {
            get { return colliders.Length; }
        }

        public void SetDragEnable(bool enable)
        {
            drager.enabled = enable;
            if (!enable)
            {
                // Disabling also stops a drag in progress, but _dragging stays true until
                // OnEndDrag arrives.
                drager.StopDrag();
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (!CheckUnlocked() || !touchEnable || !drager.enabled)
            {
                return;
            }

            _dragging = true;
            drager.BeginDrag(eventData.position);
            onDragStart.Invoke(this);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (_dragging)
            {
                drager.Drag(eventData.position);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!_dragging)
            {
                return;
            }

            _dragging = false;
            drager.EndDrag();
            onDragEnd.Invoke(this);
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            Hover(other);
        }

        void OnTriggerStay2D(Collider2D other)
        {
            Hover(other);
        }

        void Hover(Collider2D other)
        {
            // Both trigger callbacks land here, so onHover fires on entry and again on every
            // physics step the overlap lasts; handlers see repeated calls for the same target.
            if (!drager.isDragging || !colliders.Contains(other))
            {
                return;
            }

            currentCollider = other;
            // _soundPlaying keeps the loop to one source; only StopSounds resets it, so a new drag
            // does not restart the sound while the flag is still set.
            if (!_soundPlaying && workSound != string.Empty)
            {
                _soundPlaying = true;
                // stopCurrent is false, so any music already playing keeps going alongside the
                // work sound.
                AudioManager.Instance.PlayMusic(workSound, 1, true, false);
            }

            onHover.Invoke(this);
        }

        /// <summary>
        /// Takes the current target out of colliders and switches its collider off; with
        /// hideTarget its object is hidden too. Then calls onRemoved.
        /// </summary>
        public void RemoveCurrentCollider(Action onRemoved, bool hideTarget = false)
        {
            // Builds a new array without currentCollider, so Hover ignores that target from now on
            // and targetColliderCount drops by one, for example from 5 to 4 for the pump.
            colliders = colliders.Where(c => c != currentCollider).ToArray();
            currentCollider.enabled = false;
            if (hideTarget)
            {
                currentCollider.gameObject.SetActive(false);
            }

            onRemoved();
        }

        public void StopSounds()
        {
            if (_soundPlaying)
            {
                _soundPlaying = false;
                AudioManager.Instance.StopMusicByPath(workSound);
            }
        }
    }
}
