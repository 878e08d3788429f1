using BELREDOR.PictureBooks.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PictureBooks.Tests
{
    public class TimePickerTests : AppTest
    {
        /// <summary>A picker column named after its value, with slots "0" to "8" and the drag handler.</summary>
        private static YTimeMove Column(string name, GameObject picker, YTimeControl control)
        {
            var column = new GameObject(name, typeof(RectTransform));
            column.transform.SetParent(picker.transform, false);
            for (int slot = 0; slot < 9; slot++)
            {
                new GameObject(slot.ToString(), typeof(RectTransform), typeof(Text)).transform.SetParent(column.transform, false);
            }
            Set(control, name == "Month" ? "month" : "day", column);
            var move = column.AddComponent<YTimeMove>();
            Set(move, "timeControl", control);
            return move;
        }

        private static string Shown(YTimeMove column) => column.transform.Find("4").GetComponent<Text>().text;

        [Fact]
        public void Y2_TimePickerScrollsBackFromMidnightTo2359()
        {
            var picker = new GameObject("picker", typeof(RectTransform));
            picker.SetActive(false);
            var control = picker.AddComponent<YTimeControl>();
            control.timeTypes = TimeTypes.SetTime;
            YTimeMove hours = Column("Month", picker, control), minutes = Column("Day", picker, control);
            picker.SetActive(true);
            EngineLoop.RunFrame();
            YTimeControl.monthValue = 0;
            YTimeControl.dayValue = 0;

            DialogTest.DragDown(hours);
            DialogTest.DragDown(minutes);
            Assert.Equal("23", Shown(hours));
            Assert.Equal("59", Shown(minutes));

            DialogTest.DragDown(hours);
            Assert.Equal("22", Shown(hours));
        }
    }
}
