/*
 * Runs a level's in-game UI. Awake finds the buttons, bottom plates, tool-icon rows and hint hands
 * by scene path and wires each icon button. Later calls animate them with DOTween. Plates under
 * BottomPlates slide in one at a time, tracked by _nowPlateIndex. An icon row is moved into the
 * scrolling second bar's content while it is shown. Clicks and the bar's closing are forwarded to
 * GameViewController by building a method name from the row's name and calling SendMessage only if
 * a public method with that name exists. ShowUI, ShowSecondBar and HideSecondBar show BlockLayer
 * while they animate and remove it later.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

namespace Level4
{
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
        [HideInInspector]
        public RectTransform m_SecondContent;
        [HideInInspector]
        public RectTransform handTip;
        [HideInInspector]
        public RectTransform handClickTip;
        [HideInInspector]
        public RectTransform bottomPlatesParent;
        [Header("【自动查找Bottom_Anchor/SecondIcons】")]
        public HorizontalLayoutGroup[] SecondIcons;
        [Header("【自动查找SecondIcons】")]
        public BaseTool[] tools;
        [HideInInspector]
        public int platesCount;

        /// <summary>
        /// A value of -1 means no plate has slid in yet; ShowNextPlate raises it by one per new
        /// plate.
        /// </summary>
        private int _nowPlateIndex = -1;

        /// <summary>
        /// The hand hint's looping sequence, kept so it can be killed before a restart and only one
        /// loop runs.
        /// </summary>
        private Sequence m_HandTipQue;

        private void Awake()
        {
            btnHome = GameObject.Find("HomeBtn").GetComponent<RectTransform>();
            btnStore = GameObject.Find("StoreBtn").GetComponent<RectTransform>();
            btnMoregame = GameObject.Find("MoreBtnInGame").GetComponent<RectTransform>();

            // platesCount is the number of direct children, and each child is one plate in display
            // order.
            bottomPlatesParent = transform.Find("Bottom_Anchor/BottomPlates").GetComponent<RectTransform>();
            if (bottomPlatesParent != null)
                platesCount = bottomPlatesParent.childCount;

            handTip = transform.Find("HandUITip").GetComponent<RectTransform>();
            handClickTip = transform.Find("HandClickTip").GetComponent<RectTransform>();
            secondBar = transform.Find("Bottom_Anchor/SecondBar").GetComponent<RectTransform>();
            m_SecondContent = secondBar.Find("ScrollBar/Viewport/Content").GetComponent<RectTransform>();

            // includeInactive is true, so tools on plates that have not slid in yet are found too.
            tools = bottomPlatesParent.GetComponentsInChildren<BaseTool>(true);
            Transform TransSecondIcons = transform.Find("Bottom_Anchor/SecondIcons");
            if(TransSecondIcons != null)
                SecondIcons = TransSecondIcons.GetComponentsInChildren<HorizontalLayoutGroup>();

            // Register toolbox popup methods based on SecondIcons gameobject name.
            if (SecondIcons != null)
            {
                foreach (HorizontalLayoutGroup hl in SecondIcons)
                {
                    // Rows start hidden; ShowSecondBar activates and reparents the one it shows.
                    hl.gameObject.SetActive(false);

                    foreach (Transform child in hl.transform)
                    {
                        // Every child of a row is expected to carry a ToolIconButton.
                        ToolIconButton btn = child.GetComponent<ToolIconButton>();
                        // Clears earlier listeners, so each click runs only the two added below,
                        // in order.
                        btn.onClickEvent.RemoveAllListeners();
                        btn.onClickEvent.AddListener(() =>
                        {
                            // The lambda captures the row, so a button in row "FruitIcons" calls
                            // "OnChangeFruit".
                            string methodName = "OnChange" + hl.name.Substring(0, hl.name.Length - 5);
            
                            System.Type type = typeof(GameViewController);
                            // GetMethods returns public methods only. A missing handler therefore
                            // gives the warning below, which names the signature to add.
                            System.Reflection.MethodInfo[] methods = type.GetMethods();
                            bool result = false;
                            foreach (System.Reflection.MethodInfo method in methods)
                            {
                                if (method.Name == methodName)
                                {
                                    result = true;
                                    break;
                                }
                            }
                    
                            if (result)
                                LevelPageManager.Instance.gameViewController.SendMessage(methodName, btn.gameObject);
                            else
                                Debug.LogWarning("public void " + methodName + "(GameObject go) {} // method required!");
                        });
                        // Runs after the forwarding listener and starts the second bar's
                        // close-button animation.
                        btn.onClickEvent.AddListener(() =>
                        {
                            secondBar.GetComponent<SecondScrollView>().CloseBtnAnimation();
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Unlocks every ToolIconButton in every row, inactive ones included, passing false to
        /// Unlock.
        /// </summary>
        public void UnlockToolsAndDecoras()
        {
            foreach (HorizontalLayoutGroup icons in SecondIcons)
            {
                UnlockToolIcons(icons.GetComponent<RectTransform>());
            }
        }

        private void UnlockToolIcons(Transform icons)
        {
            if (icons)
            {
                ToolIconButton[] buttons = icons.GetComponentsInChildren<ToolIconButton>(true);
                foreach (ToolIconButton button in buttons)
                {
                    button.Unlock(false);
                }
            }
        }

        /// <summary>
        /// Unlocks only the tools sold under the Full_Level shop type; other tools keep their
        /// state.
        /// </summary>
        public void UnlockLevels()
        {
            foreach (BaseTool tool in tools)
            {
                if (tool.iapShopType == IapPopUp.IapShopType.Full_Level)
                {
                    tool.Unlock();
                }
            }
        }

        public void HideHandTip()
        {
            // Kill(false) stops the loop where it is rather than jumping it to its end state.
            m_HandTipQue.Kill(false);
            handTip.gameObject.SetActive(false);
        }

        public void ShowHandTip(Vector3 startPos, Vector3 endPos, float during)
        {
            m_HandTipQue.Kill(false);
            handTip.gameObject.SetActive(true);
            // The colour is reset to opaque white, because a loop killed mid-fade could leave the
            // image transparent.
            handTip.GetComponentInChildren<Image>().color = Color.white;
            handTip.position = startPos;
            // Moves the hand to the end of its parent's children so it draws over its siblings.
            handTip.transform.SetAsLastSibling();

            // One cycle fades in over 0.2s, moves for the given time, fades out over 0.2s and
            // waits 0.2s. With a time of 1, each cycle is 1.6s. Loops of -1 repeat it until
            // HideHandTip or the next ShowHandTip kills it.
            m_HandTipQue = DOTween.Sequence();
            m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(1f, 0.2f));
            m_HandTipQue.Append(handTip.DOMove(endPos, during).SetEase(Ease.OutSine));
            m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(0f, 0.2f));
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
            handClickTip.SetAsLastSibling();
            handClickTip.transform.position = pos;
            handClickTip.gameObject.SetActive(true);
        }

        /// <summary>
        /// A coroutine, so the caller must start it. Input is blocked only for the delay, then the
        /// first plate is requested and the three top buttons drop to y -60 at 0.1s intervals.
        /// </summary>
        public System.Collections.IEnumerator ShowUI(float delay = 0)
        {
            BlockLayer.Show("BlockLayer2");

            yield return new WaitForSeconds(delay);

            ShowNextPlate();

            BlockLayer.Remove(0f);

            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0f);

            btnStore.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack);
            btnHome.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack).SetDelay(0.1f);
            btnMoregame.DOAnchorPosY(-60, 0.2f).SetEase(Ease.OutBack).SetDelay(0.2f);
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0.2f);
        }

        public void ShowSecondBar(int index)
        {
            // index selects from SecondIcons in the order Awake found the rows.
            ShowSecondBar(SecondIcons[index].GetComponent<RectTransform>());
        }

        public void ShowSecondBar(RectTransform bar)
        {
            BlockLayer.Show("BlockLayer2");

            // Returns any previously shown row to this object first, so the content holds one row
            // at a time.
            ClearSecondBarContent();

            secondBar.gameObject.SetActive(true);
            secondBar.GetComponent<SecondScrollView>().Show(0.5f);

            bar.gameObject.SetActive(true);
            bar.SetParent(m_SecondContent);
            bar.localScale = Vector3.one;
            // The row starts half its width to the left and later slides to x 0. The content is
            // pivoted left and given the row's width so the scroll view spans exactly this row.
            bar.anchoredPosition = new Vector2(-bar.sizeDelta.x / 2, 0f);
            m_SecondContent.pivot = new Vector2(0f, 0.5f);
            m_SecondContent.sizeDelta = new Vector2(bar.sizeDelta.x, m_SecondContent.sizeDelta.y);
            m_SecondContent.anchoredPosition = Vector2.zero;

            secondBar.DOKill();
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 1f);
            // The bar rises to y 416 after 1s and takes 0.4s, so input is unblocked at 1.4s. The
            // row's 0.75s slide starts then, so it is still moving after input returns.
            secondBar.DOAnchorPosY(416f, 0.4f).SetDelay(1f).SetEase(Ease.OutBack).OnComplete(() =>
            {
                BlockLayer.Remove(0);
            });
            
            bar.DOKill();
            bar.DOAnchorPosX(0f, 0.75f).SetDelay(1.4f).SetEase(Ease.InOutSine);
        }

        public void HideSecondBar()
        {
            BlockLayer.Show("BlockLayer2");

            secondBar.DOKill();
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0.4f);
            secondBar.GetComponent<SecondScrollView>().Hide();
            // After a 0.4s delay the bar drops to -284. On completion every toggle in the shown
            // rows is turned off. allowSwitchOff is briefly true because a ToggleGroup that
            // forbids it keeps one toggle on.
            secondBar.DOAnchorPosY(-284, 0.4f).SetDelay(0.4f).SetEase(Ease.InBack).OnComplete(() =>
            {
                foreach (Transform icons in m_SecondContent)
                {
                    ToggleGroup group = icons.GetComponent<ToggleGroup>();
                    group.allowSwitchOff = true;
                    foreach (Transform toggle in icons)
                        toggle.GetComponent<Toggle>().isOn = false;
                    group.allowSwitchOff = false;
                }

                BlockLayer.Remove(0);
                secondBar.gameObject.SetActive(false);
                secondBar.Find("CloseBtn").gameObject.SetActive(false);
            });

            // This runs at once, not after the animation. It uses the content's first child, so a
            // row must have been shown. A row named "FruitIcons" calls "OnFruitConfirmed" with no
            // argument.
            Transform bar = m_SecondContent.GetChild(0);
            string methodName = "On" + bar.name.Substring(0, bar.name.Length - 5) + "Confirmed";
            System.Type type = typeof(GameViewController);
            System.Reflection.MethodInfo[] methods = type.GetMethods();
            bool result = false;
            foreach (System.Reflection.MethodInfo method in methods)
            {
                if (method.Name == methodName)
                {
                    result = true;
                    break;
                }
            }

            if (result)
                LevelPageManager.Instance.gameViewController.SendMessage(methodName);
            else
                Debug.LogWarning("public void " + methodName + "() {} // method required!");
        }

        /// <summary>
        /// Parks the row under this object far off-screen and inactive. Only the first child is
        /// moved, which is enough while ShowSecondBar keeps one row in the content.
        /// </summary>
        private void ClearSecondBarContent()
        {
            if (m_SecondContent.childCount > 0)
            {
                RectTransform tempBar = m_SecondContent.GetChild(0) as RectTransform;
                tempBar.SetParent(transform);
                tempBar.anchoredPosition = new Vector2(2000f, 2000f);
                tempBar.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// With three plates, the first call slides in plate 0 and sets the index to 0. The third
        /// call swaps plate 1 for plate 2. The fourth call finds index equal to platesCount, so
        /// plate 2 only slides out, the index stays 2, and false is returned. Otherwise the old
        /// plate leaves after 0.5s and the new one arrives 1.3s in, each sound timed with its
        /// plate.
        /// </summary>
        public bool ShowNextPlate()
        {
            float nextPlateDuring = 0.5f;
            RectTransform nowPlate = null;
            RectTransform nextPlate = null;
            int index = _nowPlateIndex + 1;
            if (index < platesCount)
            {
                if (_nowPlateIndex >= 0)
                    nowPlate = bottomPlatesParent.GetChild(_nowPlateIndex).GetComponent<RectTransform>();
                nextPlate = bottomPlatesParent.GetChild(index).GetComponent<RectTransform>();
                nextPlate.gameObject.SetActive(true);
            }
            else if (index == platesCount)
            {
                nowPlate = bottomPlatesParent.GetChild(_nowPlateIndex).GetComponent<RectTransform>();
            }

            if (nextPlate)
            {
                // The move is relative: incoming plates shift 768 to the left and outgoing ones
                // 768 to the right, then are deactivated.
                nextPlate.DOAnchorPosX((-1) * 768, 0.7f).SetRelative().SetDelay(0.8f + nextPlateDuring);
                _nowPlateIndex++;
                AudioManager.Instance.PlaySoundEffect("tray_in", 1f, 0.8f + nextPlateDuring);
            }

            if (nowPlate)
            {
                nowPlate.DOAnchorPosX(768, 0.7f).SetRelative().OnComplete(() =>
                {
                    nowPlate.gameObject.SetActive(false);
                }).SetDelay(nextPlateDuring);
                AudioManager.Instance.PlaySoundEffect("tray_out", 1f, nextPlateDuring);
            }

            // Returns true only when a new plate was brought in, which tells the caller whether
            // plates remain.
            if (nextPlate)
                return true;
            return false;
        }

        /// <summary>
        /// A void wrapper that drops ShowNextPlate's result.
        /// </summary>
        public void NextPlate()
        {
            ShowNextPlate();
        }

        /// <summary>
        /// Slides the current plate out the same way as ShowNextPlate's outgoing half, without a
        /// sound. The index does not change and no new plate comes in.
        /// </summary>
        public void HidePlate()
        {
            float nextPlateDuring = 0.5f;
            RectTransform nowPlate = null;
            int index = _nowPlateIndex + 1;
            if (index < platesCount)
            {
                if (_nowPlateIndex >= 0)
                    nowPlate = bottomPlatesParent.GetChild(_nowPlateIndex).GetComponent<RectTransform>();
            }
            else if (index == platesCount)
            {
                nowPlate = bottomPlatesParent.GetChild(_nowPlateIndex).GetComponent<RectTransform>();
            }

            if (nowPlate)
            {
                nowPlate.DOAnchorPosX(768, 0.7f).SetRelative().OnComplete(() =>
                {
                    nowPlate.gameObject.SetActive(false);
                }).SetDelay(nextPlateDuring);
            }
        }
    }
}
