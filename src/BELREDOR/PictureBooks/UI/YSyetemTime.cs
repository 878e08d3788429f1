/*
 * Lets the user set a start and an end time through one shared YTimeControl picker, which opens
 * under whichever of the two fields was tapped. The picker's position, 20 units below a field's
 * rect, marks which field it belongs to, so each close step finds that field by comparing
 * positions. Closing copies the picker's row 3 month and day texts into the field as "a:b". It
 * then passes both fields to SetUserTime, which forwards them to SystemServices.SetTimeLock only
 * when they changed. isOpen and the mask are set and cleared together.
 */
using System.Collections.Generic;
using DG.Tweening;
using MEC;
using BELREDOR.Dialogue;
using BELREDOR.Misc;
using BELREDOR.Service;
using BELREDOR.UI;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    public class YSyetemTime : Singleton<YSyetemTime>
    {
        [SerializeField] public Text[] timeTexts;
        [SerializeField] private YTimeControl timeChose;
        [SerializeField] private GameObject timeMask;
        [SerializeField] private RectTransform[] timeRects;
        public string oldStart = string.Empty;
        public string oldEnd = string.Empty;
        private bool isOpen = false;

        public void FirstStartBtnClick()
        {
            TimeMove(timeRects[0], 0);
        }

        public void FirstEndBtnClick()
        {
            TimeMove(timeRects[1], 1);
        }

        public void MaskClick()
        {
            timeMask.SetActive(false);
            for (int i = 0; i < timeRects.Length; i++)
            {
                // The target is built with z = 0, the same way TimeMove places the picker, so a
                // match means the picker was opened under this rect.
                if (timeChose.transform.position == new Vector3(timeRects[i].position.x, timeRects[i].position.y - 20))
                {
                    timeTexts[i].text = timeChose.monthList[3].GetComponent<Text>().text + ":" + timeChose.dayList[3].GetComponent<Text>().text;
                }
            }
            timeChose.transform.DOScaleY(0, 0.2f);
            isOpen = false;
            SetUserTime(timeTexts[0].text, timeTexts[1].text);
        }

        /// <summary>
        /// Three cases: when closed, it opens the picker under rect; when open under the same rect,
        /// it saves and closes; when open under another rect, it saves to the old field, collapses,
        /// and reopens under rect after a delay.
        /// </summary>
        public void TimeMove(RectTransform rect, int index)
        {
            if (isOpen)
            {
                if (timeChose.transform.position == new Vector3(rect.position.x, rect.position.y - 20))
                {
                    timeTexts[index].text = timeChose.monthList[3].GetComponent<Text>().text + ":" + timeChose.dayList[3].GetComponent<Text>().text;

                    timeChose.transform.DOScaleY(0, 0.2f);
                    isOpen = false;
                    timeMask.SetActive(false);
                }
                else
                {
                    for (int i = 0; i < timeRects.Length; i++)
                    {
                        if (timeChose.transform.position == new Vector3(timeRects[i].position.x, timeRects[i].position.y - 20))
                        {
                            timeTexts[i].text = timeChose.monthList[3].GetComponent<Text>().text + ":" + timeChose.dayList[3].GetComponent<Text>().text;
                        }
                    }
                    timeChose.transform.DOScaleY(0, 0.2f);

                    // The 0.3 s wait in OpenOther is longer than the 0.2 s collapse tween, so the
                    // picker finishes shrinking before it jumps to the new field. isOpen stays
                    // true through the wait.
                    Timing.Instance.RunCoroutineOnInstance(OpenOther(rect));
                }
                SetUserTime(timeTexts[0].text, timeTexts[1].text);

            }
            else
            {
                timeChose.transform.position = new Vector3(rect.position.x, rect.position.y - 20);
                timeChose.transform.DOScaleY(1, 0.2f);
                timeMask.SetActive(true);
                isOpen = true;
            }
        }

        IEnumerator<float> OpenOther(RectTransform rect)
        {
            yield return Timing.WaitForSeconds(0.3f);
            timeChose.transform.position = new Vector3(rect.position.x, rect.position.y - 20);
            timeChose.transform.DOScaleY(1, 0.2f);
            timeMask.SetActive(true);
            isOpen = true;
        }
        public void SetUserTime(string start, string end)
        {

            // oldStart and oldEnd start empty, so the first call always reaches SetTimeLock. Later
            // calls reach it only when a value differs from the stored one.
            if (oldStart != start || oldEnd != end)
            {
                // Both strings need two numeric fields split by ':'. Otherwise the index or
                // int.Parse throws before oldStart and oldEnd are updated, so the next call with
                // the same values tries again.
                var strStart = start.Split(':');
                var strEnd = end.Split(':');

                SystemServices.SetTimeLock(int.Parse(strStart[0]), int.Parse(strStart[1]),
                    int.Parse(strEnd[0]), int.Parse(strEnd[1]));

                oldStart = start;
                oldEnd = end;
            }

        }
    }
}
