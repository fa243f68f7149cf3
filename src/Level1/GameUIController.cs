/*
 * Runs a level's bottom UI: plates that slide in and out sideways one at a time, a pop-up second
 * bar that holds one icon row at a time, hand hints, and the top buttons' drop-in. Awake finds
 * every element by fixed scene paths. It also wires each icon button in the rows under SecondIcons
 * so that a click looks up a method on GameViewController, named from the row's name, and calls it
 * through SendMessage. ShowSecondBar moves a row into the scroll content, and HideSecondBar reads
 * that same first child to pick its confirm message, so a bar must be shown before it is hidden.
 * ShowNextPlate and HidePlate share _nowPlateIndex.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Level1
{
    public class GameUIController : MonoBehaviour
    {
        [HideInInspector] public RectTransform btnHome, btnStore, btnMoregame, secondBar,
            m_SecondContent, handTip, handClickTip, bottomPlatesParent;

        /// <summary>
        /// Looping hand-swipe tween; it is killed before each restart and on hide so only one loop
        /// drives handTip.
        /// </summary>
        Sequence m_HandTipQue;
        [Header("【自动查找Bottom_Anchor/SecondIcons】")]
        public HorizontalLayoutGroup[] SecondIcons;
        /// <summary>
        /// Filled in Awake from the BaseTool components under the bottom plates, inactive plates
        /// included.
        /// </summary>
        [Header("【自动查找SecondIcons】")] public BaseTool[] tools;
        /// <summary>
        /// -1 means no plate is shown yet, so the first ShowNextPlate brings child 0 in without
        /// moving any plate out.
        /// </summary>
        private int _nowPlateIndex = -1;
        /// <summary>
        /// Read once in Awake from BottomPlates' child count; plates added later are not counted.
        /// </summary>
        [HideInInspector] public int platesCount;

        private void Awake()
        {
            btnHome = GameObject.Find("HomeBtn").GetComponent<RectTransform>();
            btnStore = GameObject.Find("StoreBtn").GetComponent<RectTransform>();
            btnMoregame = GameObject.Find("MoreBtnInGame").GetComponent<RectTransform>();
            bottomPlatesParent = transform.Find("Bottom_Anchor/BottomPlates").GetComponent<RectTransform>();
            if (bottomPlatesParent != null)
            {
                platesCount = bottomPlatesParent.childCount;
            }

            handTip = transform.Find("HandUITip").GetComponent<RectTransform>();
            handClickTip = transform.Find("HandClickTip").GetComponent<RectTransform>();

            secondBar = transform.Find("Bottom_Anchor/SecondBar").GetComponent<RectTransform>();
            m_SecondContent = secondBar.Find("ScrollBar/Viewport/Content").GetComponent<RectTransform>();

            // includeInactive is true so tools on plates that are still hidden are found too.
            tools = bottomPlatesParent.GetComponentsInChildren<BaseTool>(true);
            var containTrans = transform.Find("Bottom_Anchor/SecondIcons");
            if (containTrans != null)
            {
                // Without includeInactive only active rows are found, so rows must be active at
                // Awake; each one is deactivated just below.
                SecondIcons = containTrans.GetComponentsInChildren<HorizontalLayoutGroup>();
            }

            // 添加事件监听
            if (SecondIcons != null)
            {
                foreach (var hl in SecondIcons)
                {
                    // A row stays hidden until ShowSecondBar moves it into the second bar.
                    hl.gameObject.SetActive(false);
                    foreach (Transform toggle in hl.transform)
                    {
                        // Every direct child of a row is expected to carry a ToolIconButton.
                        var btn = toggle.GetComponent<ToolIconButton>();
                        btn.onClickEvent.RemoveAllListeners();
                        btn.onClickEvent.AddListener(() =>
                        {
                            // Drops the last five characters of the row name: a row named
                            // "HairIcons" gives "OnChangeHair". A name shorter than five
                            // characters makes Substring throw.
                            var methodName = "OnChange" + hl.name.Substring(0, hl.name.Length - 5);
                            var type = typeof(GameViewController);
                            // GetMethods returns only public methods, so a non-public handler with
                            // this name is not found and the warning is logged instead.
                            var methodInfos = type.GetMethods();
                            bool hasMethod = false;
                            foreach (var m in methodInfos)
                            {
                                if (m.Name == methodName)
                                {
                                    hasMethod = true;
                                    break;
                                }
                            }

                            if (hasMethod)
                            {
                                // The clicked button's GameObject is passed as the handler's
                                // argument.
                                LevelPageManager.Instance.gameViewController.SendMessage(methodName, btn.gameObject);
                            }
                            else
                            {
                                Debug.LogWarning("public void " + methodName + "(GameObject go) {} // method required!");
                            }
                        });
                        // Runs after the dispatch listener on every click.
                        btn.onClickEvent.AddListener(() =>
                        {
                            secondBar.GetComponent<SecondScrollView>().CloseBtnAnimation();
                        });
                    }
                }
            }
        }

        public void UnlockToolsAndDecoras()
        {
            // Unlocks every ToolIconButton in every row, hidden ones included, with Unlock(false).
            foreach (var hl in SecondIcons)
            {
                UnlockToolIcons(hl.GetComponent<RectTransform>());
            }
        }

        private void UnlockToolIcons(Transform icons)
        {
            // Unity's bool conversion skips a null or destroyed transform.
            if (icons)
            {
                foreach (var levelIcon in icons.GetComponentsInChildren<ToolIconButton>(true))
                {
                    levelIcon.Unlock(false);
                }
            }
        }

        public void UnlockLevels()
        {
            // Only tools whose shop type is Full_Level are unlocked.
            foreach (var tool in tools)
            {
                if (tool.iapShopType == IapPopUp.IapShopType.Full_Level)
                {
                    tool.Unlock();
                }
            }
        }

        public void HideHandTip()
        {
            // Kill(false) stops the loop where it is instead of jumping to its end.
            m_HandTipQue.Kill(false);
            handTip.gameObject.SetActive(false);
        }

        public void ShowHandTip(Vector3 startPos, Vector3 endPos, float during)
        {
            Debug.Log("ShowHandTip");
            m_HandTipQue.Kill(false);
            handTip.gameObject.SetActive(true);
            // Resets to opaque white so a loop stopped mid-fade does not leave the hand
            // transparent.
            handTip.GetComponentInChildren<Image>().color = Color.white;
            handTip.position = startPos;
            // Moving it to the last sibling draws the hand above the other UI under this parent.
            handTip.transform.SetAsLastSibling();
            m_HandTipQue = DOTween.Sequence();
            m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(1, 0.2f));
            m_HandTipQue.Append(handTip.DOMove(endPos, during).SetEase(Ease.OutSine));
            m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(0, 0.2f));
            m_HandTipQue.AppendInterval(0.2f);
            // One loop lasts during + 0.6 seconds (for during = 1, 1.6 s), and it restarts from
            // startPos until killed.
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

        public IEnumerator ShowUI(float delay = 0f)
        {
            // Input is blocked only for the delay; the block is removed as soon as the plate
            // tweens are started, not when they finish.
            BlockLayer.Show("BlockLayer2");
            yield return new WaitForSeconds(delay);
            ShowNextPlate();
            BlockLayer.Remove();
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0);
            // The three buttons drop to y = -60 at 0.1 s intervals.
            btnStore.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack);
            btnHome.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack).SetDelay(0.1f);
            btnMoregame.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack).SetDelay(0.2f);
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.2f);
        }

        public void ShowSecondBar(int index)
        {
            ShowSecondBar(SecondIcons[index].GetComponent<RectTransform>());
        }

        public void ShowSecondBar(RectTransform bar)
        {
            BlockLayer.Show("BlockLayer2");
            // Parks the previous row so the content holds a single row, which HideSecondBar reads
            // as child 0.
            ClearSecondBarContent();
            secondBar.gameObject.SetActive(true);
            secondBar.GetComponent<SecondScrollView>().Show(0.5f);
            bar.gameObject.SetActive(true);
            bar.SetParent(m_SecondContent);
            bar.localScale = Vector3.one;
            // The row starts shifted left by half its width (a row 800 wide starts at x = -400)
            // and slides to x = 0 later.
            bar.anchoredPosition = new Vector2(-bar.sizeDelta.x / 2, 0);
            // A left-middle pivot and a width equal to the row make the scroll content fit exactly
            // one row.
            m_SecondContent.pivot = new Vector2(0, 0.5f);
            m_SecondContent.sizeDelta = new Vector2(bar.sizeDelta.x, m_SecondContent.sizeDelta.y);
            m_SecondContent.anchoredPosition = Vector2.zero;
            secondBar.DOKill();
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 1f);
            // The bar rises to y = 416 after one second, so input stays blocked for about 1.4 s.
            secondBar.DOAnchorPosY(416, 0.4f).SetDelay(1f).SetEase(Ease.OutBack).OnComplete(() =>
            {
                BlockLayer.Remove();
            });
            bar.DOKill();
            // The slide starts at 1.4 s, when the rise ends.
            bar.DOAnchorPosX(0, 0.75f).SetDelay(1.4f).SetEase(Ease.InOutSine);
        }

        public void HideSecondBar()
        {
            BlockLayer.Show("BlockLayer2");
            secondBar.DOKill();
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.4f);
            secondBar.GetComponent<SecondScrollView>().Hide();
            // Toggles are reset only once the bar has dropped to y = -284, about 0.8 s after the
            // call.
            secondBar.DOAnchorPosY(-284, 0.4f).SetDelay(0.4f).SetEase(Ease.InBack).OnComplete(() =>
            {
                foreach (RectTransform v in m_SecondContent)
                {
                    var toggleGroup = v.GetComponent<ToggleGroup>();
                    // Switch-off is allowed for a moment so that every toggle in the group can be
                    // turned off, then it is restored.
                    toggleGroup.allowSwitchOff = true;
                    foreach (Transform toggle in v)
                    {
                        toggle.GetComponent<Toggle>().isOn = false;
                    }

                    toggleGroup.allowSwitchOff = false;
                }
                BlockLayer.Remove();
                secondBar.gameObject.SetActive(false);
                secondBar.Find("CloseBtn").gameObject.SetActive(false);
            });
            // The row is still in the content here because the reset runs in the tween's
            // completion. A row named "HairIcons" gives "OnHairConfirmed".
            var child = m_SecondContent.GetChild(0);
            var methodName = "On" + child.name.Substring(0, child.name.Length - 5) + "Confirmed";
            var type = typeof(GameViewController);
            var methodInfos = type.GetMethods();
            bool hasMethod = false;
            foreach (var m in methodInfos)
            {
                if (m.Name == methodName)
                {
                    hasMethod = true;
                    break;
                }
            }

            if (hasMethod)
            {
                // Sent at once, with no argument, before the bar has finished hiding.
                LevelPageManager.Instance.gameViewController.SendMessage(methodName);
            }
            else
            {
                Debug.LogWarning("public void " + methodName + "() {} // method required!");
            }
        }

        private void ClearSecondBarContent()
        {
            if (m_SecondContent.childCount > 0)
            {
                var selectedTool = m_SecondContent.GetChild(0) as RectTransform;
                selectedTool.SetParent(transform);
                // The row is moved back under this object, far off screen and inactive, until it
                // is shown again.
                selectedTool.anchoredPosition = new Vector2(2000, 2000);
                selectedTool.gameObject.SetActive(false);
            }
        }

        static TweenCallback pl;

        /// <summary>
        /// With three plates, the first call brings plate 0 in and returns true. When plate 2 is
        /// current, plateIndex equals platesCount, so plate 2 only slides out, the index stays 2
        /// and false is returned.
        /// </summary>
        public bool ShowNextPlate()
        {
            float t = 0.5f;
            RectTransform nowPlate = null;
            RectTransform nextPlate = null;
            var plateIndex = _nowPlateIndex + 1;
            if (plateIndex < platesCount)
            {
                if (_nowPlateIndex >= 0)
                {
                    nowPlate = bottomPlatesParent.GetChild(_nowPlateIndex).GetComponent<RectTransform>();
                }

                nextPlate = bottomPlatesParent.GetChild(plateIndex).GetComponent<RectTransform>();
                nextPlate.gameObject.SetActive(true);
            }
            else if (plateIndex == platesCount)
            {
                nowPlate = bottomPlatesParent.GetChild(_nowPlateIndex).GetComponent<RectTransform>();
            }

            if (nextPlate)
            {
                // Relative move of -768 starting at 1.3 s, after the outgoing plate's 0.5 s to 1.2
                // s slide has finished.
                nextPlate.DOAnchorPosX(-768, 0.7f).SetRelative().SetDelay(0.8f + t);
                // The index advances only when a next plate exists, so it never passes the last
                // plate.
                _nowPlateIndex++;
                AudioManager.Instance.PlaySoundEffect("tray_in", 1, 0.8f + t);
            }

            if (nowPlate)
            {
                // The outgoing plate moves 768 to the right and is deactivated when the tween
                // completes.
                nowPlate.DOAnchorPosX(768, 0.7f).SetRelative().OnComplete(() =>
                {
                    nowPlate.gameObject.SetActive(false);
                }).SetDelay(t);
                AudioManager.Instance.PlaySoundEffect("tray_out", 1, t);
            }

            if (nextPlate)
            {
                return true;
            }

            return false;
        }

        public void NextPlate()
        {
            // Discards ShowNextPlate's result.
            ShowNextPlate();
        }

        public void HidePlate()
        {
            // Picks the current plate the same way ShowNextPlate does, but brings no plate in and
            // leaves _nowPlateIndex unchanged, so that plate still counts as current.
            float t = 0.5f;
            RectTransform nowPlate = null;
            var plateIndex = _nowPlateIndex + 1;
            if (plateIndex < platesCount)
            {
                if (_nowPlateIndex >= 0)
                {
                    nowPlate = bottomPlatesParent.GetChild(_nowPlateIndex).GetComponent<RectTransform>();
                }
            }
            else if (plateIndex == platesCount)
            {
                nowPlate = bottomPlatesParent.GetChild(_nowPlateIndex).GetComponent<RectTransform>();
            }

            if (nowPlate)
            {
                nowPlate.DOAnchorPosX(768, 0.7f).SetRelative().OnComplete(() =>
                {
                    nowPlate.gameObject.SetActive(false);
                }).SetDelay(t);
            }
        }
    }
}
