/*
 * Drives a settings panel whose eye-protection, time-lock and sound switches read from and write
 * back to SystemServices, swapping each button icon between textures[0] when on and textures[1]
 * when off. Awake syncs the icons, the two time-range labels and the left/right navigation toggles
 * with the stored values once. Show re-anchors the panel, places the bottom panel for the current
 * time-lock state and refreshes the cache size. The public click handlers are entry points for UI
 * buttons, and isLeft mirrors SystemServices.NavigationPos so that repeated toggle events change
 * nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using BELREDOR.Misc;
using BELREDOR.PB;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Service;

namespace BELREDOR.Dialogue
{
    public class SetSystemDialogue : Dialogue
    {
        [SerializeField]
        public RawImage[] btnIcon;

        [SerializeField]
        private Toggle[] toggles;

        [SerializeField]
        public Texture[] textures;

        [SerializeField]
        private Text cacheSize;

        [SerializeField]
        private RectTransform timeControl;

        [SerializeField]
        private RectTransform timeChange;

        [SerializeField]
        private RectTransform bottomPanel;

        /// <summary>
        /// 版本号
        /// </summary>
        [SerializeField]
        private Text versionChecker;

        /// <summary>
        /// Tracks whether the navigation menu is on the left (NavigationPos 0); LeftToggleClick
        /// compares against it so that ChangeMenuArrange is only called on a real change of side.
        /// </summary>
        private bool isLeft = false;

        private void Awake()
        {
            btnIcon[0].texture = SystemServices.EyeProtectionMode ? textures[0] : textures[1];
            btnIcon[1].texture = SystemServices.IsTimeLock ? textures[0] : textures[1];
            btnIcon[2].texture = SystemServices.SoundIsOpen ? textures[0] : textures[1];

            // GetTimers is read at indexes 0 to 3, and each value below 10 gets a leading zero,
            // e.g. {8, 5, 20, 0} becomes "08:05" and "20:00"; values of 10 or more are printed as
            // they are.
            int[] timers = SystemServices.GetTimers();
            string[] timeTxt = { timers[0] < 10 ? "0" + timers[0] : timers[0].ToString(),
                               timers[1] < 10 ? "0" + timers[1] : timers[1].ToString(),
                               timers[2] < 10 ? "0" + timers[2] : timers[2].ToString(),
                               timers[3] < 10 ? "0" + timers[3] : timers[3].ToString()};
            Singleton<YSyetemTime>.Instance.timeTexts[0].text = timeTxt[0] + ":" + timeTxt[1];
            Singleton<YSyetemTime>.Instance.timeTexts[1].text = timeTxt[2] + ":" + timeTxt[3];

            // NavigationPos 0 gives icon 3 the active texture (textures[2]) and icon 4 the other;
            // 1 or any other value gives the reverse, and only 0 or 1 turns a toggle on.
            toggles[0].isOn = SystemServices.NavigationPos == 0 ? true : false;
            toggles[1].isOn = SystemServices.NavigationPos == 1 ? true : false;
            btnIcon[3].texture = SystemServices.NavigationPos == 0 ? textures[2] : textures[3];
            btnIcon[4].texture = SystemServices.NavigationPos == 0 ? textures[3] : textures[2];
            isLeft = SystemServices.NavigationPos == 0 ? true : false;

            // Only the left toggle has a listener; LeftToggleClick treats it turning off as a move
            // to the right.
            toggles[0].onValueChanged.AddListener(LeftToggleClick);
            // The version label is filled only when the scene leaves it blank.
            if (string.IsNullOrEmpty(versionChecker.text))
            {
                versionChecker.text = "蓝天白云 V " + Tools.VersionChecker.Version;
            }
        }

        public override void Show()
        {
            base.Show();
            RectTransform panel = transform as RectTransform;
            panel.SetAnchor(0, 0, 0, 0);
            // Runs on every Show so the bottom panel's position follows the current IsTimeLock
            // value each time the panel opens.
            TimeClick();
            cacheSize.text = Math.Round(SystemServices.CacheSize).ToString() + "MB";
        }

        #region BtnClick

        /// <summary>
        /// With time lock on, the time-change row is shown at full scale and bottomPanel slides
        /// over 0.3 s to just below timeControl; with it off, the row is scaled to zero and
        /// bottomPanel stops higher by the row's height. For example, timeControl at y -200 with
        /// height 100 and a row 80 high gives -300 locked and -220 unlocked.
        /// </summary>
        public void TimeClick()
        {
            if (SystemServices.IsTimeLock)
            {
                timeChange.localScale = Vector3.one;
                bottomPanel.DOLocalMoveY(timeControl.localPosition.y - timeControl.rect.height, 0.3f);
            }
            else
            {
                timeChange.localScale = Vector3.zero;
                bottomPanel.DOLocalMoveY(timeControl.localPosition.y - timeControl.rect.height + timeChange.rect.height, 0.3f);
            }
        }

        /// <summary>
        /// Ignores its bool argument and reads toggles[0].isOn instead; the isLeft guard returns
        /// early when the side has not changed, otherwise the menu is rearranged, NavigationPos is
        /// stored and the two side icons swap textures.
        /// </summary>
        public void LeftToggleClick(bool ison)
        {
            if (toggles[0].isOn)
            {
                if (isLeft)
                    return;
                Singleton<HomeManager>.Instance.ChangeMenuArrange(true);

                SystemServices.NavigationPos = 0;
                btnIcon[3].texture = textures[2];
                btnIcon[4].texture = textures[3];
                isLeft = true;
            }
            else
            {
                if (!isLeft)
                    return;
                Singleton<HomeManager>.Instance.ChangeMenuArrange(false);

                SystemServices.NavigationPos = 1;
                btnIcon[3].texture = textures[3];
                btnIcon[4].texture = textures[2];
                isLeft = false;
            }
        }

        public void EyeBtnClick()
        {
            // Flips the stored mode, then shows or closes the EyeProtection dialogue so that
            // dialogue follows the new flag.
            SystemServices.EyeProtectionMode = SystemServices.EyeProtectionMode ? false : true;
            btnIcon[0].texture = SystemServices.EyeProtectionMode ? textures[0] : textures[1];
            Dialogue dialogue = DialogueManager.Instance.GetDialogue(EnumDialogue.EyeProtection);
            if (SystemServices.EyeProtectionMode)
                dialogue.Show();
            else
                dialogue.Close();
        }

        public void TimeBtnClick()
        {
            // The operation type is set before Show so the parental lock dialogue opens in
            // ChangeUI mode.
            ParentalLockDialogue dialogue = DialogueManager.Instance.GetDialogue(EnumDialogue.ParentalLock) as ParentalLockDialogue;
            dialogue.operType = LockOperType.ChangeUI;
            dialogue.Show();
        }

        public void SoundBtnClick()
        {
            SystemServices.SoundIsOpen = SystemServices.SoundIsOpen ? false : true;
            btnIcon[2].texture = SystemServices.SoundIsOpen ? textures[0] : textures[1];
        }

        public void CacheClear()
        {
            SystemServices.ClearCache();
            // Shows the size read after clearing; unlike Show, this value is not rounded.
            cacheSize.text = SystemServices.CacheSize.ToString() + "MB";
        }

        public void OnFeedbackClick()
        {
            DialogueManager.Instance.OpenDialogue(EnumDialogue.UserFeedback);
        }
        #endregion

    }
}
