using UnityEngine.EventSystems;

namespace BaseFrame
{
    /// <summary>
    /// The purchase popup. A tap asks the billing plug-in for its product; the popup closes once
    /// the purchase goes through.
    /// </summary>
    public class IapPopUp : BasePopUp, IPointerClickHandler
    {
        public enum IapShopType
        {
            Free,
            Full_Level,
            All_Content,
        }

        public IapShopType shopType;

        public void OnPointerClick(PointerEventData eventData)
        {
            PluginManager.Instance.Purchase(shopType.ToString());
            if (UnlockManager.instance.IsBought(shopType))
            {
                Destroy(gameObject);
            }
        }
    }
}
