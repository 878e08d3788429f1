/*
 * Drives one scrolling picker of up to three columns whose rows are child Text objects named by
 * number. Depending on timeTypes, the month and day columns show either a date (SetAge) or hours
 * and minutes (SetTime). Start seeds the shared static values from the clock and styles each row
 * by its distance from row 4. YTimeMove then changes the static values and calls UpdateAge or
 * UpdateTime, which rewrite every row from them with wrap-around. Other classes read the chosen
 * value from fixed list positions of yearList, monthList and dayList.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    public class YTimeControl : MonoBehaviour
    {
        [SerializeField] private GameObject year;
        [SerializeField] private GameObject month;
        [SerializeField] private GameObject day;
        public TimeTypes timeTypes;
        /// <summary>
        /// These are static, so every YTimeControl and YTimeMove shares the three values, and each
        /// instance's Start overwrites them for its own mode. In SetTime, monthValue holds the hour
        /// and dayValue the minute.
        /// </summary>
        public static int yearValue = 1;
        public static int monthValue = 1;
        public static int dayValue = 1;
        /// <summary>
        /// Number of the row drawn fully opaque and at the largest font size.
        /// </summary>
        public float index = 4;
        public List<GameObject> yearList = new List<GameObject>();
        public List<GameObject> monthList = new List<GameObject>();
        public List<GameObject> dayList = new List<GameObject>();

        void Start()
        {
            InitUI();
        }

        /// <summary>
        /// Each row's name must parse as a number, or float.Parse and int.Parse throw. Lists are
        /// filled in child order, so list positions follow the hierarchy, not the names.
        /// </summary>
        void InitUI()
        {
            switch (timeTypes)
            {
                case TimeTypes.SetAge:
                    // In SetAge the year starts 28 below the current year, and the month and day
                    // start at today's.
                    yearValue = DateTime.Now.Year - 28;
                    monthValue = DateTime.Now.Month;
                    dayValue = DateTime.Now.Day;
                    break;
                case TimeTypes.SetTime:
                    monthValue = DateTime.Now.Hour;
                    dayValue = DateTime.Now.Minute;
                    break;
            }
            // The year column is optional; the month and day columns are used without a null
            // check.
            if (year != null)
            {
                foreach (Transform child in year.transform)
                {
                    yearList.Add(child.gameObject);
                }

                foreach (var year in yearList)
                {
                    var name = year.name;
                    // Row 4 gets alpha 1 and size 40, row 2 gets 0.5 and 36, and row 0 gets 0 and
                    // 32.
                    float alpha = 1 - Mathf.Abs(index - float.Parse(name)) / 4;
                    Color color = year.GetComponent<Text>().color;
                    year.GetComponent<Text>().color = new Color(color.r, color.g, color.b, alpha);
                    year.GetComponent<Text>().fontSize = 40 - Mathf.Abs((int)index - int.Parse(name)) * 2;
                    year.GetComponent<Text>().text = (int.Parse(year.name) + DateTime.Now.Year - 100).ToString();

                    year.GetComponent<Text>().text = (int.Parse(year.name) + yearValue - 2).ToString();
                }
            }


            foreach (Transform child in month.transform)
            {
                monthList.Add(child.gameObject);
            }

            foreach (var month in monthList)
            {
                var name = month.name;
                float alpha = 1 - Mathf.Abs(index - float.Parse(name)) / 4;
                Color color = month.GetComponent<Text>().color;
                month.GetComponent<Text>().color = new Color(color.r, color.g, color.b, alpha);
                month.GetComponent<Text>().fontSize = 40 - Mathf.Abs((int)index - int.Parse(name)) * 2;
                // In SetTime the row named 4 shows monthValue (name + value - 4), which matches
                // UpdateTime. In SetAge the row named 2 shows it, which matches UpdateAge.
                switch (timeTypes)
                {
                    case TimeTypes.SetTime:
                        month.GetComponent<Text>().text = (int.Parse(month.name) + monthValue - 4).ToString();
                        break;
                    case TimeTypes.SetAge:
                        month.GetComponent<Text>().text = (int.Parse(month.name) + monthValue - 2).ToString();
                        break;
                }

            }
            foreach (Transform child in day.transform)
            {
                dayList.Add(child.gameObject);
            }

            foreach (var day in dayList)
            {
                var name = day.name;
                float alpha = 1 - Mathf.Abs(index - float.Parse(name)) / 4;
                Color color = day.GetComponent<Text>().color;
                day.GetComponent<Text>().color = new Color(color.r, color.g, color.b, alpha);
                day.GetComponent<Text>().fontSize = 40 - Mathf.Abs((int)index - int.Parse(name)) * 2;
                switch (timeTypes)
                {
                    case TimeTypes.SetTime:
                        day.GetComponent<Text>().text = (int.Parse(day.name) + dayValue - 4).ToString();
                        break;
                    case TimeTypes.SetAge:
                        day.GetComponent<Text>().text = (int.Parse(day.name) + dayValue - 2).ToString();
                        break;

                }
            }

        }

        /// <summary>
        /// Uses the Gregorian month length. February has 29 days when the year is divisible by 4
        /// but not by 100, or divisible by 400. Any month other than 2, 4, 6, 9 and 11 returns 31,
        /// including values outside 1 to 12.
        /// </summary>
        public int DayCount(int year, int month)
        {
            if (month == 2)
            {
                if ((year % 4 == 0 && year % 100 != 0) || (year % 400 == 0))
                {
                    return 29;
                }
                else
                {
                    return 28;
                }
            }
            else if (month == 4 || month == 6 || month == 9 || month == 11)
            {
                return 30;
            }
            else
            {
                return 31;
            }
        }

        /// <summary>
        /// Years are rewritten before months, and both before days, because the day count is read
        /// from the year and month texts these loops have just written at list position 1.
        /// </summary>
        public void UpdateAge()
        {
            foreach (var year in yearList)
            {
                // With Y the current year, row n shows (n + yearValue + Y - 2) mod Y, so row 2
                // shows yearValue. A remainder of 0 shows Y, and a remainder below Y - 100 is
                // raised by Y - 101, so the column wraps from Y to Y - 100. For example, with
                // yearValue = Y - 1, row 3 shows Y and row 4 shows Y - 100.
                int yearNum = int.Parse(year.name) + yearValue + (DateTime.Now.Year - 2);

                if (yearNum % DateTime.Now.Year == 0)
                {
                    year.GetComponent<Text>().text = DateTime.Now.Year.ToString();
                }
                else if (yearNum % DateTime.Now.Year < DateTime.Now.Year - 100)
                {
                    year.GetComponent<Text>().text = (yearNum % DateTime.Now.Year + DateTime.Now.Year - 101).ToString();
                }
                else
                {
                    year.GetComponent<Text>().text = (yearNum % DateTime.Now.Year).ToString();
                }
            }
            foreach (var month in monthList)
            {
                // Row 2 shows monthValue mod 12, zero-padded, with 0 shown as 12. For example,
                // monthValue 5 gives 2 + 5 + 10 = 17, shown as "05", and monthValue 0 gives 12,
                // shown as "12".
                int monthNum = int.Parse(month.name) + monthValue + 10;
                if (monthNum % 12 == 0)
                {
                    month.GetComponent<Text>().text = 12.ToString();
                }
                else
                {
                    month.GetComponent<Text>().text = monthNum % 12 < 10 ? "0" + (monthNum % 12).ToString() : (monthNum % 12).ToString();
                }
            }
            int currenyYear = int.Parse(yearList[1].GetComponent<Text>().text);
            int currentMonth = int.Parse(monthList[1].GetComponent<Text>().text);
            int dayCount = DayCount(currenyYear, currentMonth);

            foreach (var day in dayList)
            {
                // Row 2 shows dayValue mod dayCount, with 0 shown as dayCount. For a 30-day month,
                // dayValue 15 gives 45, shown as "15", and dayValue 0 gives 30, shown as "30".
                int dayNum = int.Parse(day.name) + dayValue + dayCount - 2;
                if (dayNum % dayCount == 0)
                {
                    day.GetComponent<Text>().text = dayCount.ToString();
                }
                else
                {
                    day.GetComponent<Text>().text = dayNum % dayCount < 10 ? "0" + (dayNum % dayCount).ToString() : (dayNum % dayCount).ToString();
                }
            }

        }

        /// <summary>
        /// The offsets 20 and 56 are 24 - 4 and 60 - 4, so row 4 shows the current hour and minute.
        /// </summary>
        public void UpdateTime()
        {
            foreach (var month in monthList)
            {
                // monthValue 14 in row 4 gives 38 mod 24 = 14, shown as "14"; row 5 shows 15, and
                // values past 23 wrap to 00.
                int monthNum = int.Parse(month.name) + monthValue + 20;
                month.GetComponent<Text>().text = monthNum % 24 < 10 ? "0" + (monthNum % 24).ToString() : (monthNum % 24).ToString();

            }
            foreach (var day in dayList)
            {
                // dayValue 30 in row 4 gives 90 mod 60 = 30. Increments are not bounded, so this
                // modulo is what keeps minutes below 60.
                int dayNum = int.Parse(day.name) + dayValue + 56;
                day.GetComponent<Text>().text = dayNum % 60 < 10 ? "0" + (dayNum % 60).ToString() : (dayNum % 60).ToString();

            }
        }
    }
}
