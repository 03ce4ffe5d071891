/*
 * Queues photos from the camera or the picture library for upload to the cloud drive and runs at
 * most five background transfers at once. Each photo is copied into a per-user ImageCache folder
 * in isolated storage and wrapped in an UploadPhotoObject keyed by its creation time in ticks. The
 * object is added to uploadObjectList, and BeginUploadPhoto starts it at once if a slot is free.
 * Progress and finish callbacks find the object by matching the request tag to that key and update
 * its state; on finish they delete the cached copy and start waiting items. The list is saved to
 * XML after each change, so reloadUploadList can restore the queue in a later session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Media;
using System.Xml.Serialization;
using Utility.SerializationHelper;
using Utility.IsolatedHelper;
using System.Xml.Linq;
using CloudAPI_Task;
using LateStart;

namespace Jalteto
{
    public class UploadPhotoManager
    {
        private static volatile UploadPhotoManager _instance = null;
        private static readonly object lockHelper = new object();
        /// <summary>
        /// Double-checked locking: the volatile field lets later calls skip the lock, and the
        /// second null test inside the lock stops two threads from each creating an instance.
        /// </summary>
        public static UploadPhotoManager CreateInstance()
        {
            if (_instance == null)
            {
                lock (lockHelper)
                {
                    if (_instance == null)
                    {
                        _instance = new UploadPhotoManager();
                    }
                }
            }
            return _instance;
        }
        /// <summary>
        /// Returns an empty string when no one is logged in; callers treat that as having no user
        /// folder and skip saving or loading.
        /// </summary>
        public static string GetUserPhotoDirectory()
        {
            string loginName = UserManager.CreateInstance().getLoginName();
            if (string.IsNullOrEmpty(loginName))
            {
                return string.Empty;
            }
            string userCurrent = @"\Shared\Transfers\" + loginName;

            return userCurrent;
        }
        public static string savePhotoDirectory()
        {
            string userCurrent = GetUserPhotoDirectory();
            if (string.IsNullOrEmpty(userCurrent))
            {
                return string.Empty;
            }
            // For login abc this yields \Shared\Transfers\abc\ImageCache\, with a trailing
            // backslash so file names can be appended directly.
            string directoryPath = userCurrent + @"\ImageCache\";
            IsoFileHelper.DirectoryExists(directoryPath);
            return directoryPath;
        }

        /// <summary>
        /// Holds the server responses to uploads, one XML file per photo named by its MD5;
        /// ChangeUploadingState checks whether these files exist to settle unfinished uploads.
        /// </summary>
        public static string UploadPhotoInfoDirectory()
        {
            string loginName = UserManager.CreateInstance().getLoginName();
            string userCurrent = @"\Shared\Transfers\" + loginName + @"\ImageCache\Info\";
            IsoFileHelper.DirectoryExists(userCurrent);
            return userCurrent;
        }
     
        private string taskInfoTempFilePath()
        {
            string fileTitle = savePhotoDirectory();
            if (string.IsNullOrEmpty(fileTitle))
            {
                return string.Empty;
            }
            // Path of the saved queue; an empty result makes SaveUploadList and reloadUploadList
            // do nothing.
            return fileTitle + "TaskInfoTemp.xml";
        }
        private string EmptyInfoPath()
        {
            return savePhotoDirectory() + @"EmptyInfo.xml";
        }
        private string PhotoFolderPath()
        {
            return savePhotoDirectory() + @"PhotoFolderInfo.xml";
        }
     

        public void ClearUploadList()
        {
            if (uploadObjectList != null)
            {
                uploadObjectList.Clear();
            }
        }
        /// <summary>
        /// Writes the whole list each time, so after each add, restart or removal the file matches
        /// the in-memory queue.
        /// </summary>
        private void SaveUploadList()
        {
            string fileName = taskInfoTempFilePath();
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            var helper = new CollectionSerializer<UploadPhotoObject>();
            helper.ObjectList = uploadObjectList;
            helper.SaveXML(fileName);
        }

        /// <summary>
        /// Shared queue of every photo added this session or reloaded, in any state; the callbacks
        /// search it linearly by uploadFileId.
        /// </summary>
        public List<UploadPhotoObject> uploadObjectList = new List<UploadPhotoObject>();
        public List<HTTPBackgroundRequest> requestList = new List<HTTPBackgroundRequest>();
        public List<UploadPhotoObject> reloadUploadList()
        {
            if (string.IsNullOrEmpty(taskInfoTempFilePath()))
            {
                return null;
            }
            // When loading returns null, the current list is kept rather than replaced, and that
            // list is returned.
            var helper = CollectionSerializer<UploadPhotoObject>.LoadXML(taskInfoTempFilePath());
            if (helper != null)
            {
                uploadObjectList = helper.ObjectList;
            }
            return uploadObjectList;
        }

        /// <summary>
        /// Folder id sent as Edrive-ParentFolderId on every upload; it stays 0 until
        /// getPhotFolderId reads it from the saved folder response.
        /// </summary>
        public long parentFolderId = 0;
        public long getPhotFolderId()
        {
            long ret = 0;
            var store = IsolatedStorageFile.GetUserStoreForApplication();
            string fileName = this.PhotoFolderPath();
            // Returns 0 and leaves parentFolderId unchanged when the response file is missing,
            // empty or not valid XML.
            if (store.FileExists(fileName))
            {
                Stream file = store.OpenFile(fileName, FileMode.Open, FileAccess.Read);
                if (file.Length > 0)
                {
                    XElement root;
                    try
                    {
                        root = XElement.Load(file);
                        if (null != root)
                        {
                            // Reads the id child of the folder response and sets both the return
                            // value and the field that uploads use.
                            parentFolderId = ret = ElementHelper.getChildNodeInt64Value(root, "id");

                        }
                    }
                    catch (Exception)
                    {
                        ExceptionLog.CreateInstance().setExceptionLog("Hello World");

                    }
                }
                file.Close();

            }
            return ret;
        }

        private const long RequestId = 1001;
        public void createPhotoFolder()
        {
            // Cancels any earlier folder-creation transfer first, because every such request
            // shares the fixed tag 1001.
            HTTPBackgroundRequest.RemoveTransferWithRequestTag(RequestId);
            string path = EmptyInfoPath();
            var store = IsolatedStorageFile.GetUserStoreForApplication();
           // Creates or truncates an empty file that serves as this request's upload body.
           var  file = store.OpenFile(path, System.IO.FileMode.Create, FileAccess.Write);
           file.Close();

            string folderName = FileSystemManager.CreateInstance().longliveUploadFolderName();
            var task = new CATaskCreateFolder();
            task.paramDictonary = new Dictionary<string, string>()
            {   { "parentFolderId", Convert.ToString((long)SystemFolderId.SystemFolderId_New_Image)}, 
                { "folderName", folderName }, { "relativePath", "" }
                 
            };
            Dictionary<string, string> headers = task.getHeaders();
            Uri url = new Uri(task.getUrl());
            string requestMethod = task.getMethod();
            var httpRequest = new HTTPBackgroundRequest(url);
            httpRequest.requestMethod = requestMethod;
            httpRequest.requestHeaders = headers;
            httpRequest.requestUploadLocation = path;
            // The server reply is saved to the file that getPhotFolderId reads once
            // OnCreatePhotoFolderFinish reports success.
            httpRequest.responseDownloadLocation = PhotoFolderPath();
            httpRequest.requestTag = RequestId;
            httpRequest.OnDidFinishSelector += new HTTPBackgroundRequest.DidFinishSelector(OnCreatePhotoFolderFinish);
            httpRequest.startAsynchronous();

        }

        public void OnCreatePhotoFolderFinish(object sender, bool result, Exception error)
        {
            if (result)
            {
                getPhotFolderId();

            }
        }
        #region Sample 1: upload Photo from PhotoPicker (完整保型图片)
        public Object UploadPictureStream(Picture e)
        {

            DateTime dateTime = DateTime.Now;
            var photoObject = new UploadPhotoObject();
            // The timestamp doubles as the queue key: its ticks become uploadFileId, which
            // StartUploadPhoto uses as the request tag so the callbacks can find this object.
            photoObject.uploadFileId = dateTime.Ticks;
            photoObject.state = UploadState.UploadStateWaiting;
            photoObject.fileURL = e.Name;
            Stream image = e.GetImage();
            photoObject.fileSize = image.Length;
            photoObject.fileDate = dateTime;
            photoObject.fileName = PickImageUpload.uploadFileNameFromDate(dateTime, "jpg");
            // Hashes the library stream directly, while UploadPhotoStream hashes the saved copy;
            // the MD5 is sent as Edrive-FileMD5 and also names the response file.
            photoObject.fileMD5 = Util.ExcuteStreamMD5Encrypt(image);
            var sf = IsolatedStorageFile.GetUserStoreForApplication();
            string inputfile = string.Format("{0}{1}", savePhotoDirectory(), photoObject.fileName);
            // If a file already sits at this cache path, it is kept as it is and the new image is
            // not written.
            if (!sf.FileExists(inputfile))
            {
                Util.moveFile(inputfile, image);
            }
            image.Close();
            photoObject.saveFilePath = inputfile;
            BeginUploadPhoto(photoObject);
            return photoObject;
        }
        public Object UploadPhotoStream(PhotoResult e)
        {
            DateTime dateTime = DateTime.Now;
            var photoObject = new UploadPhotoObject();
            photoObject.uploadFileId = dateTime.Ticks;
            photoObject.state = UploadState.UploadStateWaiting;
            photoObject.fileURL = e.OriginalFileName;
            photoObject.fileSize = e.ChosenPhoto.Length;
            photoObject.fileDate = dateTime;
            photoObject.fileName = PickImageUpload.uploadFileNameFromDate(dateTime, "jpg");
            var sf = IsolatedStorageFile.GetUserStoreForApplication();
            string inputFile = string.Format("{0}{1}", savePhotoDirectory(), photoObject.fileName);
            if (!sf.FileExists(inputFile))
            {
                Util.moveFile(inputFile, e.ChosenPhoto);
            }
            // The hash is taken from the copy in isolated storage, which is the same file
            // StartUploadPhoto sends.
            Stream stream = sf.OpenFile(inputFile, FileMode.Open, FileAccess.Read);
            photoObject.fileMD5 = Util.ExcuteStreamMD5Encrypt(stream);
            stream.Close();

            photoObject.saveFilePath = inputFile;
            BeginUploadPhoto(photoObject);
            return photoObject;
        }


        /// <summary>
        /// Single-cast delegate fields rather than events: assigning one replaces any earlier
        /// handler, and each is checked for null before it is called.
        /// </summary>
        public delegate void UploadPhotoProgress(object sender);
        public UploadPhotoProgress OnUploadPhotoProgress;

        public delegate void UploadPhotoFinish(object sender);
        public UploadPhotoFinish OnUploadPhotoFinish;

        public delegate void AddUploadPhoto(object sender);
        public AddUploadPhoto OnAddUploadPhoto;
        /// <summary>
        /// The photo joins the queue whatever the load. With 4 background requests running it
        /// starts as the fifth; with 5 or more it stays Waiting until a finished upload calls
        /// ReStartUploadPhoto.
        /// </summary>
        public void BeginUploadPhoto(UploadPhotoObject photoObject)
        {
            uploadObjectList.Add(photoObject);
            int requestCount = HTTPBackgroundRequest.RequestsCount();
            if (requestCount < 5)
            {
                photoObject.state = UploadState.UploadStateUploading;
                StartUploadPhoto(photoObject);
            }
            if (OnAddUploadPhoto != null)
            {
                OnAddUploadPhoto(photoObject);

            }
            // Saving after the add keeps the queue recoverable if the app closes before the upload
            // finishes.
            SaveUploadList();
        }

        public void ReStartUploadPhoto()
        {


            // Fills free slots up to five, in list order. With 3 requests running and 4 photos
            // waiting, the first two waiting photos start, the count reaches 5 and the loop stops;
            // the other two stay Waiting.
            int requestCount = HTTPBackgroundRequest.RequestsCount();
            foreach (UploadPhotoObject photoObject in uploadObjectList)
            {
                if (requestCount >= 5)
                {
                    break;
                }
                if (photoObject.state == UploadState.UploadStateWaiting)
                {
                    photoObject.state = UploadState.UploadStateUploading;
                    StartUploadPhoto(photoObject);
                    requestCount++;
                }
            }
            SaveUploadList();
        }
        private void NextUploadPhoto()
        {
            HTTPBackgroundRequest.RequestsCount();
            foreach (UploadPhotoObject photoObject in uploadObjectList)
            {
                if (photoObject.state == UploadState.UploadStateWaiting)
                {
                    break;
                }
            }


        }

        private void StartUploadPhoto(UploadPhotoObject photoObject)
        {
            var task = new CATaskUploadFile();
            // The URL comes from the explicit ICloudAPITaskBehavior implementation, so it must be
            // reached through the interface.
            Uri url = new Uri(((ICloudAPITaskBehavior)task)._getUrl());
            string requestMethod = task.getMethod();
            string dataGMT = APIUtil.GMTString(photoObject.fileDate);
            // The Date header and the signature are both built from the same GMT string of the
            // photo's creation time.
            string signature = task.getSignature(dataGMT);

            Dictionary<string, string> headers = new Dictionary<string, string>()
            {
                { "SessionKey", APIUtil.sessionKey },{"Signature", signature },
                {"Date", dataGMT}, {"Edrive-ParentFolderId", Convert.ToString(parentFolderId)}, 
                {"Edrive-FileName",photoObject.fileName },{"Edrive-FileMD5", photoObject.fileMD5},
                {"Content-Length", Convert.ToString(photoObject.fileSize)}
            };
            var httpRequest = new HTTPBackgroundRequest(url);

            httpRequest.requestTag = photoObject.uploadFileId;
            httpRequest.requestMethod = requestMethod;
            httpRequest.requestHeaders = headers;
            httpRequest.requestUploadLocation = photoObject.saveFilePath;
            // The response is saved as the MD5 plus .xml in the Info folder; ChangeUploadingState
            // later treats the existence of this file as a finished upload.
            string downFilePath = string.Format("{0}{1}{2}", UploadPhotoInfoDirectory(), photoObject.fileMD5, ".xml");
            httpRequest.responseDownloadLocation = downFilePath;
            httpRequest.OnDidFinishLoadingSelector += new HTTPBackgroundRequest.DidFinishLoadingSelector(OnDidFinishLoadingSelector);
            httpRequest.OnDidFinishSelector += new HTTPBackgroundRequest.DidFinishSelector(OnDidFinishSelector);
            httpRequest.startAsynchronous();


        }

        public void OnDidFinishLoadingSelector(Object sender, Int64 progress)
        {
            HTTPBackgroundRequest request = sender as HTTPBackgroundRequest;
            foreach (UploadPhotoObject photoObject in uploadObjectList)
            {
                if (photoObject.uploadFileId == request.requestTag)
                {
                    photoObject.state = UploadState.UploadStateUploading;
                    // Fraction of the file sent: 512,000 of 2,048,000 bytes gives 0.25. A fileSize
                    // of 0 makes this double division give infinity or NaN.
                    photoObject.current = (double)progress / photoObject.fileSize;
                    if (OnUploadPhotoProgress != null)
                    {
                        OnUploadPhotoProgress(photoObject);
                    }
                    break;

                }


            }


        }
        public void OnDidFinishSelector(object sender, bool result, Exception error)
        {
            HTTPBackgroundRequest request = sender as HTTPBackgroundRequest;
            foreach (UploadPhotoObject photoObject in uploadObjectList)
            {
                if (photoObject.uploadFileId == request.requestTag)
                {
                    // The state change, the cache deletion and the restart of waiting items
                    // happen whether or not a finish handler is assigned.
                    if (result)
                    {
                        photoObject.state = UploadState.UploadStateDone;
                    }
                    else
                    {
                        photoObject.state = UploadState.UploadStateError;
                    }
                    if (OnUploadPhotoFinish != null)
                    {
                        OnUploadPhotoFinish(photoObject);
                    }
                    var store = IsolatedStorageFile.GetUserStoreForApplication();
                    if (store.FileExists(photoObject.saveFilePath))
                    {
                        // The cached copy is deleted whether the upload succeeded or failed.
                        store.DeleteFile(photoObject.saveFilePath);
                    }
                    // Called after each finished upload so that waiting photos can take free
                    // slots.
                    ReStartUploadPhoto();

                    break;

                }


            }
        }
        public void RemoveUploadObjectById(long id)
        {
            foreach (UploadPhotoObject photoObject in uploadObjectList)
            {
                if (photoObject.uploadFileId == id)
                {
                    HTTPBackgroundRequest.RemoveTransferWithRequestTag(id);
                    var store = IsolatedStorageFile.GetUserStoreForApplication();
                    if (store.FileExists(photoObject.saveFilePath))
                    {
                        store.DeleteFile(photoObject.saveFilePath);
                    }
                    // The loop breaks right after Remove, because continuing to enumerate a list
                    // changed inside foreach would throw InvalidOperationException.
                    uploadObjectList.Remove(photoObject);
                    SaveUploadList();
                    break;
                }
            }


        }
        public int RequestsCount()
        {
            return HTTPBackgroundRequest.RequestsCount();
        }
        public void clearRequest()
        {
            HTTPBackgroundRequest.clearAllRequest();
        }


        #endregion





        /// <summary>
        /// Settles items left in the Uploading state, for example after the queue is reloaded:
        /// those with a saved server response become Done, and the rest become Error. Waiting, Done
        /// and Error items are left alone.
        /// </summary>
        public void ChangeUploadingState(List<UploadPhotoObject> uploadObjects)
        {
            foreach (UploadPhotoObject photoObject in uploadObjects)
            {
                if (photoObject.state == UploadState.UploadStateUploading)
                {
                    string destFile = string.Format("{0}{1}{2}", UploadPhotoInfoDirectory(), photoObject.fileMD5, ".xml");
                    var store = IsolatedStorageFile.GetUserStoreForApplication();
                    if (store.FileExists(destFile))
                    {
                        photoObject.state = UploadState.UploadStateDone;
                    }
                    else
                    {
                        photoObject.state = UploadState.UploadStateError;
                    }

                }

            }


        }
        /// <summary>
        /// Returns, in input order, the subset of the given objects that still have a live
        /// background request tagged with their uploadFileId.
        /// </summary>
        public List<UploadPhotoObject> getUploadingObject(List<UploadPhotoObject> uploadObjects)
        {
            List<UploadPhotoObject> objects = new List<UploadPhotoObject>();
            foreach (UploadPhotoObject photoObject in uploadObjects)
            {
                bool isUploading = HTTPBackgroundRequest.FindRequestUpLoadingByTag(photoObject.uploadFileId);
                if (isUploading)
                {
                    objects.Add(photoObject);

                }
            }
            return objects;


        }




    }
}
