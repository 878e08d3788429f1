/*
 * Turns vertical drags on one picker column into single steps of YTimeControl's shared static
 * values. While the pointer is down, each drag event moves the column by the pointer's y change.
 * Once the column is 10 or more units from its resting height, its value goes up one if moved up
 * or down one if moved down. The control then redraws every row and the column snaps back to rest.
 * The column is identified by its GameObject name, and the control's timeTypes chooses the
 * hour/minute or date rules.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace BELREDOR.PictureBooks.UI
{


    public class YTimeMove : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        private bool isDown;
        private Vector3 originalpos;
        private Vector3 nowpos;
        private float dis;
        private float restingY;
        private string columnName;
        [SerializeField] private YTimeControl timeControl;

        private void Awake()
        {
            // Cached once; every step snaps the column back to this height.
            restingY = transform.GetComponent<RectTransform>().localPosition.y;
            // Compared with "Year", "Month" and "Day". A column with any other name still moves
            // and snaps back but changes no value.
            columnName = gameObject.name;
        }

        private void TimeIsDrag()
        {
            if (isDown)
            {
                // Reads Input.mousePosition rather than eventData, and moves originalpos forward
                // so each event adds only the change since the previous one.
                nowpos = Input.mousePosition;
                dis = nowpos.y - originalpos.y;
                originalpos = nowpos;
                gameObject.GetComponent<RectTransform>().localPosition += new Vector3(0, dis);
                // Because of the snap back, a long drag gives one step each time the column gets
                // 10 units from rest. Any distance past 10 in that event is dropped.
                if (Mathf.Abs(restingY - transform.GetComponent<RectTransform>().localPosition.y) >= 10)
                {
                    // Local y at or above rest means the column was pulled up, which increments.
                    if (restingY - transform.GetComponent<RectTransform>().localPosition.y <= 0)
                    {
                        if (columnName == "Month")
                        {
                            YTimeControl.monthValue += 1;
                        }

                        if (columnName == "Day")
                        {
                            YTimeControl.dayValue += 1;
                        }

                    }
                    else
                    {
                        if (columnName == "Month")
                        {
                            // Going down wraps hours from 0 to 23 and minutes from 0 to 59. Going
                            // up is unbounded here; UpdateTime's modulo keeps the shown values in
                            // range.
                            if (YTimeControl.monthValue == 0)
                            {
                                YTimeControl.monthValue = 24;
                            }
                            YTimeControl.monthValue -= 1;
                        }

                        if (columnName == "Day")
                        {
                            if (YTimeControl.dayValue == 0)
                            {
                                YTimeControl.dayValue = 60;
                            }
                            YTimeControl.dayValue -= 1;
                        }
                    }
                    timeControl.UpdateTime();
                    gameObject.GetComponent<RectTransform>().localPosition = new Vector3(gameObject.GetComponent<RectTransform>().localPosition.x, restingY);
                }
            }
        }

        private void AgeIsDrag()
        {
            if (isDown)
            {
                nowpos = Input.mousePosition;
                dis = nowpos.y - originalpos.y;
                originalpos = nowpos;
                gameObject.GetComponent<RectTransform>().localPosition += new Vector3(0, dis);
                if (Mathf.Abs(restingY - transform.GetComponent<RectTransform>().localPosition.y) >= 10)
                {
                    if (restingY - transform.GetComponent<RectTransform>().localPosition.y <= 0)
                    {
                        if (columnName == "Year")
                        {
                            YTimeControl.yearValue += 1;
                        }
                        if (columnName == "Month")
                        {
                            YTimeControl.monthValue += 1;
                        }

                        if (columnName == "Day")
                        {
                            YTimeControl.dayValue += 1;
                        }

                    }
                    else
                    {
                        if (columnName == "Year")
                        {
                            // With Y the current year, going down from Y - 100 wraps to Y - 1.
                            if (YTimeControl.yearValue == DateTime.Now.Year - 100)
                            {
                                YTimeControl.yearValue = DateTime.Now.Year;
                            }
                            YTimeControl.yearValue -= 1;
                        }
                        if (columnName == "Month")
                        {
                            // UpdateAge shows 0 as 12, so the step down from 0 lands on 11.
                            if (YTimeControl.monthValue == 0)
                            {
                                YTimeControl.monthValue = 12;
                            }
                            YTimeControl.monthValue -= 1;
                        }

                        if (columnName == "Day")
                        {
                            // The wrap uses the length of the month shown at list position 1
                            // before the redraw, so dayValue 0 becomes that day count minus one.
                            int currenyYear = int.Parse(timeControl.yearList[1].GetComponent<Text>().text);
                            int currentMonth = int.Parse(timeControl.monthList[1].GetComponent<Text>().text);
                            if (YTimeControl.dayValue == 0)
                            {
                                YTimeControl.dayValue = timeControl.DayCount(currenyYear, currentMonth);
                            }
                            YTimeControl.dayValue -= 1;
                        }
                    }
                    // Redraws all columns, so a year or month step also recounts the days shown.
                    timeControl.UpdateAge();
                    gameObject.GetComponent<RectTransform>().localPosition = new Vector3(gameObject.GetComponent<RectTransform>().localPosition.x, restingY);
                }
            }
        }

        /// <summary>
        /// Routes by timeTypes; any other value leaves the column unmoved.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            switch (timeControl.timeTypes)
            {
                case TimeTypes.SetTime:
                    TimeIsDrag();
                    break;
                case TimeTypes.SetAge:
                    AgeIsDrag();
                    break;
            }
        }

        /// <summary>
        /// Start point for the first drag delta. OnPointerUp clears isDown, so later drag events do
        /// nothing.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            originalpos = Input.mousePosition;
            isDown = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            isDown = false;

        }
    }
}
