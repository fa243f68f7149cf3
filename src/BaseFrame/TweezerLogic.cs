using System.Collections.Generic;
using UnityEngine;

namespace BaseFrame
{
    /// <summary>
    /// Shows what the tweezer holds: a copy of each picked item's sprite, until ClearItem.
    /// </summary>
    public class TweezerLogic : MonoBehaviour
    {
        readonly List<GameObject> _items = new List<GameObject>();

        public void AddItem(SpriteRenderer item)
        {
            var held = new GameObject(item.name);
            held.transform.SetParent(transform, false);
            held.AddComponent<SpriteRenderer>().sprite = item.sprite;
            _items.Add(held);
        }

        public void ClearItem()
        {
            foreach (var held in _items)
            {
                Destroy(held);
            }

            _items.Clear();
        }
    }
}
