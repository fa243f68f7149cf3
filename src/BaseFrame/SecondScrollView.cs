using DG.Tweening;
using UnityEngine;

namespace BaseFrame
{
    /// <summary>
    /// The second bar of choice icons. Its CloseBtn shows once a choice is made.
    /// </summary>
    public class SecondScrollView : MonoBehaviour
    {
        Transform CloseBtn
        {
            get { return transform.Find("CloseBtn"); }
        }

        public void Show(float duration)
        {
            CloseBtn.gameObject.SetActive(false);
        }

        public void Hide()
        {
            CloseBtn.gameObject.SetActive(false);
        }

        public void CloseBtnAnimation()
        {
            CloseBtn.gameObject.SetActive(true);
            CloseBtn.localScale = Vector3.zero;
            CloseBtn.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack);
        }
    }
}
