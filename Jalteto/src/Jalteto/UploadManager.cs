/*
 * A single upload queue: each UploadObject gets the manager's handlers and joins uploadObjectList,
 * and at most one task at a time is held in _curTask and started with BeginUpload(true). When that
 * task finishes, errs, is paused or removed, the slot is cleared and the first waiting task in
 * list order is started. After most changes the whole list is written to TaskInfoTemp.xml in
 * UpLoadcache, which reloadUploadList reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;


using System.IO;
using System.IO.IsolatedStorage;

using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Info;

using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework;


using CloudAPI_Task;
using Utility;
using LateStart;


namespace Jalteto
{
     public class UploadManager
    {

        /// <summary>
        /// volatile together with the double-checked lock in CreateInstance keeps a half-built
        /// instance from being seen by another thread.
        /// </summary>
        private static volatile UploadManager _instance = null;

        /// <summary>
        /// Both callbacks are handed _curTask as the task id, not the object that raised the event,
        /// so reports are tied to the task in the current slot.
        /// </summary>
        public delegate void UploadFileStateChanged(object taskId, UploadState state);
        public UploadFileStateChanged OnUploadFileStateChanged;

        public delegate void UploadProgressChanged(object taskId, double progress);
        public UploadProgressChanged OnUploadProgressChanged;

        /// <summary>
        /// Null when no upload holds the slot; the task that does hold it is the one started with
        /// BeginUpload(true).
        /// </summary>
        private object _curTask ;
        private static readonly object lockHelper = new object();
        
        public readonly List<UploadObject> uploadObjectList = new List<UploadObject>();
        

        
        private UploadManager()
        {
        }

        public static UploadManager CreateInstance() 
        {
            // The outer check skips the lock once the instance exists; the inner one stops two
            // threads that both passed it from creating two instances.
            if (_instance == null)  //判断是否存在实例
            {
                lock (lockHelper) //解决线程安全问题
                {
                    if (_instance == null) //如果实例未存在才创建新的实例
                    {
                        _instance = new UploadManager();
                    }
                }
            }

            return _instance;
        }
            

        /// <summary>
        /// The returned UploadObject is the id that RemoveUpload, PauseUpload and ResumeUpload
        /// take.
        /// </summary>
        public object UploadPhotoStream(PhotoResult e)
        {
            var uploadObj = new UploadObject(e);
            // Handlers are attached before BeginUpload, so events raised from the very start reach
            // the manager.
            AddUploadHandlers(uploadObj);

            uploadObjectList.Add(uploadObj);
            
            // Only when no task holds the slot does the new upload take it; otherwise it is begun
            // with false and the running one is left alone.
            if (_curTask == null)
            {
                _curTask = uploadObj;
                uploadObj.BeginUpload(true);
            }
            else
            {
                // _curTask 已经赋值了
                uploadObj.BeginUpload(false);
            }
            // save upload file to list
            SaveUploadList();

            return uploadObj;
        }

        // push next wait task and push it to run
        public void RunNextWaitingTask()
        {
            // The list is scanned in order, so the earliest waiting upload goes next and only one
            // is started; with none waiting, _curTask stays as the caller left it.
            foreach (UploadObject uploadObj in uploadObjectList)
            {
                if (uploadObj.state == UploadState.UploadStateWaiting)
                {
                    _curTask = uploadObj;
                    uploadObj.BeginUpload(true);
                    break;
                }
            }
        }

        #region 文件保存与获取
        /// <summary>
        /// The folder is created on first use; the relative name is returned for building file
        /// paths.
        /// </summary>
        public static string upLoadDirectory()
        {
            string tempDirectory = "UpLoadcache";

            IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
            if (!isoFile.DirectoryExists(tempDirectory))
            {
                isoFile.CreateDirectory(tempDirectory);
            }
            return tempDirectory;
        }

        private string taskInfoTempFilePath()
        {
            return String.Format("{0}/TaskInfoTemp.xml", UploadManager.upLoadDirectory());
        }

        /// <summary>
        /// Each call writes a snapshot of the whole list, ten fields per upload, replacing the
        /// earlier one.
        /// </summary>
        private void SaveUploadList()
        {
            List<UploadSaveObject> uploadSaveList = new List<UploadSaveObject>();
            foreach (UploadObject uploadObj in uploadObjectList)
            {
                UploadSaveObject obj = new UploadSaveObject();
                obj.uploadFileId = uploadObj.uploadFileId;
                obj.state = uploadObj.state;
                obj.originalFileName = uploadObj.originalFileName;
                obj.fileURL = uploadObj.fileURL;
                obj.fileSize = uploadObj.fileSize;
                obj.fileDate = uploadObj.fileDate;
                obj.fileName = uploadObj.fileName;
                obj.parentFolderId = uploadObj.parentFolderId;
                obj.current = uploadObj.current;
                obj.uploadErr = uploadObj.uploadErr;
                uploadSaveList.Add(obj);
            }

            string fileSavePath = taskInfoTempFilePath();
            Utility.SerializationHelper.CollectionSerializer<UploadSaveObject> savePackage = new Utility.SerializationHelper.CollectionSerializer<UploadSaveObject>();
            savePackage.ObjectList = uploadSaveList;
            savePackage.SaveXML(fileSavePath);

        }

        /// <summary>
        /// The in-memory list is replaced only when the file holds at least one entry; a missing or
        /// empty file leaves it as it is. Reloaded uploads get handlers but none is made current or
        /// started.
        /// </summary>
        public IList<UploadObject> reloadUploadList()
        {
            string fileLoadPath = taskInfoTempFilePath();
            Utility.SerializationHelper.CollectionSerializer<UploadSaveObject> loadPackage = Utility.SerializationHelper.CollectionSerializer<UploadSaveObject>.LoadXML(fileLoadPath);
            List<UploadSaveObject> uploadSaveList = null;
            if (loadPackage != null)
            {
                uploadSaveList = loadPackage.ObjectList;
                if (uploadSaveList != null && uploadSaveList.Count > 0)
                {
                    uploadObjectList.Clear();

                    foreach (UploadSaveObject obj in uploadSaveList)
                    {
                        UploadObject uploadObj = new UploadObject();
                        AddUploadHandlers(uploadObj);
                        uploadObj.uploadFileId = obj.uploadFileId;
                        uploadObj.state = obj.state;
                        uploadObj.originalFileName = obj.originalFileName;
                        uploadObj.fileURL = obj.fileURL;
                        uploadObj.fileSize = obj.fileSize;
                        uploadObj.fileDate = obj.fileDate;
                        uploadObj.fileName = obj.fileName;
                        uploadObj.parentFolderId = obj.parentFolderId;
                        uploadObj.current = obj.current;
                        uploadObj.uploadErr = obj.uploadErr;
                        uploadObjectList.Add((UploadObject)uploadObj);
                    }
                }
            }

            return uploadObjectList;
        }

        public void reloadUploadListOnThread()
        { 
            
        }

        #endregion 

        #region private variable 

        // 新建或重新加载的上传对象都向管理器报告
        private void AddUploadHandlers(UploadObject uploadObj)
        {
            uploadObj.OnUploadStateChanged += new UploadObject.UploadStateChanged(this.OnUploadStateChanged);
            uploadObj.OnUploadProgress += new UploadObject.UploadProgress(this.OnUploadProgress);
            uploadObj.OnUploadFinish += new UploadObject.UploadFinish(this.OnUploadFinish);
            uploadObj.OnUploadError += new UploadObject.UploadError(this.OnUploadError);
        }

        private void OnUploadStateChanged(UploadState state)
        {
            PostStateChanged(state);
        }

        private void OnUploadProgress(double progress)
        {
            // Progress goes out tagged with _curTask, so OnUploadProgressChanged must be assigned
            // before any upload reports.
            OnUploadProgressChanged(_curTask, progress);
        }


        private void OnUploadFinish()
        {
            // Done is reported while _curTask still names the finished task and the list is saved;
            // only then is the slot cleared and the next task started.
            PostStateChanged(UploadState.UploadStateDone);
            SaveUploadList();

            _curTask = null;
            RunNextWaitingTask();
        }

        private void OnUploadError(UploadErrorType uploadError)
        {
            PostStateChanged(UploadState.UploadStateError);

            SaveUploadList();

            _curTask = null;
            // After a file-not-found error no next task starts; the queue stays idle until an
            // upload is added or resumed.
            if (uploadError == UploadErrorType.UploadErrorFileNotFound)
                return;
            RunNextWaitingTask();
        }

        private void PostStateChanged(UploadState state)
        {
            OnUploadFileStateChanged(_curTask, state);
        }

        #endregion 

        #region 命令 移除 暂停 下载

        public void RemoveUpload(object taskId)
        {
            // taskId must be an object returned by UploadPhotoStream; null is ignored.
            UploadObject uploadObj = (UploadObject)taskId;
            if (uploadObj == null)
                return;
            uploadObj.RemoveUpload();
            if (uploadObjectList.Contains(uploadObj))
            {
                uploadObjectList.Remove(uploadObj);
            }
            SaveUploadList();
            // 删除后同时启动下一个等待上传
            if (_curTask == taskId)
            {
                // Only removing the current task frees the slot and starts the next; removing a
                // waiting one leaves the running upload alone.
                _curTask = null;
                RunNextWaitingTask();
            }
        }

        public void TestPause()
        {
            if (_curTask != null)
            {
                // With _curTask set, TestResume goes to ResumeUpload, which begins it with false
                // because the slot is already taken.
                PauseUpload(_curTask);
            }
        }
        public void TestResume()
        {
            if (_curTask != null)
            {
                ResumeUpload(_curTask);
            }
        }

        // 暂停当前正在上传文件
        public void PauseCurrrentTask()
        {
            foreach (UploadObject uploadObj in uploadObjectList)
            {
                // Pauses nothing when _curTask is not in the list, for example after
                // reloadUploadList has rebuilt it.
                if (uploadObj.Equals(_curTask))
                {
                    PauseUpload(uploadObj);
                    break;
                }
            }            
        }
        // 继续当前任务文件上传
        public void ResumeCurrrentTask()
        { 
            foreach(UploadObject uploadObj in uploadObjectList)
            {
                // Resumes the first upload in list order that is not done, which may be an errored
                // one rather than the one paused: for [done, error, paused] the errored upload is
                // resumed.
                if (uploadObj.state != UploadState.UploadStateDone)
                {
                    ResumeUpload(uploadObj);
                    break;
                }
            }        
        }

        public void PauseUpload(object taskId)
        {
            UploadObject uploadObj = (UploadObject)taskId;
            if (uploadObj == null)
                return;
            uploadObj.PauseUpload();            
            // The paused state is saved before the slot is freed, so the next waiting upload can
            // start in its place.
            SaveUploadList();
            // 暂停后同时启动下一个等待上传
            if (_curTask == taskId)
            {
                _curTask = null;
                RunNextWaitingTask();
            }
        }

        public void ResumeUpload(object taskId)
        {
            UploadObject uploadObj = (UploadObject)taskId;
            if (uploadObj == null)
                return ;
            // A resumed upload takes the slot only when it is empty; otherwise it is begun with
            // false.
            if (_curTask == null)
            {
                _curTask = uploadObj;
                uploadObj.BeginUpload(true);
            }
            else
            {
                uploadObj.BeginUpload(false);
            }
        }
        
        #endregion

    }
}
