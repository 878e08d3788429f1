/*
 * Memory warning dialogue: ShowDetail puts the message into title and relabels the return button,
 * code 0 as "忽 略" (ignore) and code -1 as "重 试" (retry); any other code leaves both texts
 * unchanged.
 */
using BELREDOR.PB;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.Dialogue
{
    /// <summary>
    /// 内存不足弹窗
    /// </summary>
    public class LowMemory : Dialogue
    {
        public Text title;
        public Text QuiteBtnTitle;
        public Text ReturnTitle;
        public override void ShowDetail(int code, string msg)
        {
            base.ShowDetail(code, msg);
            switch (code)
            {
                case 0:
                    title.text = msg;
                    ReturnTitle.text = "忽 略";
                    break;
                case -1:
                    title.text = msg;
                    ReturnTitle.text = "重 试";
                    break;
            }
        }
    }
}
