using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using BELREDOR.UI;
using BELREDOR.Dialogue;
using System.Threading;
using BELREDOR.Misc;
using System.IO;
using BELREDOR.Net.Json;
using BELREDOR.Net.Http;
using BestHTTP;

namespace BELREDOR.Service
{
    public static class SystemServices
    {
        /// <summary>
        /// 护眼模式
        /// </summary>
        public static bool EyeProtectionMode
        {
            set
            {
                // The stored value is inverted: 0 means on. With the default of 1, eye protection
                // is off until it is set.
                PlayerPrefs.SetInt("EyeProtection",value ? 0 : 1);
            }
            get
            {
                return PlayerPrefs.GetInt("EyeProtection",1) == 0;
            }
        }

        /// <summary>
        /// 开关音效
        /// </summary>
        public static bool SoundIsOpen
        {
            set
            {
                // The same inverted encoding is used here, but the default is 0, so sound is on
                // until it is turned off.
                PlayerPrefs.SetInt("SoundIsOpen",value ? 0 : 1);
            }
            get
            {
                return PlayerPrefs.GetInt("SoundIsOpen",0) == 0;
            }
        }

        /// <summary>
        /// 导航栏位置
        /// </summary>
        public static int NavigationPos
        {
            set
            {
                PlayerPrefs.SetInt("NavigationPos",value);
            }
            get
            {
                return PlayerPrefs.GetInt("NavigationPos",0);
            }
        }

        /// <summary>
        /// 是否开启儿童锁定时
        /// </summary>
        public static bool IsTimeLock { get; private set; }

        public static void Check()
        {
            // Closing first means a second Check does not leave an extra overlay, and turning the
            // mode off removes it. GetDialogue gives null when the prefab is missing: no overlay
            // to close then.
            DialogueManager.Instance.GetDialogue(EnumDialogue.EyeProtection)?.Close();

            if (EyeProtectionMode)
            {
                //打开护眼模式
                DialogueManager.Instance.OpenDialogue(EnumDialogue.EyeProtection, null);
            }

            IsTimeLock = PlayerPrefs.GetInt("TimeLock", 0) == 1;

            if (IsTimeLock)
            {
                // When no values are saved, the lock window defaults to 22:00 through 07:00.
                int startHour = PlayerPrefs.GetInt("StartHour", 22);
                int startMinute = PlayerPrefs.GetInt("StartMinute", 0);
                int endHour = PlayerPrefs.GetInt("EndHour", 7);
                int endMinute = PlayerPrefs.GetInt("EndMinute", 0);

                SetTimeLock(startHour, startMinute, endHour, endMinute);
            }
        }

        // times 0开始时 1开始分 2结束时 3结束分
        public static int[] Times = new int[4];

        private static Timer timer;
        public static OnTimerHandler timerHandler;

        #region 儿童锁定时

        /// <summary>
        /// 设置儿童锁定时 确保开始和结束不能相同。不支持秒
        /// </summary>
        /// <param name="startHour">开始时</param>
        /// <param name="startMinute">开始分</param>
        /// <param name="endHour">结束时</param>
        /// <param name="endMinute">结束分</param>
        public static void SetTimeLock(int startHour, int startMinute, int endHour, int endMinute)
        {
            IsTimeLock = true;

            DateTime start = DateTime.Now;

            DateTime startTime = new DateTime(start.Year, start.Month, start.Day, startHour, startMinute, 0);
            DateTime endTime = new DateTime(start.Year, start.Month, start.Day, endHour, endMinute, 0);
            // A window that crosses midnight ends the next day; before today's end we are still in
            // the window that began yesterday.
            if (endTime <= startTime)
            {
                if (start < endTime)
                    startTime = startTime.AddDays(-1);
                else
                    endTime = endTime.AddDays(1);
            }

            // This is the window length in ms: 22:00 to 07:00 the next day is 9 h, which gives
            // 32,400,000.
            int period = (int)Math.Abs(endTime.Subtract(startTime).TotalSeconds) * 1000;
            int dueTime = 0;

            // There are three cases: the start is still ahead today, today's end has passed, or we
            // are inside the window.
            if (startTime > start)
            {
                //当前时间小于开始时间的话 计时开始时间和当前时间之差
                dueTime = (int)startTime.Subtract(DateTime.Now).TotalSeconds * 1000;
            }
            else if (start > endTime)
            {
                //设置明天开始时间到再明天的结束时间 明天还是要计时开始到结束时间的时长
                startTime = startTime.AddDays(1);
                endTime = endTime.AddDays(1);
                dueTime = (int)startTime.Subtract(DateTime.Now).TotalSeconds * 1000;
            }
            else
            {
                //当前时间大于开始时间小于结束时间的话 启动结束时间和当前时间之差
                period = (int)endTime.Subtract(DateTime.Now).TotalSeconds * 1000;
                dueTime = 0;
            }

            // The new schedule replaces the running one.
            CloseTimeLock();
            // Timer takes (callback, state, first delay, repeat interval), so `dueTime` is the
            // first delay and `period` is the repeat.
            timer = new Timer(OnTimerCallback, null, dueTime, period);

            // Times must be filled here, because OnTimerCallback rebuilds today's start and end
            // from it.
            RecordTimer(startHour, startMinute, endHour, endMinute);
        }

