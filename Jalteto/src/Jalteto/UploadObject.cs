/*
 * Uploads one photo to cloud storage as a chain of asynchronous API tasks. A new upload creates
 * the photo folder, creates an upload record, sends the bytes from the current offset, then
 * commits. Each task's callback starts the next step, and the pending task is kept in `task` so it
 * can be cancelled. A resumed upload first asks the server for its status, then joins the same
 * chain through dealWithRespUploadFile. Progress, state, finish and errors reach the caller
 * through delegate fields, and UploadSaveObject carries the serializable fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Runtime.Serialization;
using CloudAPI_Task;
using LateStart;
using Microsoft.Phone.Tasks;


namespace Jalteto
{
    /// <summary>
    /// Data-contract copy of UploadObject's plain fields. The stream, the last server response and
    /// the callbacks have no counterpart here, so serialization does not carry them.
    /// </summary>
    [DataContract]
    public class UploadSaveObject
    {
        [DataMember]
        public long uploadFileId { get; set; }
        [DataMember]
        public UploadState state { get; set; }
        [DataMember]
        public String originalFileName { get; set; }
        [DataMember]
        public String fileURL { get; set; }
        [DataMember]
        public long fileSize { get; set; }
        [DataMember]
        public DateTime fileDate { get; set; }
        [DataMember]
        public String fileName { get; set; }
        [DataMember]
        public long parentFolderId { get; set; }
        [DataMember]
        public long current { get; set; }
        [DataMember]
        public UploadErrorType uploadErr { get; set; }
    }

    public class UploadObject
    {
        public long uploadFileId { get; internal set; }
        public UploadState state { get; internal set; }
        public String originalFileName { get; internal set; }
        public String fileURL { get; internal set; }
        public long fileSize { get; internal set; }
        public DateTime fileDate { get; internal set; }
        public String fileName { get; internal set; }
        public long parentFolderId { get; internal set; }
        /// <summary>
        /// Number of bytes the server already holds. It is set from an upload-status response and
        /// used as the start offset of the next data upload.
        /// </summary>
        public long current { get; internal set; }

        /// <summary>
        /// Static, so one flag is shared by every instance. It is set when folder creation starts
        /// and cleared on failure or when the commit response arrives.
        /// </summary>
        public static bool isUploading { get; internal set; }
        public UploadErrorType uploadErr { get; internal set; }

        public CARespUploadFile respUploadFile { get; internal set; }

        /// <summary>
        /// Read to compute the MD5 and again as the upload body. It is disposed after a successful
        /// commit.
        /// </summary>
        public Stream photoStream { get; internal set; }        

        public delegate void UploadStateChanged(UploadState state);
        public UploadStateChanged OnUploadStateChanged;
        public delegate void UploadProgress(double progress);
        public UploadProgress OnUploadProgress;
        public delegate void UploadFinish();
        public UploadFinish OnUploadFinish;
        public delegate void UploadError(UploadErrorType error);
        public UploadError OnUploadError;

        /// <summary>
        /// Only the latest pending request is kept, because each step overwrites it. StopUpload can
        /// therefore cancel only the current step.
        /// </summary>
        CloudAPITask task;

        public UploadObject()
        {

        }

        /// <summary>
        /// uploadFileId 1 is what BeginUpload treats as a new upload, so this object starts at
        /// folder creation. The size comes from the stream's Length, and the name is built from the
        /// current time.
        /// </summary>
        public UploadObject(PhotoResult e)
        {
            uploadFileId = 1;
            fileURL = e.OriginalFileName;

            photoStream = e.ChosenPhoto;

            fileSize = e.ChosenPhoto.Length;
            fileDate = DateTime.Now;
            fileName = PickImageUpload.uploadFileNameFromDate(DateTime.Now, "jpg");
            state = UploadState.UploadStatePause;
            // The folder id found here is replaced by the id returned from createPhotoFolder once
            // that call succeeds.
            parentFolderId = FileSystemManager.CreateInstance().longLiveFolderId(FileSystemManager.CreateInstance().longliveUploadFolderName(), (long)SystemFolderId.SystemFolderId_New_Image, false); 
        }

        //********调用API部分

        /// <summary>
        /// 开始上传队列
        /// </summary>
        /// <param name="bImmediate">是否创建上传任务</param>
        public void BeginUpload(Boolean bImmediate)
        {

            // A finished upload sends no request and just reports finish again.
            if (state == UploadState.UploadStateDone)
            {
                //上传完成
                if (OnUploadFinish != null)
                {
                    OnUploadFinish();
                }
                return;
            }

            // Already running, so it reports the state again without starting a second task.
            if (state == UploadState.UploadStateUploading)
            {
                //正在上传
                if (OnUploadStateChanged != null)
                {
                    OnUploadStateChanged(UploadState.UploadStateUploading);
                }
                return;
            }

            //如果不马上创建就进入队列等待状态
            if (!bImmediate)
            {
                // No request is sent. A later call with bImmediate true is needed to actually
                // start.
                state = UploadState.UploadStateWaiting;
                if (OnUploadStateChanged != null)
                {
                    OnUploadStateChanged(UploadState.UploadStateWaiting);
                }
                return;
            }

            uploadErr = UploadErrorType.UploadErrorSuccess;
            state = UploadState.UploadStateUploading;

            // A constructor-made object (id 1) goes through folder creation. One with a
            // server-assigned id and a nonzero size asks the server how far it got.
            if (uploadFileId == 1 || fileSize == 0) //新创建的任务
            {
                createPhotoFolder();
            }
            else //断点上传
            {
                ContinueUpload();
            }
        }


        /// <summary>
        /// 停止上传
        /// </summary>
        public void StopUpload()
        {
            if (task != null)
            {
                // The field is cleared so a second StopUpload call does nothing.
                CloudAPI.CreateInstance().cancelTask(task);
                task = null;

            }

        }

        /// <summary>
        /// 暂停上传
        /// </summary>
        public void PauseUpload()
        {
            StopUpload(); //直接废弃旧任务，恢复时继续（检查提交状态）
            // Setting Pause lets a later BeginUpload(true) pass the Done and Uploading checks and
            // start again.
            state = UploadState.UploadStatePause;

            if (OnUploadStateChanged != null)
            {
                OnUploadStateChanged(UploadState.UploadStatePause);
            }
        }

        /// <summary>
        /// 取消上传
        /// </summary>
        public void RemoveUpload()
        {
            // Only cancels the pending request. The state is left unchanged and no callback fires.
            StopUpload();
        }

        /// <summary>
        /// 上传失败：停止并报告错误
        /// </summary>
        void uploadFailed(UploadErrorType error)
        {
            isUploading = false;
            // Error is not Done or Uploading, so BeginUpload(true) can retry from here.
            state = UploadState.UploadStateError;
            OnUploadError(error);
        }

        /// <summary>
        /// 开始继续上传
        /// </summary>
        void ContinueUpload()
        {
            // This local shadows the field. It is stored in the field only after the request has
            // been started.
            CATaskGetUploadFileStatus task = (CATaskGetUploadFileStatus)CloudAPI.CreateInstance().getUploadFileStatus(uploadFileId);
            task.OnGetUploadFileStatusResponse += OnGetUploadFileStatusResponse;
            task.RequestHttp();
            this.task = task;
        }

        //-- 创建网盘文件夹

        /// <summary>
        /// 创建照片文件夹
        /// </summary>
        public void createPhotoFolder()
        {
            isUploading = true;
            CATaskCreateFolder task = (CATaskCreateFolder)FileSystemManager.CreateInstance().createPhotoFolder(FileSystemManager.CreateInstance().longliveUploadFolderName(), (long)SystemFolderId.SystemFolderId_New_Image);
            task.OnCreateFolderResponse += OnCreatePhotoFolderResponse;
            task.RequestHttp();
            this.task = task;
            // Reported right after the folder request is sent, before any server response.
            OnUploadStateChanged(UploadState.UploadStateUploading);

        }

        //--- 创建上传任务
        /// <summary>
        /// 创建上传文件
        /// </summary>
        public void createUploadFileWithStream(Stream stream)
        {
            if (stream == null)
            {
                uploadFailed(UploadErrorType.UploadErrorFileNotFound);
                return;
            }
            CAReqUploadFile uploadFile = new CAReqUploadFile();
            // The MD5 goes into the upload record, and the same stream is later passed as the
            // upload body.
            uploadFile.md5 = Util.ExcuteStreamMD5Encrypt(stream);
            uploadFile.fileName = fileName;
            uploadFile.lastWrite = fileDate;
            uploadFile.localPath = fileURL;
            uploadFile.size = fileSize;
            if (parentFolderId == -1)
            {
                // With no known folder, the looked-up id is both stored on this object and sent in
                // the request.
                parentFolderId = uploadFile.parentFolderId =
                FileSystemManager.CreateInstance().longLiveFolderId(
                FileSystemManager.CreateInstance().longliveUploadFolderName(), (long)SystemFolderId.SystemFolderId_New_Image, false); 
            }
            else
            {
                uploadFile.parentFolderId = parentFolderId;
            }


            CATaskCreateUploadFile task = (CATaskCreateUploadFile)CloudAPI.CreateInstance().createUploadFile(uploadFile);
            task.OnCreateUploadFileResponse += OnCreateUploadFileResponse;
            task.RequestHttp();
            this.task = task;
        }

        //--- 回调
        public void OnCreatePhotoFolderResponse(object sender, string relativePath, CARespFile folder, long destParentFolderId, Exception error)
        {
            if (folder != null)
            {
                // The server's folder id replaces the earlier looked-up id before the upload
                // record is created.
                parentFolderId = folder.fileId;
                createUploadFileWithStream(photoStream);
            }
            else
            {
                uploadFailed(UploadErrorType.UploadErrorCreateFold);
            }
            
            
        }

        public void OnCreateUploadFileResponse(CARespUploadFile uploadFile)
        {
            if (uploadFile != null)
            {
                dealWithRespUploadFile(uploadFile);
            }
            else
            {
                uploadFailed(UploadErrorType.UploadErrorCreateFile);
            }
            
        }

        

        //--- 上传过程
        public void OnUploadFileProgressChanged(object sender, long size)
        {
            // For example, with fileSize 2,000,000 and size 500,000 the progress is 0.25.
            double progress = (double)size / fileSize;
            if (progress == 1)//最后一个progress是1，并且没有调用OnUploadFileDataResponse(bool result)，导致NewPhotoPage中的进度一直无法进行完整的显示
            {
                // A full 1.0 never reaches OnUploadProgress. Completion is reported only through
                // OnUploadFinish after the commit.
                progress = 0.99;
            }
            OnUploadProgress(progress);
        }

        public void OnGetUploadFileStatusResponse(CARespUploadFileStatus uploadFileStatus, Exception error)
        {
            if (uploadFileStatus != null)
            {
                // The status response goes through the same branch as a newly created upload
                // record. Its size also sets current.
                dealWithRespUploadFile(uploadFileStatus);
            }
            else
            {
                // Any null status is reported as a timeout, whatever the error argument holds.
                uploadFailed(UploadErrorType.UploadErrorTimeout);
            }
        }

        public void commitUploadFile(CARespUploadFile uploadFile)
        {
            CATaskCommitUploadFile task = (CATaskCommitUploadFile)CloudAPI.CreateInstance().commitUploadFile(uploadFile);
            task.OnCommitUploadFileResponse += OnCommitUploadFileResponse;
            task.RequestHttp();
            this.task = task;
        }


        //---处理任务
        public void dealWithRespUploadFile(CARespUploadFile uploadFile)
        {
            // The response is kept because uploadFileDataWithStream reads its fileUploadUrl and
            // the later commit sends it.
            uploadFileId = uploadFile.uploadFileId;
            respUploadFile = uploadFile;
            // The server already has the data, so the byte upload is skipped and the record is
            // committed directly.
            if (uploadFile.fileDataExists == 1) //文件已上传完成
            {
                commitUploadFile(uploadFile);
            }
            else
            {
                long fileCompleteSize = 0;
                // Only status responses carry a completed size. For a newly created record,
                // current keeps its existing value.
                if (uploadFile is CARespUploadFileStatus)
                {
                    fileCompleteSize = ((CARespUploadFileStatus)uploadFile).size;
                    current = fileCompleteSize;
                }

                // 如果上传的文件已经完成就直接提交
                if (fileSize > 0 && current == fileSize)
                {
                    commitUploadFile(uploadFile);
                }
                else
                {
                    uploadFileDataWithStream(photoStream);
                }
            }
        }

        //--- 文件数据上传

        /// <summary>
        /// 对文件流进行上传
        /// </summary>
        /// <param name="stream">需要上传的流</param>
        public void uploadFileDataWithStream(Stream stream)
        {
            if (stream == null)
            {
                uploadFailed(UploadErrorType.UploadErrorFileNotFound);
                return;
            }
            CAReqUploadFileData reqUploadFileData = new CAReqUploadFileData();
            reqUploadFileData.uploadFileId = uploadFileId;
            // respUploadFile is set by dealWithRespUploadFile before this method is called from
            // there.
            reqUploadFileData.fileUploadUrl = respUploadFile.fileUploadUrl;
            reqUploadFileData.startOffset = current;
            // For example, with fileSize 5000 and current 3000, this sends 2000 bytes starting at
            // offset 3000.
            reqUploadFileData.contentLength = fileSize - current;
            reqUploadFileData.inputStream = stream;

            CATaskUploadFileData task = (CATaskUploadFileData)CloudAPI.CreateInstance().uploadFileData(reqUploadFileData);
            task.OnUploadFileDataResponse += OnUploadFileDataResponse;
            task.OnUploadFileProgressChanged += OnUploadFileProgressChanged; //上传进度
            task.RequestHttp();
            this.task = task;
        }

        public void OnUploadFileDataResponse(bool result)
        {
            if (result)
            {
                // The commit reuses the record saved in dealWithRespUploadFile.
                commitUploadFile(respUploadFile);
            }
            else
            {
                uploadFailed(UploadErrorType.UploadErrorWriteFile);
            }
            
        }

        public void OnCommitUploadFileResponse(CARespFile file)
        {
            isUploading = false;
            // The state is set before the callbacks run, so handlers see the final state.
            state = file != null ? UploadState.UploadStateDone : UploadState.UploadStateError;
            if (file != null)
            {
                // 上传完成, 不再需要照片流 (a reloaded upload has none)
                if (photoStream != null)
                {
                    // Disposed only on success. After a failed commit the stream stays available
                    // for another attempt.
                    photoStream.Dispose();
                    photoStream = null;
                }
                if (OnUploadFinish != null)
                {
                    OnUploadFinish();
                }
            }
            else
            {
                if (OnUploadError != null)
                {
                    OnUploadError(UploadErrorType.UploadErrorCommit);
                }
            }
        }

        
        
    }
}
