/*
 * Defines the client's error type with its code-to-name table, the user-info reply model and
 * CloudAPI, the single shared entry point that turns each server operation into a task.
 * regAllClientTask pairs each TaskType with its class name in CloudAPITaskFactory. Each operation
 * method packs its arguments into a string dictionary, gets the task for its TaskType from the
 * factory, queues the task's ThreadProc on the thread pool and returns the task as an object
 * handle, which cancelTask accepts later. Two DispatcherTimers run repeating work: the session
 * heartbeat, started through APIUtil.keepAlive after login, and the traffic report built from
 * APIUtil's upload and download totals. The instance is created lazily under a lock, and its
 * constructor fills the error-name table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using System.Threading;

using System.Windows.Threading;

namespace CloudAPI_Task
{
    /// <summary>
    /// The message is a readable error name, which codeDict maps from each CloudAPIErrorDefine
    /// value.
    /// </summary>
    public class CloudAPIError : Exception
    {
        public static Dictionary<CloudAPIErrorDefine, string> codeDict = new Dictionary<CloudAPIErrorDefine, string>();
        public CloudAPIError() { }
        public CloudAPIError(string message) : base(message) { }
        public CloudAPIError(string message, Exception inner) : base(message, inner) { }

        public static void initDescription()
        {
            // Filling only when the table is empty makes repeat calls harmless, since
            // Dictionary.Add throws on a duplicate key. The CloudAPI constructor calls this inside
            // the CreateInstance lock.
            if (codeDict.Count == 0)
            {
                codeDict.Add(CloudAPIErrorDefine.APIErrorSuccess, "Success");
                codeDict.Add(CloudAPIErrorDefine.APIErrorFileAlreadyExists, "FileAlreadyExists");
                codeDict.Add(CloudAPIErrorDefine.APIErrorFileNotFound, "FileNotFound");
                codeDict.Add(CloudAPIErrorDefine.APIErrorFileTooLarge, "FileTooLarge");
                codeDict.Add(CloudAPIErrorDefine.APIErrorInternalError, "InternalError");
                codeDict.Add(CloudAPIErrorDefine.APIErrorInvalidArgument, "InvalidArgument");
                codeDict.Add(CloudAPIErrorDefine.APIErrorInvalidPassword, "InvalidPassword");
                codeDict.Add(CloudAPIErrorDefine.APIErrorInvalidSessionKey, "InvalidSessionKey");
                codeDict.Add(CloudAPIErrorDefine.APIErrorInvalidSignature, "InvalidSignature");
                codeDict.Add(CloudAPIErrorDefine.APIErrorNoSuchUser, "NoSuchUser");
                codeDict.Add(CloudAPIErrorDefine.APIErrorParentNotFolder, "ParentNotFolder");
                codeDict.Add(CloudAPIErrorDefine.APIErrorUploadFileVerifyFailed, "UploadFileVerifyFailed");
                codeDict.Add(CloudAPIErrorDefine.APIErrorUploadFileNotFound, "UploadFileNotFound");
                codeDict.Add(CloudAPIErrorDefine.APIErrorUploadFileSaveFailed, "UploadFileSaveFailed");
                codeDict.Add(CloudAPIErrorDefine.APIErrorInvalidVerifyCode, "InvalidVerifyCode");
                codeDict.Add(CloudAPIErrorDefine.APIErrorSafeAccessLoginTimeout, "SafeAccessLoginTimeout");
                codeDict.Add(CloudAPIErrorDefine.APIErrorNoMicroblogBind, "NoMicroblogBind");
                codeDict.Add(CloudAPIErrorDefine.APIErrorMicroblogAuthFailed, "MicroblogAuthFailed");

                codeDict.Add(CloudAPIErrorDefine.APIErrorRequestTimeOut, "RequestTimeOut");
                codeDict.Add(CloudAPIErrorDefine.APIErrorUserCancelled, "UserCancelled");
                codeDict.Add(CloudAPIErrorDefine.APIErrorRequestConnect, "RequestConnectFail");
                codeDict.Add(CloudAPIErrorDefine.APIErrorInvalidResponse, "InvalidResponse");
                codeDict.Add(CloudAPIErrorDefine.APIErrorUnkown, "Unknown");

            }
        }

        public static CloudAPIError errorWithCode(CloudAPIErrorDefine code)
        {
            // A code missing from the table, or any code before initDescription has run, gives the
            // text APIErrorUnkown. APIErrorFileNotFound, for example, gives an error whose Message
            // is FileNotFound.
            String description = "APIErrorUnkown";
            if (codeDict.ContainsKey(code))
            {
                description = codeDict[code];
            }

            CloudAPIError error = new CloudAPIError(description);
            return error;
        }
    }

    /// <summary>
    /// CATaskGetUserInfo fills this from the getUserInfo reply; after a failed call the fields keep
    /// their defaults.
    /// </summary>
    public class CARespUserInfo
    {
        /// <summary>
        /// 用户登录名
        /// </summary>
        public string loginName { get; set; }

        /// <summary>
        /// 云盘总空间(单位:字节)
        /// </summary>
        public long capacity { get; set; }

        /// <summary>
        /// 云盘可用空间(单位:字节)
        /// </summary>
        public long available { get; set; }

        /// <summary>
        /// 允许上传的最大文件大小(单位:字节)
        /// </summary>
        public long maxFilesize { get; set; }    
    }

    /// <summary>
    /// 网络访问的Api
    /// </summary>
    public class CloudAPI
    {
         /// <summary>
         /// Timer for the repeating traffic report. StartReport creates it on first use and
         /// CancelReport sets it back to null; its Tick runs on the dispatcher thread.
         /// </summary>
         private DispatcherTimer statisticsReport;
         /// <summary>
         /// Timer for session keep-alive. startHeartBeat creates it, and the APIUtil.keepAlive
         /// setter calls that after login; cancelHeartBeat clears it.
         /// </summary>
         private DispatcherTimer heartBeat;

         private CloudAPI()
        {
            // Filling the error-name table here means errorWithCode returns real names once
            // CreateInstance has run.
            CloudAPIError.initDescription();
        }

        /// <summary>
        /// volatile so that a thread on the unlocked fast path sees the instance another thread
        /// published.
        /// </summary>
        private static volatile CloudAPI _instance = null;
        private static readonly object lockHelper = new object();
        public static CloudAPI CreateInstance()
        {
            // The outer check avoids taking the lock once the instance exists.
            if (_instance == null)
            {
                lock (lockHelper)
                {
                    // The inner check stops a thread that waited on the lock from building a
                    // second instance.
                    if (_instance == null)
                    {
                        _instance = new CloudAPI();
                    }
                }
            }

            return _instance;
        }  
        
        /// <summary>
        /// Pairs every TaskType with its class's full name in CloudAPITaskFactory. For each type, a
        /// throwaway instance supplies GetType().FullName, and the Split on ',' keeps the part
        /// before any comma. These names have no comma, so the whole name is kept, such as
        /// CloudAPI_Task.CATaskUserLogin.
        /// </summary>
        public void regAllClientTask()
        {
            CATaskUserLogin taskUserLogin = new CATaskUserLogin();
            Type t = taskUserLogin.GetType();
            string[] strTypeInfo = t.FullName.Split(',');
            string _cAClassName = strTypeInfo[0];
            // The same steps repeat below for each remaining task type, so a new task type needs
            // its own block here.
            CloudAPITaskFactory.regClientTask(TaskType.CATaskUserLogin, _cAClassName);

            CATaskListFiles taskListFiles = new CATaskListFiles();
            t = taskListFiles.GetType();
            strTypeInfo = t.FullName.Split(',');
            _cAClassName = strTypeInfo[0];
            CloudAPITaskFactory.regClientTask(TaskType.CATaskListFiles, _cAClassName);

            CATaskCreateFolder taskCreateFolder = new CATaskCreateFolder();
            t = taskCreateFolder.GetType();
            strTypeInfo = t.FullName.Split(',');
            _cAClassName = strTypeInfo[0];
            CloudAPITaskFactory.regClientTask(TaskType.CATaskCreateFolder, _cAClassName);

            CATaskGetUploadFileStatus taskGetUploadFileStatus = new CATaskGetUploadFileStatus();
            t = taskGetUploadFileStatus.GetType();
            strTypeInfo = t.FullName.Split(',');
            _cAClassName = strTypeInfo[0];
            CloudAPITaskFactory.regClientTask(TaskType.CATaskGetUploadFileStatus, _cAClassName);

            CATaskCreateUploadFile taskCreateUploadFile = new CATaskCreateUploadFile();
            t = taskCreateUploadFile.GetType();
            strTypeInfo = t.FullName.Split(',');
            _cAClassName = strTypeInfo[0];
            CloudAPITaskFactory.regClientTask(TaskType.CATaskCreateUploadFile, _cAClassName);

            CATaskUploadFileData taskUploadFileData = new CATaskUploadFileData();
            t = taskUploadFileData.GetType();
            strTypeInfo = t.FullName.Split(',');
            _cAClassName = strTypeInfo[0];
            CloudAPITaskFactory.regClientTask(TaskType.CATaskUploadFileData, _cAClassName);

            CATaskCommitUploadFile taskCommitUploadFile = new CATaskCommitUploadFile();
            t = taskCommitUploadFile.GetType();
            strTypeInfo = t.FullName.Split(',');
            _cAClassName = strTypeInfo[0];
            CloudAPITaskFactory.regClientTask(TaskType.CATaskCommitUploadFile, _cAClassName);

            CATaskDeleteFile taskDeleteFile = new CATaskDeleteFile();
            t = taskDeleteFile.GetType();
            strTypeInfo = t.FullName.Split(',');
            _cAClassName = strTypeInfo[0];
            CloudAPITaskFactory.regClientTask(TaskType.CATaskDeleteFile, _cAClassName);

            CATaskDeleteFolder taskDeleteFolder = new CATaskDeleteFolder();
            t = taskDeleteFolder.GetType();
            strTypeInfo = t.FullName.Split(',');
            _cAClassName = strTypeInfo[0];
            CloudAPITaskFactory.regClientTask(TaskType.CATaskDeleteFolder, _cAClassName);

            CATaskRenameFile taskRenameFile = new CATaskRenameFile();
            t = taskRenameFile.GetType();
            strTypeInfo = t.FullName.Split(',');
            _cAClassName = strTypeInfo[0];
            CloudAPITaskFactory.regClientTask(TaskType.CATaskRenameFile, _cAClassName);

            CATaskRenameFolder taskRenameFolder = new CATaskRenameFolder();
            t = taskRenameFolder.GetType();
            strTypeInfo = t.FullName.Split(',');
            _cAClassName = strTypeInfo[0];
            CloudAPITaskFactory.regClientTask(TaskType.CATaskRenameFolder, _cAClassName);

            CATaskMoveFile taskMoveFile = new CATaskMoveFile();
            t = taskMoveFile.GetType();
            strTypeInfo = t.FullName.Split(',');
            _cAClassName = strTypeInfo[0];
            CloudAPITaskFactory.regClientTask(TaskType.CATaskMoveFile, _cAClassName);

            CATaskMoveFolder taskMoveFolder = new CATaskMoveFolder();
            t = taskMoveFolder.GetType();
            strTypeInfo = t.FullName.Split(',');
            _cAClassName = strTypeInfo[0];
            CloudAPITaskFactory.regClientTask(TaskType.CATaskMoveFolder, _cAClassName);

            CATaskCopyFile taskCopyFile = new CATaskCopyFile();
            t = taskCopyFile.GetType();
            strTypeInfo = t.FullName.Split(',');
            _cAClassName = strTypeInfo[0];
            CloudAPITaskFactory.regClientTask(TaskType.CATaskCopyFile, _cAClassName);

            CATaskGetUserInfo taskGetUserInfo = new CATaskGetUserInfo();
            t = taskGetUserInfo.GetType();
            strTypeInfo = t.FullName.Split(',');
            _cAClassName = strTypeInfo[0];
            CloudAPITaskFactory.regClientTask(TaskType.CATaskGetUserInfo, _cAClassName);

            CATaskListMediaFiles taskListMediaFiles = new CATaskListMediaFiles();
            t = taskListMediaFiles.GetType();
            strTypeInfo = t.FullName.Split(',');
            _cAClassName = strTypeInfo[0];
            CloudAPITaskFactory.regClientTask(TaskType.CATaskListMediaFiles, _cAClassName);

            CATaskUserLogout taskUserLogout = new CATaskUserLogout();
            t = taskUserLogout.GetType();
            strTypeInfo = t.FullName.Split(',');
            _cAClassName = strTypeInfo[0];
            CloudAPITaskFactory.regClientTask(TaskType.CATaskUserLogout, _cAClassName);

            CATaskKeepUserSession taskKeepUserSession = new CATaskKeepUserSession();
            t = taskKeepUserSession.GetType();
            strTypeInfo = t.FullName.Split(',');
            _cAClassName = strTypeInfo[0];
            CloudAPITaskFactory.regClientTask(TaskType.CATaskKeepUserSession, _cAClassName);

            CATaskShareFile taskShareFile = new CATaskShareFile();
            t = taskShareFile.GetType();
            strTypeInfo = t.FullName.Split(',');
            _cAClassName = strTypeInfo[0];
            CloudAPITaskFactory.regClientTask(TaskType.CATaskShareFile, _cAClassName);

            CATaskDataflowReport taskDataflowReport = new CATaskDataflowReport();
            t = taskDataflowReport.GetType();
            strTypeInfo = t.FullName.Split(',');
            _cAClassName = strTypeInfo[0];
            CloudAPITaskFactory.regClientTask(TaskType.CATaskDataflowReport, _cAClassName);
        }

        public void cancelTask(object obj)
        {
            // Accepts the handle returned by addTask and the operation methods; anything else,
            // null included, is ignored, and the cancelling itself is left to the task's
            // cancelHttpRequest.
            if (obj != null && obj is CloudAPITask)
            {
                CloudAPITask task = (CloudAPITask)obj;
                task.cancelHttpRequest();
            }
        }
        
        public Object addTask(CloudAPITask task)
        {
            // The request runs on a pool thread and this returns at once, so results come back
            // only through the task's handler delegates.
            ThreadPool.QueueUserWorkItem(new WaitCallback(task.ThreadProc));
            return task;
        }

        public object getTask(TaskType type, Dictionary<string, string> _param)
        {
            // The parameter dictionary is null for operations without arguments, such as
            // userLogout and getUserInfo.
            CloudAPITask task = CloudAPITaskFactory.getCloudAPITask(type, _param);
            addTask(task);
            return task;
        }

        public object userLogin(string loginName, string password)
        {
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            paramDict.Add("loginName", loginName);
            paramDict.Add("password", password);
            // clientType and version are fixed values sent with every login, next to the
            // credentials.
            paramDict.Add("clientType", "TELEWP");
            paramDict.Add("version", "1.0");
            return getTask(TaskType.CATaskUserLogin, paramDict);
        }

        
        public object userLogout()
        {
            return getTask(TaskType.CATaskUserLogout, null);
        }

       
        public object listFiles(CAReqListFile listFiles)
        {
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            // Enum fields are cast to int and sent as decimal text, so a member with value 1
            // becomes "1"; ids and paging numbers go through Convert.ToString.
            paramDict.Add("folderId", Convert.ToString(listFiles.folderId));
            paramDict.Add("recursive", Convert.ToString((int)listFiles.recursive));
            paramDict.Add("fileType", Convert.ToString((int)listFiles.fileType));
            paramDict.Add("iconOption", Convert.ToString((int)listFiles.iconOption));
            paramDict.Add("mediaType", Convert.ToString((int)listFiles.mediaType));
            paramDict.Add("mediaAttr", Convert.ToString((int)listFiles.mediaAttr));
            paramDict.Add("pageNum", Convert.ToString(listFiles.pageNum));
            paramDict.Add("pageSize", Convert.ToString(listFiles.pageSize));
            return getTask(TaskType.CATaskListFiles, paramDict);
        }

        /// <summary>
        /// Builds the same eight parameters as listFiles and differs only in the TaskType it
        /// requests.
        /// </summary>
        public object listMediaFiles(CAReqListFile listFiles)
        {
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            paramDict.Add("folderId", Convert.ToString(listFiles.folderId));
            paramDict.Add("recursive", Convert.ToString((int)listFiles.recursive));
            paramDict.Add("fileType", Convert.ToString((int)listFiles.fileType));
            paramDict.Add("iconOption", Convert.ToString((int)listFiles.iconOption));
            paramDict.Add("mediaType", Convert.ToString((int)listFiles.mediaType));
            paramDict.Add("mediaAttr", Convert.ToString((int)listFiles.mediaAttr));
            paramDict.Add("pageNum", Convert.ToString(listFiles.pageNum));
            paramDict.Add("pageSize", Convert.ToString(listFiles.pageSize));
            return getTask(TaskType.CATaskListMediaFiles, paramDict);
        }
        
        public object createFolder(long parentFolderId, string relativePath, string folderName)
        {
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            // Only the parent id is converted; folderName and relativePath go in unchanged.
            paramDict.Add("parentFolderId", Convert.ToString(parentFolderId));
            paramDict.Add("folderName", folderName);
            paramDict.Add("relativePath", relativePath);
            return getTask(TaskType.CATaskCreateFolder, paramDict);
        }

        public object getUploadFileStatus(long uploadFileId)
        {
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            paramDict.Add("uploadFileId", Convert.ToString(uploadFileId));
            return getTask(TaskType.CATaskGetUploadFileStatus, paramDict);
        }

        public object createUploadFile(CAReqUploadFile uploadFile)
        {
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            paramDict.Add("parentFolderId", Convert.ToString(uploadFile.parentFolderId));
            // A baseFileId of 0 is sent as an empty string and any other value as its digits, so
            // 57 becomes "57".
            paramDict.Add("baseFileId", uploadFile.baseFileId != 0 ? Convert.ToString(uploadFile.baseFileId) : "");
            paramDict.Add("fileName", uploadFile.fileName);
            paramDict.Add("size", Convert.ToString(uploadFile.size));
            paramDict.Add("md5", uploadFile.md5);
            // The fixed 24-hour pattern carries no time zone, so the DateTime's clock value is
            // sent as it is stored.
            paramDict.Add("lastWrite", uploadFile.lastWrite.ToString("yyyy-MM-dd HH:mm:ss"));
            paramDict.Add("localPath", uploadFile.localPath);
            return getTask(TaskType.CATaskCreateUploadFile, paramDict);
        }

        public object uploadFileData(CAReqUploadFileData uploadFileData)
        {
            // The range is open-ended from the start offset, so startOffset 1024 gives
            // bytes=1024-.
            string range = string.Format("bytes={0:d}-", uploadFileData.startOffset);
            Dictionary<string, string> paramDict = new Dictionary<string,string>();
            paramDict.Add("Edrive-UploadFileId", Convert.ToString(uploadFileData.uploadFileId));
            paramDict.Add("Content-Length", Convert.ToString(uploadFileData.contentLength));
            paramDict.Add("Edrive-UploadFileRange", range);
            // inputStream is only a placeholder and fileUploadUrl is the target.
            // CATaskUploadFileData leaves both out of the headers and sends the other three as
            // headers.
            paramDict.Add("inputStream", "");
            paramDict.Add("fileUploadUrl", uploadFileData.fileUploadUrl);
            // The data goes to the task before the task starts, which sends it.
            CloudAPITask task = CloudAPITaskFactory.getCloudAPITask(TaskType.CATaskUploadFileData, paramDict);
            task.httpStreamBody = uploadFileData.inputStream;
            task.startOffset = uploadFileData.startOffset;
            addTask(task);
            return task;
        }

        public object commitUploadFile(CARespUploadFile commitUploadFile)
        {
            // The id and commit URL come from the reply object of an earlier upload.
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            paramDict.Add("uploadFileId", Convert.ToString(commitUploadFile.uploadFileId));
            paramDict.Add("fileCommitUrl", commitUploadFile.fileCommitUrl);
            return getTask(TaskType.CATaskCommitUploadFile, paramDict);
        }

        public object deleteFile(long fileId)
        {
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            // From here to copyFile, each method sends ids as decimal text and names as given,
            // then hands the dictionary to getTask.
            paramDict.Add("fileId", Convert.ToString(fileId));
            return getTask(TaskType.CATaskDeleteFile, paramDict);
        }

        public object deleteFolder(long folderId)
        {
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            paramDict.Add("folderId", Convert.ToString(folderId));
            return getTask(TaskType.CATaskDeleteFolder, paramDict);
        }

        public object renameFile(long fileId, string destFileName)
        {
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            paramDict.Add("fileId", Convert.ToString(fileId));
            paramDict.Add("destFileName", destFileName);
            return getTask(TaskType.CATaskRenameFile, paramDict);
        }

        public object renameFolder(long folderId, string destFolderName)
        {
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            paramDict.Add("folderId", Convert.ToString(folderId));
            paramDict.Add("destFolderName", destFolderName);
            return getTask(TaskType.CATaskRenameFolder, paramDict);
        }

        public object moveFile(long fileId, long destParentFolderId, string destFileName)
        {
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            paramDict.Add("fileId", Convert.ToString(fileId));
            paramDict.Add("destParentFolderId", Convert.ToString(destParentFolderId));
            paramDict.Add("destFileName", destFileName);
            return getTask(TaskType.CATaskMoveFile, paramDict);
        }

        public object moveFolder(long folderId, long destParentFolderId, string destFolderName)
        {
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            paramDict.Add("folderId", Convert.ToString(folderId));
            paramDict.Add("destParentFolderId", Convert.ToString(destParentFolderId));
            paramDict.Add("destFolderName", destFolderName);
            return getTask(TaskType.CATaskMoveFolder, paramDict);
        }

        public object copyFile(long fileId, long destParentFolderId, string destFileName)
        {
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            paramDict.Add("fileId", Convert.ToString(fileId));
            paramDict.Add("destParentFolderId", Convert.ToString(destParentFolderId));
            paramDict.Add("destFileName", destFileName);
            return getTask(TaskType.CATaskCopyFile, paramDict);
        }

        public object shareFile(long fileId, IList<string> shareMobileList, IList<string> shareEmailList)
        {
            string shareMobile = string.Empty;
            string shareEmail = string.Empty;
            if (shareMobileList != null && shareMobileList.Count > 0)
            {
                // Recipients are joined with "|", so a list of a and b becomes "a|b".
                shareMobile = string.Join("|", shareMobileList); 
            }
            if (shareEmailList != null && shareEmailList.Count > 0)
            {
                shareEmail = string.Join("|", shareEmailList); 
            }

            // Both share keys are always present and stay empty when no recipients were given.
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            paramDict.Add("fileId", Convert.ToString(fileId));
            paramDict.Add("shareMobile", shareMobile);
            paramDict.Add("shareEmail", shareEmail);
            return getTask(TaskType.CATaskShareFile, paramDict);
        }

        public object getUserInfo()
        {
            // No parameters are passed; the factory receives null.
            return getTask(TaskType.CATaskGetUserInfo, null);
        }
        
        public object dataflowReport(long uploadFileCount, long downloadFileCount, long uploadDataflow, long downloadDataflow)
        {
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            paramDict.Add("uploadFileCount", Convert.ToString(uploadFileCount));
            paramDict.Add("downloadFileCount", Convert.ToString(downloadFileCount));
            paramDict.Add("uploadDataflow", Convert.ToString(uploadDataflow));
            paramDict.Add("downloadDataflow", Convert.ToString(downloadDataflow));
            // Network access mode and operator are read at call time, so each report carries the
            // connection current when it is built.
            paramDict.Add("networkAccessMode", APIUtil.getNetworkAccessMode());
            paramDict.Add("telecomsOperator", APIUtil.getTelecomsOperator());
            return getTask(TaskType.CATaskDataflowReport, paramDict);
        }
        
        public void StartReport(double times)
        {
            // times is in seconds. The timer and its Tick handler are created once, and later
            // calls only change the interval and restart it, so one timer never gets the handler
            // twice.
            if (statisticsReport == null)
            {
                statisticsReport = new DispatcherTimer();
                statisticsReport.Tick += new EventHandler(StatisticsReport);
            }
            statisticsReport.Interval= TimeSpan.FromSeconds(times);
            statisticsReport.Start();

        }
        public void CancelReport()
        {
            if (statisticsReport != null)
            {
                statisticsReport.Stop();
                // Setting the field to null after Stop makes the next StartReport build a fresh
                // timer.
                statisticsReport = null;
            }
        }

        private void StatisticsReport(object sender, EventArgs e)
        {
            // File counts are sent as 0 with APIUtil's totals. The totals are not reset here, so
            // each report carries whatever values they hold at that tick.
            dataflowReport(0, 0, APIUtil.uploadDataflow, APIUtil.downloadDataflow);
        }

        public void startHeartBeat(double times)
        {
            // times is in seconds; APIUtil.keepAlive passes three quarters of the server period,
            // such as 450 for 600. As with StartReport, a repeat call reuses the timer and only
            // changes its interval.
            if (heartBeat == null)
            {
                heartBeat = new DispatcherTimer();
                heartBeat.Tick += new EventHandler(keepUserSession);
            }
            heartBeat.Interval = TimeSpan.FromSeconds(times);
            heartBeat.Start();
        }

        public void cancelHeartBeat()
        {
            if (heartBeat != null)
            {
                heartBeat.Stop();
                // Setting the field to null lets the next startHeartBeat build a fresh timer with
                // its handler attached once.
                heartBeat = null;
            }
        }

        private void keepUserSession(object sender, EventArgs e)
        {
            // Runs on each heartbeat tick on the dispatcher thread, building the keep-session task
            // through getTask and then calling its RequestHttp.
            CATaskKeepUserSession result = (CATaskKeepUserSession) getTask(TaskType.CATaskKeepUserSession, null);
            result.RequestHttp();
        }

        private void keepUserSessionOnTread(object param)
        {
            CloudAPI cloudAPI = (CloudAPI)param;
            CATaskKeepUserSession result = (CATaskKeepUserSession)cloudAPI.getTask(TaskType.CATaskKeepUserSession, null);
            result.RequestHttp();
        }
    }
}
