/*
 * Runs the in-game HUD for a level. Awake finds the buttons, the hint hands, the bottom plate
 * strip and the second bar, counts the plates and wires every tool icon button. Icon clicks and
 * closing the second bar build a method name from the icon group's name. A reflection check
 * confirms GameViewController has a public method by that name, and the call then goes through
 * SendMessage. Plates in the strip are shown one at a time, with _nowPlateIndex tracking the
 * current child. Each animated transition calls BlockLayer.Show first and BlockLayer.Remove(0)
 * once it settles.
 */
namespace Level2
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Reflection;
	using DG.Tweening;
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.Events;

	public class GameUIController : MonoBehaviour
	{
		[HideInInspector] public RectTransform btnHome;
		[HideInInspector] public RectTransform btnStore;
		[HideInInspector] public RectTransform btnMoregame;
		[HideInInspector] public RectTransform secondBar;
		[HideInInspector] public RectTransform m_SecondContent;
		[HideInInspector] public RectTransform handTip;
		[HideInInspector] public RectTransform handClickTip;
		[HideInInspector] public RectTransform bottomPlatesParent;

		[Header("【自动查找Bottom_Anchor/SecondIcons】")]
		public HorizontalLayoutGroup[] SecondIcons;

		[Header("【自动查找SecondIcons】")]
		public BaseTool[] tools;

		private Sequence m_HandTipQue;
		/// <summary>
		/// -1 means no plate is on screen yet, so the first ShowNextPlate only slides child 0 in.
		/// </summary>
		private int _nowPlateIndex = -1;

        [HideInInspector]
		public int platesCount;
		#region 生命周期

		private void Awake()
		{
			btnHome = GameObject.Find("HomeBtn").GetComponent<RectTransform>();
            btnStore = GameObject.Find("StoreBtn").GetComponent<RectTransform>();
            btnMoregame = GameObject.Find("MoreBtnInGame").GetComponent<RectTransform>();
			bottomPlatesParent = transform.Find("Bottom_Anchor/BottomPlates").GetComponent<RectTransform>();
            if(bottomPlatesParent != null){
				// Counted once here; plates added to BottomPlates later are never reached by
				// ShowNextPlate.
				platesCount = bottomPlatesParent.childCount;
			}
			handTip = transform.Find("HandUITip").GetComponent<RectTransform>();
			handClickTip = transform.Find("HandClickTip").GetComponent<RectTransform>();
			secondBar = transform.Find("Bottom_Anchor/SecondBar").GetComponent<RectTransform>();
			m_SecondContent = secondBar.Find("ScrollBar/Viewport/Content").GetComponent<RectTransform>();
			tools = bottomPlatesParent.GetComponentsInChildren<BaseTool>(true);

			Transform tempIcons = transform.Find("Bottom_Anchor/SecondIcons");
			if (tempIcons != null)
			{
				// The overload without the inactive flag is used, so only active groups are
				// collected; the loop below then hides each one.
				SecondIcons = tempIcons.GetComponentsInChildren<HorizontalLayoutGroup>();
			}
			if (SecondIcons != null)
			{
				foreach (var hl in SecondIcons)
				{
					hl.gameObject.SetActive(false);
					foreach (Transform item in hl.transform)
					{
						ToolIconButton btn = item.GetComponent<ToolIconButton>();
						btn.onClickEvent.RemoveAllListeners();

						btn.onClickEvent.AddListener(() =>
						{
							// Drops the last five characters of the group name, so a group
							// "HatIcons" yields "OnChangeHat"; a name shorter than five characters
							// throws here.
							string tempMethodName = "OnChange" + hl.name.Substring(0, hl.name.Length - 5);
							Type t = typeof(GameViewController);
							// Matches by name only, so any overload with that name passes the
							// check; SendMessage then passes the clicked button's GameObject.
							MethodInfo[] tempMinfos = t.GetMethods();
							bool tempContain = false;
							for (int i = 0; i < tempMinfos.Length; i++)
							{
								if (tempMinfos[i].Name == tempMethodName)
								{
									tempContain = true;
									break;
								}
							}
							if (tempContain)
							{
								LevelPageManager.Instance.gameViewController.SendMessage(tempMethodName, btn.gameObject);
							}
							else
							{
								Debug.LogWarning("public void " + tempMethodName + "(GameObject go) {} // method required!");
							}
						});
						// Added after the dispatch listener, so the button animation closes after
						// the GameViewController handler has run.
						btn.onClickEvent.AddListener(() =>
						{
							secondBar.GetComponent<SecondScrollView>().CloseBtnAnimation();
						});
					}
				}
			}

		}
		#endregion

		public void UnlockToolsAndDecoras()
		{
            foreach (var hl in SecondIcons)
            {
                UnlockToolIcons(hl.GetComponent<RectTransform>());
            }
        }
		private void UnlockToolIcons(Transform icons)
		{
			if (icons)
			{
				// Passing true includes inactive buttons, so icons in hidden groups are unlocked
				// too.
				foreach (ToolIconButton button in icons.GetComponentsInChildren<ToolIconButton>(true))
				{
					button.Unlock(false);
				}
			}
		}

		public void UnlockLevels()
		{
			foreach (BaseTool tool in tools)
			{
				// Only tools sold as Full_Level are unlocked; other tools keep their state.
				if (tool.iapShopType == IapPopUp.IapShopType.Full_Level)
				{
					tool.Unlock();
				}
			}
		}
		#region 提示
		public void HideHandTip()
		{
			m_HandTipQue.Kill();
			handTip.gameObject.SetActive(false);
		}
		public void ShowHandTip(Vector3 startPos, Vector3 endPos, float during)
		{
			// Killing first stops an earlier loop from fighting the new one over the same
			// transform.
			m_HandTipQue.Kill();

			handTip.gameObject.SetActive(true);
			handTip.GetComponentInChildren<Image>().color = Color.white;
			handTip.position = startPos;
			// Last sibling draws the hand above the other UI under the same parent.
			handTip.transform.SetAsLastSibling();
			m_HandTipQue = DOTween.Sequence();
			m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(1, 0.2f));
			m_HandTipQue.Append(handTip.DOMove(endPos, during).SetEase(Ease.OutSine));
			m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(0, 0.2f));
			m_HandTipQue.AppendInterval(0.2f);
			// Loops forever, each pass being fade in, move over `during` seconds, fade out and a
			// 0.2s pause, until HideHandTip or the next ShowHandTip kills it.
			m_HandTipQue.SetLoops(-1);
			m_HandTipQue.Play();
		}
		public void HideHandClickTip()
		{
			handClickTip.gameObject.SetActive(false);
		}
		public void ShowHandClickTip(Vector3 pos)
		{
			handClickTip.SetAsLastSibling();
			handClickTip.transform.position = pos;
			handClickTip.gameObject.SetActive(true);
		}
		#endregion
		#region 进入动画
		/// <summary>
		/// Coroutine: input is blocked during `delay`, then the first plate starts in and the three
		/// top buttons drop to y -60, staggered by 0.1s.
		/// </summary>
		public IEnumerator ShowUI(float delay = 0)
		{
			BlockLayer.Show("BlockLayer2");
			yield return new WaitForSeconds(delay);
			ShowNextPlate();
			BlockLayer.Remove(0);
			AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0);
			btnStore.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack);
			btnHome.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack).SetDelay(0.1f);
			btnMoregame.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack).SetDelay(0.2f);
			AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.2f);
		}
		#endregion

		#region 二级标签
		public void ShowSecondBar(int index)
		{
			ShowSecondBar(SecondIcons[index].GetComponent<RectTransform>());
		}
        /// <summary>
        /// Timeline: the bar rises to y 416 after 1s and releases the block on arrival, then at
        /// 1.4s the group slides in from the left.
        /// </summary>
        public void ShowSecondBar(RectTransform bar)
        {
			BlockLayer.Show("BlockLayer2");
			ClearSecondBarContent();
			secondBar.gameObject.SetActive(true);
			secondBar.GetComponent<SecondScrollView>().Show(0.5f);

			bar.gameObject.SetActive(true);
			// The group is reparented into the scroll content; ClearSecondBarContent hands it back
			// to this object on the next show.
			bar.SetParent(m_SecondContent);
			bar.localScale = Vector3.one;
			// Starts the group half its width to the left, e.g. width 600 gives x -300, so it
			// slides 300 units to x 0.
			bar.anchoredPosition = new Vector2(-bar.sizeDelta.x / 2, 0);
			m_SecondContent.pivot = new Vector2(0, 0.5f);
			m_SecondContent.sizeDelta = new Vector2(bar.sizeDelta.x, m_SecondContent.sizeDelta.y);
            m_SecondContent.anchoredPosition = Vector2.zero;

			// DOKill does not complete the killed tween, so a pending hide's OnComplete cannot
			// deactivate the bar that is being reopened.
			secondBar.DOKill();
			AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 1f);
			secondBar.DOAnchorPosY(416, 0.4f).SetDelay(1).SetEase(Ease.OutBack).OnComplete(() =>
			{
				BlockLayer.Remove(0);
			});

			bar.DOKill();
			bar.DOAnchorPosX(0, 0.75f).SetDelay(1.4f).SetEase(Ease.InOutSine);
		}

		/// <summary>
		/// The confirm message is sent at once, while the bar is still sliding down to y -284.
		/// </summary>
		public void HideSecondBar()
		{
			BlockLayer.Show("BlockLayer2");
			secondBar.DOKill();

			AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.4f);
			secondBar.GetComponent<SecondScrollView>().Hide();
			//把支持列表退回默认状态
			secondBar.DOAnchorPosY(-284, 0.4f).SetDelay(0.4f).SetEase(Ease.InBack).OnComplete(() =>
			{
				foreach (Transform temp in m_SecondContent)
				{
					ToggleGroup tg = temp.GetComponent<ToggleGroup>();
					// Switch-off is allowed just long enough to turn every toggle off, then
					// restored so the group again keeps one selected.
					tg.allowSwitchOff = true;
					foreach (Transform child in temp)
					{
						Toggle tl = child.GetComponent<Toggle>();
						tl.isOn = false;
					}
					tg.allowSwitchOff = false;
				}
				BlockLayer.Remove(0);
				secondBar.gameObject.SetActive(false);
				secondBar.Find("CloseBtn").gameObject.SetActive(false);
			});

			// Reads the group that ShowSecondBar parked here; "HatIcons" gives "OnHatConfirmed",
			// and an empty content throws.
			Transform barChild = m_SecondContent.GetChild(0);
			string tempMethodName = "On" + barChild.name.Substring(0, barChild.name.Length - 5) + "Confirmed";
			Type t = typeof(GameViewController);
			MethodInfo[] tempMinfos = t.GetMethods();
			bool tempContain = false;
			for (int i = 0; i < tempMinfos.Length; i++)
			{
				if (tempMinfos[i].Name == tempMethodName)
				{
					tempContain = true;
					break;
				}
			}
			if (tempContain)
			{
				LevelPageManager.Instance.gameViewController.SendMessage(tempMethodName);
			}
			else
			{
				Debug.LogWarning("public void " + tempMethodName + "() {} // method required!");
			}
		}
		#endregion
		/// <summary>
		/// Only child 0 is parked, which is all ShowSecondBar adds; it goes to (2000, 2000) under
		/// this object, inactive.
		/// </summary>
		private void ClearSecondBarContent()
		{
			//移除上次显示的内容
			if (m_SecondContent.childCount > 0)
			{
				RectTransform t = m_SecondContent.GetChild(0) as RectTransform;
				t.SetParent(transform);
				t.anchoredPosition = new Vector2(2000, 2000);
				t.gameObject.SetActive(false);
			}
		}
		#region 盘子制作相关

		private const float ANIM_DELAY = 0.5f;
		/// <summary>
		/// Slides are relative: the current plate moves +768 after 0.5s and the next one moves -768
		/// after 1.3s. With 3 plates, index -1 brings in plate 0, index 0 swaps plates 0 and 1, and
		/// index 2 only slides plate 2 out. Returns whether a new plate came in.
		/// </summary>
		public bool ShowNextPlate()
		{
			float delay = ANIM_DELAY;
			RectTransform nowPlate = null;
			RectTransform nextPlate = null;
			var nextIndex = _nowPlateIndex + 1;
			if (nextIndex < platesCount)
			{
				if (_nowPlateIndex >= 0)
					nowPlate = bottomPlatesParent.GetChild(_nowPlateIndex).GetComponent<RectTransform>();

				nextPlate = bottomPlatesParent.GetChild(nextIndex).GetComponent<RectTransform>();
				nextPlate.gameObject.SetActive(true);
			}
			else if (nextIndex == platesCount)
			{
				// last Index
				nowPlate = bottomPlatesParent.GetChild(_nowPlateIndex).GetComponent<RectTransform>();
			}

			if (nextPlate)
			{
				nextPlate.DOAnchorPosX(-768, 0.7f).SetRelative().SetDelay(0.8f + delay);
				// The index advances only when a next plate exists, so after the last plate it
				// stays at platesCount - 1.
				_nowPlateIndex++;
				AudioManager.Instance.PlaySoundEffect("tray_in", 1f, 0.8f + delay);
			}
			if (nowPlate)
			{
				nowPlate.DOAnchorPosX(768, 0.7f).SetRelative().OnComplete(() =>
				{
					nowPlate.gameObject.SetActive(false);
				}).SetDelay(delay);
				AudioManager.Instance.PlaySoundEffect("tray_out", 1f, delay);
			}
			return nextPlate;
		}

		public void NextPlate()
		{
			ShowNextPlate();
		}

		/// <summary>
		/// Slides the current plate out like ShowNextPlate but never advances _nowPlateIndex, and
		/// it moves nothing while the index is -1.
		/// </summary>
		public void HidePlate()
		{
			float delay = ANIM_DELAY;
			RectTransform nowPlate = null;
			var nextIndex = _nowPlateIndex + 1;
			if (nextIndex < platesCount)
			{
				if (_nowPlateIndex >= 0)
					nowPlate = bottomPlatesParent.GetChild(_nowPlateIndex).GetComponent<RectTransform>();
			}
			else if (nextIndex == platesCount)
			{
				nowPlate = bottomPlatesParent.GetChild(_nowPlateIndex).GetComponent<RectTransform>();
			}

			if (nowPlate)
			{
				nowPlate.DOAnchorPosX(768, 0.7f).SetRelative().OnComplete(() =>
				{
					nowPlate.gameObject.SetActive(false);
				}).SetDelay(delay);
			}
		}
		#endregion
	}
}
