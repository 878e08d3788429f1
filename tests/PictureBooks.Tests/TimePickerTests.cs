/*
 * Checks that the time picker's columns wrap backwards: from 00:00, one downward drag on each
 * column shows 23 and 59, and another drag on the hour column shows 22.
 */
using BELREDOR.PictureBooks.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PictureBooks.Tests
{
    public class TimePickerTests : AppTest
    {
        private static string Shown(YTimeMove column) => column.transform.Find("4").GetComponent<Text>().text;

        [Fact]
        public void Y2_TimePickerScrollsBackFromMidnightTo2359()
        {
            var picker = new GameObject("picker", typeof(RectTransform));
            // Kept inactive so the control starts up only once its mode is set and its columns
            // exist.
            picker.SetActive(false);
            var control = picker.AddComponent<YTimeControl>();
            control.timeTypes = TimeTypes.SetTime;
            YTimeMove hours = Column(control, "Month"), minutes = Column(control, "Day");
            picker.SetActive(true);
            EngineLoop.RunFrame();
            // Set after the first frame so that both drags start from 00:00.
            YTimeControl.monthValue = 0;
            YTimeControl.dayValue = 0;

            DragDown(hours);
            DragDown(minutes);
            Assert.Equal("23", Shown(hours));
            Assert.Equal("59", Shown(minutes));

            DragDown(hours);
            Assert.Equal("22", Shown(hours));
        }
    }
}