        /// <summary>
        /// 关闭儿童锁定时
        /// </summary>
        public static void CloseTimeLock(bool isRecord = false)
        {
            // Disposing stops further callbacks. Without isRecord, the saved schedule is kept and
            // reloaded by Check.
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }

            if (isRecord)
            {
                IsTimeLock = false;
                PlayerPrefs.SetInt("TimeLock", 0);
            }
        }
        
        /// <summary>
        /// 定时回调，到达结束时间时重新设置下一次计时
        /// </summary>
        private static void OnTimerCallback(object obj)
        {
            DateTime now = DateTime.Now;
            DateTime currentEndTime = new DateTime(now.Year, now.Month, now.Day, Times[2], Times[3], 0);
            DateTime startTime = new DateTime(now.Year, now.Month, now.Day, Times[0], Times[1], 0);
            // A window that crosses midnight and began today ends tomorrow.
            if (currentEndTime <= startTime && now >= startTime)
            {
                currentEndTime = currentEndTime.AddDays(1);
            }
            // The lock is active while the window's end is at least one second away. Otherwise the
            // timer is moved to the next start.
            bool isLock = currentEndTime.Subtract(DateTime.Now).TotalSeconds >= 1;

            if (!isLock)
            {
                //获取计时时长
                double seconds = currentEndTime.Subtract(startTime).TotalSeconds;
                int cycle = (int)(seconds > 0 ? seconds : seconds + 86400) * 1000;

                //获取下次计时的时间：今天的开始已过则为明天
                if (startTime < now)
                {
                    startTime = startTime.AddDays(1);
                }
                int dueTime = (int)startTime.Subtract(DateTime.Now).TotalSeconds * 1000;

                // If the next start computes as already past, one more day is added so the delay
                // passed to Change is not negative.
                if (dueTime < 0)
                {
                    startTime = startTime.AddDays(1);
                    dueTime = (int)startTime.Subtract(DateTime.Now).TotalSeconds * 1000;
                }

                //重新设置下一次计时
                timer.Change(dueTime, cycle);
            }

            // This runs on a thread-pool thread, and Unity APIs may only be used from the main
            // thread.
            timerHandler?.Invoke(isLock);
        }

        /// <summary>
        /// 获取儿童锁屏定时时间
        /// </summary>
        /// <returns>时间int数组（开始时，开始分，结束时，结束分）</returns>
        public static int[] GetTimers()
        {
            // Unlike Check, these defaults are 0, so an unsaved schedule reads as 00:00 to 00:00.
            int startHour = PlayerPrefs.GetInt("StartHour", 0);
            int startMinute = PlayerPrefs.GetInt("StartMinute", 0);
            int endHour = PlayerPrefs.GetInt("EndHour", 0);
            int endMinute = PlayerPrefs.GetInt("EndMinute", 0);

            return new int[4] { startHour, startMinute, endHour, endMinute };
        }

        /// <summary>
        /// 记录定时
        /// </summary>
        /// <param name="startHour">开始时</param>
        /// <param name="startMinute">开始分</param>
        /// <param name="endHour">结束时</param>
        /// <param name="endMinute">结束分</param>
        private static void RecordTimer(int startHour, int startMinute, int endHour, int endMinute)
        {
            Times[0] = startHour;
            Times[1] = startMinute;
            Times[2] = endHour;
            Times[3] = endMinute;

            // Setting the TimeLock flag makes Check restore this schedule on the next launch.
            PlayerPrefs.SetInt("TimeLock", 1);

            PlayerPrefs.SetInt("StartHour", startHour);
            PlayerPrefs.SetInt("StartMinute", startMinute);
            PlayerPrefs.SetInt("EndHour", endHour);
            PlayerPrefs.SetInt("EndMinute", endMinute);
        }

