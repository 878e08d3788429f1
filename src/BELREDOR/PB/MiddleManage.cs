/*
 * Runs the panel that slides down to show asset pages, chosen with a row of toggles. Awake
 * publishes the static Instance, which tiles use for the open collect popup and as the parent of
 * drag icons, then hides the panel; a half-second timer then places the mask and makes each toggle
 * move the selection marker under itself. OnOpenMenu and OnCloseMenu slide the panel down and back
 * up, swap the asset icon, disable the scroll views while moving, and close or reopen LScroll and
 * AssetsMenu. isOpen makes a repeated open or close do nothing past the base call.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

using BELREDOR.Net.Http;
using BELREDOR.Misc;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Service;
using BELREDOR.Net.Json;


namespace BELREDOR.PB
{
    public class MiddleManage : PopMenu
    {
        public AssetsMenu bottomAssetMenu;

        public static MiddleManage Instance;
        [SerializeField] List<Toggle> paneBtnList;
        [SerializeField] RectTransform selecTransform;
        [SerializeField] RawImage assetIcon;
        /// <summary>
        /// Index 0 is shown while the panel is open and index 1 once it closes, so at least two are
        /// needed.
        /// </summary>
        [SerializeField] Texture[] iconTextures;
        [SerializeField]
        RectTransform maskTransform;

        [SerializeField] List<ScrollRect> scrollRectList;


        public bool isOpen;

        [HideInInspector]
        public Asset_Collect Current_Asset_Collect;

        void Awake()
        {
            Instance = this;

            Observable.Timer(TimeSpan.FromSeconds(0.5f)).Subscribe(_ =>
            {

                Vector2 pos = maskTransform.anchoredPosition;
                // Converts a screen-pixel gap to canvas units: a screen height of 2400, SafeArea.z
                // of 2300 and ScaleFactor 2 give y = -50.
                pos.y = -(Screen.height - ConstValues.SafeArea.z) / ConstValues.ScaleFactor;
                maskTransform.anchoredPosition = pos;
                Vector4 anchor = maskTransform.GetAnchor();
                maskTransform.SetAnchor(anchor.y, anchor.z, 0, anchor.x);

                foreach (Toggle pageBtn in paneBtnList)
                     {
                         pageBtn.OnValueChangedAsObservable().Subscribe(ison =>
                        {
                            RectTransform rectTransform = pageBtn.transform as RectTransform;
                            // Only the toggle being switched on moves the marker.
                            if (ison)
                                 selecTransform.DOMoveX(rectTransform.position.x + rectTransform.rect.width / 2 * ConstValues.ScaleFactor, 0.2f);
                         }).AddTo(pageBtn);
                     }
            }).AddTo(this);



            // With the first toggle off here, setting it on in Start is a real change and raises
            // its value-changed event.
            paneBtnList[0].isOn = false;
            this.gameObject.SetActive(false);
        }

        public void Start()
        {

            paneBtnList[0].isOn = true;
        }
        void MoveOpen()
        {
            this.gameObject.SetActive(true);
            // Scroll views are turned back on only when the 0.4-second slide ends.
            MRectTransform.DOAnchorPosY(-MRectTransform.rect.height, 0.4f).OnComplete(() =>
            {
                foreach (var item in scrollRectList)
                {
                    item.enabled = true;
                }
            });
        }
        public override void OnOpenMenu()
        {
            // The base method runs before the isOpen check, on every call.
            base.OnOpenMenu();
            if (isOpen)
            {
                return;
            }
            assetIcon.texture = iconTextures[0];
            foreach (var item in scrollRectList)
            {
                item.enabled = false;
            }
            MoveOpen();
            isOpen = true;
            LScroll.Instance.CloseUI();
            Observable.Timer(TimeSpan.FromMilliseconds(0.1f)).Subscribe(__ =>
            {
                Vector2 pos = selecTransform.anchoredPosition;
                pos.y = -117;
                selecTransform.anchoredPosition = pos;
            });


            AssetsMenu.Instance.CloseMenu();
        }
        public override void OnCloseMenu()
        {
            base.OnCloseMenu();
            if (!isOpen)
            {
                return;
            }
            if (Current_Asset_Collect != null)
            {
                Current_Asset_Collect.HideUI();
            }
            // Returns every drag icon still out, including one in the middle of a drag.
            SingletonNotMono<IconPool>.Instance.ClearAll();
            foreach (var item in scrollRectList)
            {
                item.enabled = false;
            }
            assetIcon.texture = iconTextures[1];
            bottomAssetMenu.OpenMenu();

            MRectTransform.DOAnchorPosY(0, 0.4f).OnComplete(() =>
            {
                // A reopen during the slide keeps the panel shown.
                if (!isOpen)
                {
                    this.gameObject.SetActive(false);
                }
            });
            // Cleared at once rather than when the tween ends, so the check in the completion
            // handler sees any later open.
            isOpen = false;
            LScroll.Instance.OpenUI();
            AssetsMenu.Instance.OpenMenu();
        }

        private void OnLogin(bool isLogin)
        {
            if (isLogin)
            {
                if (RPersonalAssetsMenu.PersonalState == AssetsMenu.LoadAssetsType.CollectAssets)
                {
                    RPersonalAssetsMenu.Instance.OpenCollectionAssets(
                  true);
                }
                UnityEngine.GameObject.Find("ShareCanvas").transform.GetChild(0).gameObject.SetActive(false);
            }
            else
            {

                Debug.LogWarning("取消登录，或者登录失败");
            }
        }

        private void OpenPersonAsset()
        {

            AssetsMenu.loadAssetsType = RPersonalAssetsMenu.PersonalState;
        }
    }


}
