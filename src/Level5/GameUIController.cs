/*
 * Runs the level 5 in-game UI. Awake finds the top buttons, bottom plates, hand tips and second
 * bar by fixed names, and wires every icon in each second-bar group so that a click calls a
 * GameViewController method chosen by reflection from the group name. ShowSecondBar moves one
 * group into the scroll content and slides the bar up; HideSecondBar slides it down, clears the
 * toggles and calls that group's confirm method. Bottom plates slide in one at a time, and
 * _nowPlateIndex tracks the plate on screen.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Level5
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
        public RectTransform secondBar, m_SecondContent;
        [HideInInspector]
        public RectTransform handTip;
        [HideInInspector]
        public RectTransform handClickTip;
        [HideInInspector]
        public RectTransform bottomPlatesParent;
        /// <summary>
        /// -1 means no plate has been shown yet; only ShowNextPlate moves it forward.
        /// </summary>
        private int _nowPlateIndex = -1;

        [Header("【自动查找Bottom_Anchor/SecondIcons】")]
        public HorizontalLayoutGroup[] SecondIcons;

        [Header("【自动查找SecondIcons】")]
        public BaseTool[] tools;
        /// <summary>
        /// Read once in Awake, so plates added later are never reached.
        /// </summary>
        [HideInInspector]
        public int platesCount;
        /// <summary>
        /// Looping hand-tip sequence; it is killed before each restart and on hide so that two
        /// loops never run together.
        /// </summary>
        Sequence m_HandTipQue;

        void Awake()
        {
            btnHome = GameObject.Find("HomeBtn").GetComponent<RectTransform>();
            btnStore = GameObject.Find("StoreBtn").GetComponent<RectTransform>();
            btnMoregame = GameObject.Find("MoreBtnInGame").GetComponent<RectTransform>();
            bottomPlatesParent = transform.Find("Bottom_Anchor/BottomPlates").GetComponent<RectTransform>();
            if (bottomPlatesParent != null) { platesCount = bottomPlatesParent.childCount; }

            handTip = transform.Find("HandUITip").GetComponent<RectTransform>();
            handClickTip = transform.Find("HandClickTip").GetComponent<RectTransform>();

            secondBar = transform.Find("Bottom_Anchor/SecondBar").GetComponent<RectTransform>();
            m_SecondContent = secondBar.Find("ScrollBar/Viewport/Content").GetComponent<RectTransform>();
            // true includes inactive tools, so plates not yet shown are still covered by
            // unlocking.
            tools = bottomPlatesParent.GetComponentsInChildren<BaseTool>(true);


            var icons = transform.Find("Bottom_Anchor/SecondIcons");
            if (icons != null)
            {
                // Without includeInactive, only groups active at this point are collected.
                SecondIcons = icons.GetComponentsInChildren<HorizontalLayoutGroup>();
            }

            if (SecondIcons != null)
            {
                foreach (var hl in SecondIcons)
                {
                    // Each group stays hidden until ShowSecondBar parents it into the content.
                    hl.gameObject.SetActive(false);
                    //初始化，创建点击交互
                    foreach (Transform iconGo in hl.transform)
                    {
                        ToolIconButton btn = iconGo.GetComponent<ToolIconButton>();
                        // Every child must carry a ToolIconButton; clearing first keeps the
                        // handlers from stacking.
                        btn.onClickEvent.RemoveAllListeners();
                        btn.onClickEvent.AddListener(() =>
                        {
                            // Drops the last five characters of the group name, so the name must
                            // be at least five long: "PlatesIcons" gives "OnChangePlates".
                            string methodName = "OnChange" + hl.name.Substring(0, hl.name.Length - 5);
                            System.Type type = typeof(GameViewController);
                            // GetMethods lists only public methods, so the handler must be public
                            // to be found.
                            System.Reflection.MethodInfo[] methodInfos = type.GetMethods();

                            bool bHas = false;
                            foreach (System.Reflection.MethodInfo methodInfo in methodInfos)
                            {
                                if (methodInfo.Name == methodName)
                                {
                                    bHas = true;
                                    break;
                                }
                            }

                            if (bHas)
                            {
                                // SendMessage runs the method on every script of the game view
                                // object, passing the clicked icon.
                                LevelPageManager.Instance.gameViewController.SendMessage(methodName, btn.gameObject);
                            }
                            else
                            {
                                Debug.LogWarning("public void " + methodName + "(GameObject go) {} // method required!");
                            }
                        });
                        // Added second, so it runs after the dispatch above.
                        btn.onClickEvent.AddListener(() =>
                        {
                            secondBar.GetComponent<SecondScrollView>().CloseBtnAnimation();
                        });
                    }
                }
            }
        }

        #region 功能方法
        public void UnlockToolsAndDecoras()
        {
            foreach (var icons in SecondIcons)
            {
                UnlockToolIcons(icons.GetComponent<RectTransform>());
            }
        }

        void UnlockToolIcons(Transform icons)
        {
            if (icons)
            {
                foreach (var icon in icons.GetComponentsInChildren<ToolIconButton>(true))
                {
                    icon.Unlock(false);
                }
            }
        }

        public void UnlockLevels()
        {
            foreach (var tool in tools)
            {
                // Only tools sold under the full-level shop type are unlocked here.
                if (tool.iapShopType == IapPopUp.IapShopType.Full_Level)
                {
                    tool.Unlock();
                }
            }
        }

        public void HideHandTip()
        {
            m_HandTipQue.Kill(false);
            handTip.gameObject.SetActive(false);
        }

        public void ShowHandTip(Vector3 startPos, Vector3 endPos, float during)
        {
            m_HandTipQue.Kill(false);

            handTip.gameObject.SetActive(true);
            // Resetting to white makes the image fully opaque before the first fade.
            handTip.GetComponentInChildren<Image>().color = Color.white;
            handTip.position = startPos;
            handTip.transform.SetAsLastSibling();
            m_HandTipQue = DOTween.Sequence();

            // One cycle is a 0.2 s fade in, a move lasting during, a 0.2 s fade out and a 0.2 s
            // pause, repeating forever; with during 1, a cycle lasts 1.6 s.
            m_HandTipQue.Append(handTip.GetComponentInChildren<Image>().DOFade(1, 0.2f))
                .Append(handTip.DOMove(endPos, during).SetEase(Ease.OutSine))
                .Append(handTip.GetComponentInChildren<Image>().DOFade(0, 0.2f))
                .AppendInterval(0.2f).SetLoops(-1);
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
        /// Input is blocked for delay. Then the first plate is shown, and the store, home and more
        /// buttons drop to y -60 one after another, 0.1 s apart.
        /// </summary>
        public IEnumerator ShowUI(float delay = 0f)
        {
            BlockLayer.Show("BlockLayer2");
            yield return new WaitForSeconds(delay);

            ShowNextPlate();

            BlockLayer.Remove();

            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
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

            // Returns the previous group first so the content only ever holds the group being
            // shown.
            ClearSecondBarContent();

            secondBar.gameObject.SetActive(true);
            secondBar.GetComponent<SecondScrollView>().Show(0.5f);

            bar.gameObject.SetActive(true);
            bar.SetParent(m_SecondContent);
            bar.localScale = Vector3.one;


            // The content is pivoted at its left edge and sized to the group; the group starts
            // half its width to the left and glides to x 0.
            bar.anchoredPosition = new Vector2(-bar.sizeDelta.x / 2, 0);
            m_SecondContent.pivot = new Vector2(0, 0.5f);
            m_SecondContent.sizeDelta = new Vector2(bar.sizeDelta.x, m_SecondContent.sizeDelta.y);
            m_SecondContent.anchoredPosition = Vector2.zero;

            // Stopping running tweens first keeps a quick show after a hide from fighting the
            // previous slide.
            secondBar.DOKill(false);
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 1f);
            // The bar rises after 1 s and arrives at 1.4 s, which removes the block layer; the
            // group's slide starts at that moment and takes 0.75 s.
            secondBar.DOAnchorPosY(416, 0.4f).SetDelay(1).SetEase(Ease.OutBack).OnComplete(() =>
            {
                BlockLayer.Remove();
            });
            bar.DOKill(false);
            bar.DOAnchorPosX(0, 0.75f).SetDelay(1.4f).SetEase(Ease.InOutSine);
        }

        public void HideSecondBar()
        {
            BlockLayer.Show("BlockLayer2");

            secondBar.DOKill(false);
            AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.4f);
            secondBar.GetComponent<SecondScrollView>().Hide();
            secondBar.DOAnchorPosY(-284, 0.4f).SetDelay(0.4f).SetEase(Ease.InBack).OnComplete(() =>
            {
                foreach (Transform oneLayerEle in m_SecondContent)
                {
                    var tg = oneLayerEle.GetComponent<ToggleGroup>();
                    // allowSwitchOff is turned on briefly so that every toggle in the group can be
                    // cleared; it is restored afterwards.
                    tg.allowSwitchOff = true;
                    foreach (Transform treeEle in oneLayerEle)
                    {
                        treeEle.GetComponent<Toggle>().isOn = false;
                    }
                    tg.allowSwitchOff = false;
                }

                BlockLayer.Remove();
                secondBar.gameObject.SetActive(false);
                secondBar.Find("CloseBtn").gameObject.SetActive(false);
            });

            // The content must still hold a group here; the confirm call is made at once, before
            // the slide-down completes.
            var go = m_SecondContent.GetChild(0);
            string methodName = "On" + go.name.Substring(0, go.name.Length - 5) + "Confirmed"; //On TwoBowls Confirmed

            System.Type type = typeof(GameViewController);
            System.Reflection.MethodInfo[] methodInfos = type.GetMethods();

            bool bHas = false;
            foreach (System.Reflection.MethodInfo methodInfo in methodInfos)
            {
                if (methodInfo.Name == methodName)
                {
                    bHas = true;
                    break;
                }
            }

            if (bHas)
            {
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
                RectTransform go = m_SecondContent.GetChild(0) as RectTransform;
                go.SetParent(transform);
                // The group is parked far off-screen and deactivated until it is shown again.
                go.anchoredPosition = new Vector2(2000, 2000);
                go.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// With 3 plates: from -1, plate 0 slides in 768 to the left after 1.3 s. From 0, plate 0
        /// slides out after 0.5 s and plate 1 slides in after 1.3 s. From 2, the next index equals
        /// the count, so plate 2 only slides out, the index stays 2 and false is returned.
        /// </summary>
        public bool ShowNextPlate()
        {
            float during = 0.5f;
            RectTransform nowPlate = null;
            RectTransform newPlate = null;
            int next = _nowPlateIndex + 1;
            if (next < platesCount)
            {
                if (_nowPlateIndex >= 0)
                {
                    nowPlate = bottomPlatesParent.GetChild(_nowPlateIndex).GetComponent<RectTransform>();
                }
                newPlate = bottomPlatesParent.GetChild(next).GetComponent<RectTransform>();
                newPlate.gameObject.SetActive(true);
            }
            else if (next == platesCount)
            {
                nowPlate = bottomPlatesParent.GetChild(_nowPlateIndex).GetComponent<RectTransform>();
            }

            if (newPlate)
            {
                newPlate.DOAnchorPosX(-768, 0.7f).SetRelative().SetDelay(0.8f + during);
                // The index advances only when a new plate came in, so it never passes the last
                // plate.
                _nowPlateIndex++;
                AudioManager.Instance.PlaySoundEffect("tray_in", 1, 0.8f + during);
            }
            if (nowPlate)
            {
                // SetRelative moves the plate by 768 from where it is; the plate is deactivated
                // once it is off-screen.
                nowPlate.DOAnchorPosX(768, 0.7f).SetRelative().OnComplete(() => { nowPlate.gameObject.SetActive(false); }).SetDelay(during);
                AudioManager.Instance.PlaySoundEffect("tray_out", 1, during);
            }
            if (newPlate)
            {
                return true;
            }
            return false;
        }

        public void NextPlate()
        {
            ShowNextPlate();
        }

        /// <summary>
        /// Slides the current plate out like ShowNextPlate but brings no new one and leaves the
        /// index unchanged; before the first plate, nothing moves.
        /// </summary>
        public void HidePlate()
        {
            float during = 0.5f;
            RectTransform nowPlate = null;
            int next = _nowPlateIndex + 1;
            if (next < platesCount)
            {
                if (_nowPlateIndex >= 0)
                {
                    nowPlate = bottomPlatesParent.GetChild(_nowPlateIndex).GetComponent<RectTransform>();
                }
            }
            else if (next == platesCount)
            {
                nowPlate = bottomPlatesParent.GetChild(_nowPlateIndex).GetComponent<RectTransform>();
            }
            if (nowPlate)
            {
                nowPlate.DOAnchorPosX(768, 0.7f).SetRelative().OnComplete(() => { nowPlate.gameObject.SetActive(false); }).SetDelay(during);
            }
        }
        #endregion
    }
}
