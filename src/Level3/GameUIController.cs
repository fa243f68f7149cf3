/*
 * Drives the in-game UI. Awake finds its parts by fixed hierarchy paths: the header buttons, a
 * bottom row of plates, a secondary bar with a scroll content, and groups of second-level icons.
 * Each icon button is wired to a GameViewController method through reflection and SendMessage,
 * with the method name built from its group's name. ShowSecondBar puts one icon group into the
 * bar's content and HideSecondBar takes it out, so m_SecondContent holds at most one group.
 * ShowNextPlate walks the plates in child order using _nowPlateIndex. BlockLayer is shown while
 * bar animations run and removed when they finish.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

namespace Level3
{
    /// <summary>
    /// 遊戲畫面控制器
    /// </summary>
    public class GameUIController : MonoBehaviour
    {

        [HideInInspector]
        public RectTransform btnHome;

        [HideInInspector]
        public RectTransform btnStore;

        [HideInInspector]
        public RectTransform btnMoregame;

        [HideInInspector]
        public RectTransform secondBar;

		/// <summary>
		/// Child 0 of this content is taken as the group currently shown in the bar.
		/// </summary>
		[HideInInspector]
        public RectTransform m_SecondContent; 

        [HideInInspector]
        public RectTransform handTip;

        [HideInInspector]
        public RectTransform handClickTip;

        [HideInInspector]
        public RectTransform bottomPlatesParent;

        /// <summary>
        /// The looping hand-tip animation. It is killed before every restart so that only one loop
        /// runs at a time.
        /// </summary>
        private Sequence m_HandTipQue;

        [Header("【自动查找Bottom_Anchor/SecondIcons】")]
        /// <summary>
        /// 需要包含若干層級，每層為HorizontalLayoutless 記得記得記得
        /// </summary>
        public HorizontalLayoutGroup[] SecondIcons;
		[Header("【自动查找Bottom_Anchor/BottomPlates】")]
        public BaseTool[] tools;

        /// <summary>
        /// Taken from BottomPlates' direct child count; each direct child is treated as one plate.
        /// </summary>
        [HideInInspector]
        public int platesCount;

        /// <summary>
        /// -1 means no plate has been shown yet; the first ShowNextPlate brings in child 0.
        /// </summary>
        private int _nowPlateIndex = -1;

        private void Awake()
        {
            btnHome = GameObject.Find("HomeBtn").GetComponent<RectTransform>();
            btnStore = GameObject.Find("StoreBtn").GetComponent<RectTransform>();
            btnMoregame = GameObject.Find("MoreBtnInGame").GetComponent<RectTransform>();
			bottomPlatesParent = transform.Find ("Bottom_Anchor/BottomPlates").GetComponent<RectTransform> ();
			if (bottomPlatesParent != null) {
				platesCount = bottomPlatesParent.childCount;
			}
			handTip = transform.Find ("HandUITip").GetComponent<RectTransform>();
			handClickTip = transform.Find ("HandClickTip").GetComponent<RectTransform>();
            secondBar = transform.Find("Bottom_Anchor/SecondBar").GetComponent<RectTransform>();
            m_SecondContent = secondBar.Find("ScrollBar/Viewport/Content").GetComponent<RectTransform>();
			// Passing true also collects tools on inactive plates.
			tools = bottomPlatesParent.GetComponentsInChildren<BaseTool>(true);
            var icons = transform.Find("Bottom_Anchor/SecondIcons");
            if (icons != null)
            {
                // Without includeInactive, only groups that are active at this point are
                // collected; all of them are then hidden below.
                SecondIcons = icons.GetComponentsInChildren<HorizontalLayoutGroup>();
            }


            if (SecondIcons != null)
            {
                foreach (var hl in SecondIcons)
                {
                    hl.gameObject.SetActive(false);
                    foreach (Transform child in hl.transform)
                    {
                        var btn = child.GetComponent<ToolIconButton>();
                        // Listeners added earlier are cleared, then two are attached; they run in
                        // the order added: dispatch to GameViewController, then the bar's close
                        // animation.
                        btn.onClickEvent.RemoveAllListeners();
                        btn.onClickEvent.AddListener(() =>
							{
								// The group name minus its last five characters gives the method
								// name, e.g. a group named "HairIcons" yields "OnChangeHair". A
								// name shorter than five characters makes Substring throw.
								var str = "OnChange" + hl.name.Substring (0, hl.name.Length - 5);
								var type = typeof(GameViewController);
								// GetMethods lists public methods, including inherited ones. Only
								// the name is compared, not the parameters; the clicked button's
								// GameObject goes to SendMessage as its argument.
								var method = type.GetMethods ();
								bool tag = false;
								foreach (var d in method) {
									if (d.Name == str) {
										tag = true;
										break;
									}
								}
								if (tag) {
									LevelPageManager.Instance.gameViewController.SendMessage (str, btn.gameObject);
								} else {
									// A missing handler is only logged, with the signature it
									// expects.
									Debug.LogWarning ("public void " + str + "(GameObject go) {} // method required!");
								}
                                
                            });
                        btn.onClickEvent.AddListener(() =>
                        {
                            // close btn animation
                            secondBar.GetComponent<SecondScrollView>().CloseBtnAnimation();
                        });
                    }
                }
            }
        }

        /// <summary>
        /// 强制解锁全工具套件等物件
        /// </summary>
        public void UnlockToolsAndDecoras()
        {
            // Unlocks every icon in every group, inactive icons included, with Unlock(false).
            foreach (var x in SecondIcons)
            {
                UnlockToolIcons(x.GetComponent<RectTransform>());
            }
        }

        private void UnlockToolIcons(Transform icons)
        {
            if (icons)
            {
                foreach (var icon in icons.GetComponentsInChildren<ToolIconButton>(true))
                {
                    icon.Unlock(false);
                }
            }
        }

        public void UnlockLevels() {
            // Only tools whose shop type is Full_Level are unlocked; other tools stay as they are.
            foreach (var tool in tools) {
                if (tool.iapShopType == IapPopUp.IapShopType.Full_Level) {
                    tool.Unlock();
                }
            }
        }

        public void HideHandTip()
        {
            m_HandTipQue.Kill();
            handTip.gameObject.SetActive(false);
        }

        public void ShowHandTip(Vector3 startPos, Vector3 endPos, float during)
        {
            m_HandTipQue.Kill();
            handTip.gameObject.SetActive(true);
            // The color is reset to opaque white, because a killed loop can stop partway through a
            // fade-out.
            handTip.GetComponentInChildren<Image>().color = Color.white;
            handTip.position = startPos;
            // Becoming the last sibling draws the hand above its siblings.
            handTip.transform.SetAsLastSibling();

            // One loop is a 0.2 s fade-in, a move lasting during, a 0.2 s fade-out and a 0.2 s
            // pause. With during = 1 a loop lasts 1.6 s. SetLoops(-1) repeats it until HideHandTip
            // or the next ShowHandTip kills it.
            m_HandTipQue = DOTween.Sequence();
            m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(1, 0.2f));
            m_HandTipQue.Append(handTip.DOMove(endPos, during).SetEase(Ease.OutSine));
            m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(0, 0.2f));
            m_HandTipQue.AppendInterval(0.2f);

            m_HandTipQue.SetLoops(-1);
            m_HandTipQue.Play();
        }

        public void HideHandClickTip()
        {
            handClickTip.gameObject.SetActive(false);
        }

        public void ShowHandClickTip(Vector3 pos)
        {
            handClickTip.transform.SetAsLastSibling();
            handClickTip.transform.position = pos;
            handClickTip.gameObject.SetActive(true);
        }

        /// <summary>
        /// Coroutine: blocks input for delay seconds, brings in the first plate, then drops the
        /// store, home and more-games buttons to y = -60, 0.1 s apart.
        /// </summary>
        public IEnumerator ShowUI(float delay = 0f)
        {
            BlockLayer.Show("BlockLayer2");
            yield return new WaitForSeconds(delay);

            ShowNextPlate();
            BlockLayer.Remove();
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");

            btnStore.DOAnchorPosY( -60f, 0.2f).SetEase(Ease.OutBack);
            btnHome.DOAnchorPosY( -60f, 0.2f).SetEase(Ease.OutBack).SetDelay( 0.1f );
            btnMoregame.DOAnchorPosY( -60f, 0.2f).SetEase(Ease.OutBack).SetDelay( 0.2f );
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0.2f);
        }

        public void ShowSecondBar( int index ) {
            // The index is a position in SecondIcons as collected in Awake.
            ShowSecondBar( SecondIcons [index].GetComponent < RectTransform > () );
        }

        public void ShowSecondBar(RectTransform bar)
        {
            BlockLayer.Show("BlockLayer2");
            // Any previously shown group is moved out first, so the content only ever holds the
            // new bar.
            ClearSecondBarContent();
            secondBar.gameObject.SetActive(true);
            secondBar.GetComponent<SecondScrollView>().Show(0.5f);

            bar.gameObject.SetActive(true);
            bar.SetParent(m_SecondContent);
            bar.localScale = Vector3.one;
            // The group starts shifted left by half its width, e.g. x = -500 for a width of 1000,
            // and slides to 0 further down.
            bar.anchoredPosition = new Vector2(-bar.sizeDelta.x / 2, 0);

            // With a left pivot and the content as wide as the group, the scroll view starts at
            // the group's left edge.
            m_SecondContent.pivot = new Vector2(0, 0.5f);
            m_SecondContent.sizeDelta = new Vector2(bar.sizeDelta.x, m_SecondContent.sizeDelta.y);
            m_SecondContent.anchoredPosition = Vector2.zero;
            // DOKill cancels tweens still running from an earlier show or hide, so calls in quick
            // succession do not stack moves.
            secondBar.DOKill();

            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 1f);
            // The bar rises after 1 s and arrives at about 1.4 s; input is unblocked only then.
            secondBar.DOAnchorPosY(416f, 0.4f).SetEase(Ease.OutBack).SetDelay(1f).OnComplete(()=>
            {
                BlockLayer.Remove();
            });

            bar.DOKill();
            // The icons start sliding at 1.4 s, as the bar arrives.
            bar.DOAnchorPosX(0, 0.75f).SetEase(Ease.InOutSine).SetDelay(1.4f);
        }

        public void HideSecondBar()
        {
            BlockLayer.Show("BlockLayer2");
            secondBar.DOKill();
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0.4f);
            secondBar.GetComponent<SecondScrollView>().Hide();
            // Once the bar has slid down, every toggle in the content is turned off.
            // allowSwitchOff is set to true for this and back to false afterwards. Each child of a
            // group needs a Toggle, and each group needs a ToggleGroup.
            secondBar.DOAnchorPosY(-284f, 0.4f).SetEase(Ease.InBack).SetDelay(0.4f).OnComplete(()=>
            {
                for (int i = 0; i < m_SecondContent.childCount; i++)
                {
                    var toggleGroup = m_SecondContent.GetChild(i).GetComponent<ToggleGroup>();
                    toggleGroup.allowSwitchOff = true;
                    foreach(Transform child in m_SecondContent.GetChild(i))
                    {
                        child.GetComponent<Toggle>().isOn = false;
                    }
                    toggleGroup.allowSwitchOff = false;
                }

                BlockLayer.Remove();
                secondBar.gameObject.SetActive(false);
                secondBar.transform.Find("CloseBtn").gameObject.SetActive(false);
            });

            // This runs right away, before the slide-down callback, so the Confirmed handler still
            // sees the user's selected toggles. It reads child 0, so the content must not be
            // empty.
            var tmp = m_SecondContent.GetChild(0);
            // For a group named "HairIcons" this gives "OnHairConfirmed"; the handler is called
            // without an argument.
            var str = "On" + tmp.name.Substring(0, tmp.name.Length - 5) + "Confirmed";
            var type = typeof(GameViewController);
            var method = type.GetMethods();
            bool tag = false;
            foreach (var d in method)
            {
                if (d.Name == str)
                {
                    tag = true;
                    break;
                }
            }
            if (tag)
            {
				LevelPageManager.Instance.gameViewController.SendMessage (str);
            }
            else
            {
				Debug.LogWarning ("public void " + str + "() {} // method required!");
            }
        }

        private void ClearSecondBarContent()
        {
            // Only child 0 is moved out; that is enough, since ShowSecondBar keeps one group in
            // the content.
            if (m_SecondContent.childCount > 0)
            {
                var child = m_SecondContent.GetChild(0) as RectTransform;
                child.SetParent(transform);
                // The group goes back under this controller and is parked off-screen and inactive
                // until it is shown again.
                child.anchoredPosition = new Vector2(2000, 2000);
                child.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// 依序將碗移出畫面 (移到下一個隱藏的碗) ，移出後並不會回到原始點
        /// </summary>
        public bool ShowNextPlate()
        {
            // The next plate slides in by -768 after 1.3 s, and the current plate slides out by
            // +768 after 0.5 s and is deactivated. So the old plate leaves before the new one
            // arrives.
            float delay = 0.5f;
            RectTransform nowPlate = null;
            RectTransform nextPlate = null;

            // With 3 plates: from -1, plate 0 comes in and true is returned. From 2, the next
            // index equals the count, so plate 2 only leaves, the index stays 2 and false is
            // returned.
            var nextIndex = _nowPlateIndex + 1;
            if (nextIndex < platesCount) {
                if (_nowPlateIndex >= 0) {
                    nowPlate = bottomPlatesParent.GetChild(_nowPlateIndex).GetComponent<RectTransform>();
                }
                nextPlate = bottomPlatesParent.GetChild(nextIndex).GetComponent<RectTransform>();

                nextPlate.gameObject.SetActive(true);
            } else if (nextIndex == platesCount) {
                nowPlate = bottomPlatesParent.GetChild(_nowPlateIndex).GetComponent<RectTransform>();
            }


            if (nextPlate) {
                nextPlate.DOAnchorPosX( -768f, 0.7f).SetRelative().SetDelay( 0.8f + delay);
                // The index advances only when a new plate actually comes in.
                ++_nowPlateIndex;

                AudioManager.Instance.PlaySoundEffect("tray_in", 1f, 0.8f + delay);
            }
            if (nowPlate) {
                nowPlate.DOAnchorPosX( 768f, 0.7f).SetRelative().SetDelay( delay).OnComplete(() => {
                    nowPlate.gameObject.SetActive(false);
                });

                AudioManager.Instance.PlaySoundEffect("tray_out", 1f, delay);
            }

            return nextPlate ? true : false;
        }

        /// <summary>
        /// 讓碗移動到下一個隱藏碗的位置
        /// </summary>
        public void NextPlate() {
            ShowNextPlate();
        }

        public void HidePlate() {
            // Chooses the current plate the same way as ShowNextPlate, but brings in no new plate,
            // leaves _nowPlateIndex unchanged and plays no sound. Before any plate has been shown,
            // nothing moves.
            float delay = 0.5f;
            RectTransform nowPlate = null;

            var nextIndex = _nowPlateIndex + 1;
            if (nextIndex < platesCount) {
                if (_nowPlateIndex >= 0) {
                    nowPlate = bottomPlatesParent.GetChild(_nowPlateIndex).GetComponent<RectTransform>();
                }
            } else if (nextIndex == platesCount) {
                nowPlate = bottomPlatesParent.GetChild(_nowPlateIndex).GetComponent<RectTransform>();
            }

            if (nowPlate) {
                nowPlate.DOAnchorPosX( 768f, 0.7f).SetRelative().SetDelay( delay).OnComplete(() => {
                    nowPlate.gameObject.SetActive(false);
                });
            }
        }

    }
}