        #endregion

        #region 缓存管理服务 - 包括图片，视频，模型，BestHTTP缓存

        /// <summary>
        /// 计算缓存文件大小
        /// </summary>
        /// <returns>字节转换成Mb</returns>
        public static float CacheSize
        {
            get
            {
                long abSize = 0;
                string[] abFiles = Directory.GetFiles(BELREDOR.Misc.Config.ABDirectory, "*.assetbundle", SearchOption.TopDirectoryOnly);
                for (int i = 0; i < abFiles.Length; i++)
                {
                    FileInfo fi = new FileInfo(abFiles[i]);
                    abSize += fi.Length;
                }

                // The bundles sit in one folder per task under Dynamic.
                string[] otherFiles = Directory.GetFiles(Config.DynamicDirectory, "*", SearchOption.AllDirectories);
                for (int i = 0; i < otherFiles.Length; i++)
                {
                    FileInfo fi = new FileInfo(otherFiles[i]);
                    abSize += fi.Length;
                }

                long bestHttpSize = 0;
                string bestHttpPath = Application.persistentDataPath + "/HTTPCache";
                // BestHTTP makes its cache folder on the first request; until then it holds nothing.
                string[] httpFiles = Directory.Exists(bestHttpPath) ? Directory.GetFiles(bestHttpPath) : new string[0];
                for (int i = 0; i < httpFiles.Length; i++)
                {
                    FileInfo fi = new FileInfo(httpFiles[i]);
                    bestHttpSize += fi.Length;
                }

                long imageSize = 0;

                string[] imageFiles = Directory.GetFiles(Config.ImageDirectory);
                for (int i = 0; i < imageFiles.Length; i++)
                {
                    FileInfo fi = new FileInfo(imageFiles[i]);
                    imageSize += fi.Length;
                }

                // The integer division by 1024 truncates to whole KB first. 3,500,000 bytes become
                // 3417 KB, which is about 3.34 MB.
                return (abSize + bestHttpSize + imageSize) / 1024 / 1024f;
            }
        }

        /// <summary>
        /// 清空缓存
        /// </summary>
        public static void ClearCache()
        {
            try
            {
                // Delete throws on a missing folder, and the catch then skips every delete after
                // it.
                Directory.Delete(BELREDOR.Misc.Config.ABDirectory, true);
                Directory.Delete(Config.DynamicDirectory, true);

                string bestHttpPath = Application.persistentDataPath + "/HTTPCache";
                if (Directory.Exists(bestHttpPath))
                {
                    Directory.Delete(bestHttpPath, true);
                    // Only the HTTP cache folder is recreated. The other folders stay deleted
                    // after this call.
                    Directory.CreateDirectory(bestHttpPath);
                }

                Directory.Delete(Config.ImageDirectory, true);
            }
            catch (Exception e)
            {
                Debug.LogWarning(e.Message);
            }
        }
        #endregion
        
        
        #region 反馈

        public static void Feedback(FeedbackModel feedback, UnityAction<int, string> callback)
        {
            List<System.Collections.Generic.KeyValuePair<string, string>> list = new List<System.Collections.Generic.KeyValuePair<string, string>>();

            // The whole model is sent as JSON in a single "content" form field.
            System.Collections.Generic.KeyValuePair<string, string> content = new System.Collections.Generic.KeyValuePair<string, string>("content", JsonUtil.ObjectToString(feedback));

            list.Add(content);

            string url = Config.Url(Config.API.feedback);

            // callback receives the server code and msg on success, and -1 with the error text on
            // a network or parse failure.
            HttpHelper.SendRequest(url, list, (jsonStr) =>
            {
                UnityAction<JsonModel<FeedbackModel>> successCallback = (jsonModel) =>
                {
                    callback(jsonModel.code, jsonModel.msg);
                };
                JsonUtil.JsonToObject(jsonStr, successCallback, (error) =>
                {
                    callback(-1, error);
                });
            }, (error) =>
            {
                callback(-1, error);
            }, HTTPMethods.Post);
        }

        #endregion
    }
}
