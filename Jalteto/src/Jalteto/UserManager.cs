/*
 * Handles the signed-in user: login and logout through CloudAPI, encrypted storage of credentials
 * in isolated storage, the heartbeat, and a timer that saves traffic counters for later upload.
 * One shared instance is obtained through CreateInstance. Traffic figures move in three steps:
 * StatisticsReport copies the live counters from APIUtil into storage on each timer tick,
 * UpLoadStatisticsReport sends the stored values, and OnDataflowReport resets them to 0 once the
 * report succeeds.
 */
using System;
using Utility.IsolatedHelper;
using Utility.EncryptData;

using CloudAPI_Task;
using System.Windows.Threading;

namespace Jalteto
{
    public class UserManager
    {
        /// <summary>
        /// volatile makes the null check outside the lock see a fully built instance written by
        /// another thread.
        /// </summary>
        private static volatile UserManager _instance = null;
        private static readonly object lockHelper = new object();

        private const string LoginDomain = "@mail.example";

        private UserManager() { configData = new SettingData(); }
        public SettingData configData;
        private DispatcherTimer statisticsReport;

        public static UserManager CreateInstance()
        {
            // Double-checked: the outer test skips locking once the instance exists, and the inner
            // test stops two threads that both passed the outer one from each creating an
            // instance.
            if (_instance == null)
            {
                lock (lockHelper)
                {
                    if (_instance == null)
                        _instance = new UserManager();
                }
            }

            return _instance;
        }

        public object userLogin(string loginName, string password)
        {
            string result = string.Empty;
            string retStr = string.Empty;
            if (loginName.Length > LoginDomain.Length)
            {
                retStr = loginName.Substring(loginName.Length - LoginDomain.Length, LoginDomain.Length);

                // Both strings have the suffix's length, so Contains here amounts to an equality
                // test.
                if (retStr.Contains(LoginDomain))
                { result = loginName; }
                else
                { result = loginName + LoginDomain; }
            }
            else
            {
                result = loginName + LoginDomain;
            }

            return CloudAPI.CreateInstance().userLogin(result, password);
        }

        public object userLogout()
        {
            // Stored credentials are removed before the server logout is requested.
            clearPassword();
            return CloudAPI.CreateInstance().userLogout();
        }

        public void clearPassword()
        {
            IsoFileHelper.clearIsolateStorageObj("loginName");
            IsoFileHelper.clearIsolateStorageObj("password");
        }

        public void saveLoginName(string loginName)
        {
            string userEncrypt = DPAPIEncryptData.EncryptData(loginName);
            // An empty encryption result stores nothing, so any value saved earlier stays.
            if (!string.IsNullOrEmpty(userEncrypt))
            {
                IsoFileHelper.AddIsolateStorageObj("loginName", userEncrypt);
            }
        }

        public void savePassword(string password)
        {
            string pwordEncrypt = DPAPIEncryptData.EncryptData(password);
            if (!string.IsNullOrEmpty(pwordEncrypt))
            {
                IsoFileHelper.AddIsolateStorageObj("password", pwordEncrypt);
            }
        }


        public string getLoginName()
        {
            string str = IsoFileHelper.GetIsolateStorageByStr("loginName");
            // A missing or empty entry returns an empty string instead of being passed to
            // DecryptData.
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }

            return DPAPIEncryptData.DecryptData(str);
        }

        public string getPassword()
        {
            string str = IsoFileHelper.GetIsolateStorageByStr("password");
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }


            return DPAPIEncryptData.DecryptData(str);
        }

        public object getUserInfo()
        {
            return CloudAPI.CreateInstance().getUserInfo();
        }

        public string getUserName()
        {
            return APIUtil.loginName;
        }


        /// <summary>
        /// 彻底关闭用户连接
        /// </summary>
        public void CloseAccount()
        {
            // The order is: stop the heartbeat, stop the traffic timer, then log out, which also
            // clears the saved credentials.
            UserManager.CreateInstance().cancelUserSession();
            UserManager.CreateInstance().CancelReport();
            UserManager.CreateInstance().userLogout();
        }

        /// <summary>
        /// 保持心跳
        /// </summary>
        /// <param name="times">s</param>
        public void keepUserSession(double times)
        {
            CloudAPI.CreateInstance().startHeartBeat(times);
        }

        public void cancelUserSession()
        {
            CloudAPI.CreateInstance().cancelHeartBeat();
        }

        /// <summary>
        /// 启动流量统计
        /// </summary>
        public void StartReport(double times)
        {
            // The timer and its Tick handler are created once; later calls only change the
            // interval and restart it, so the handler is never attached twice to the same timer.
            if (statisticsReport == null)
            {
                statisticsReport = new DispatcherTimer();
                statisticsReport.Tick += StatisticsReport;
            }

            statisticsReport.Interval = TimeSpan.FromSeconds(times);
            statisticsReport.Start();
        }

        /// <summary>
        /// 取消上报
        /// </summary>
        public void CancelReport()
        {
            if (statisticsReport != null)
            {
                statisticsReport.Stop();
                // Dropping the timer means the next StartReport builds a fresh one.
                statisticsReport = null;
            }
        }

        /// <summary>
        /// 流量统计 （存储在localData中）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void StatisticsReport(object sender, EventArgs e)
        {
            string uploadDataflow = Convert.ToString(APIUtil.uploadDataflow);
            string downloadDataflow = Convert.ToString(APIUtil.downloadDataflow);
            // Each tick overwrites the stored values with the current APIUtil totals.
            IsoFileHelper.AddIsolateStorageObj("uploadDataflow", uploadDataflow);
            IsoFileHelper.AddIsolateStorageObj("downloadDataflow", downloadDataflow);

        }


        /// <summary>
        /// 上报流量
        /// </summary>
        public void UpLoadStatisticsReport()
        {
            string uploadOld = IsoFileHelper.GetIsolateStorageByStr("uploadDataflow");
            long uploadFlow = 0;

            // A missing entry counts as 0; a stored value must be a string that long.Parse
            // accepts.
            if (!string.IsNullOrEmpty(uploadOld))
            {
                uploadFlow = long.Parse(uploadOld);
            }

            string downloadOld = IsoFileHelper.GetIsolateStorageByStr("downloadDataflow");
            long downloadFlow = 0;

            if (!string.IsNullOrEmpty(downloadOld))
            {
                downloadFlow = long.Parse(downloadOld);
            }

            CATaskDataflowReport task = (CATaskDataflowReport)CloudAPI.CreateInstance().dataflowReport(0, 0, uploadFlow, downloadFlow);
            task.OnDataflowReport += OnDataflowReport;

        }

        void OnDataflowReport(bool result, Exception error)
        {

            // Only a report without error resets the stored counters; on error they stay for the
            // next upload.
            if (error == null)
            {
                string resetUploadFlow = Convert.ToString(0);
                string resetDownloadFlow = Convert.ToString(0);
                IsoFileHelper.AddIsolateStorageObj("uploadDataflow", resetUploadFlow);
                IsoFileHelper.AddIsolateStorageObj("downloadDataflow", resetDownloadFlow);
            }
        }
    }
}
