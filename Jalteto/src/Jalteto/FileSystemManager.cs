/*
 * Manages a cloud file store for the app, building request tasks through CloudAPI for listing,
 * creating, deleting, renaming, moving, copying and sharing files and folders. Most mutating calls
 * start the HTTP request at once and hook the task's response event back into this manager, which
 * then raises its own notification delegates so views can update their folder contents. A single
 * shared instance holds the per-task lookup table and, through its FileSystemHelper, the cut/copy
 * clipboard state that pasteFilesToFolder later consumes. The can* methods are pure checks on file
 * ids and kinds that callers use to gate operations.
 */
namespace Jalteto
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.IO.IsolatedStorage;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media.Imaging;
	using Utility.IsolatedHelper;
	using CloudAPI_Task;
	using Utility;
	using CommonLibrary.UtilitiesClass;

	public class FileSystemManager
	{

		public delegate void RenameFileNotification(long fileId, CARespFile _newFile, SystemFolderId _systemFolderId);

		public delegate void RemoveFileNotification(long fileId, long _parentFolderId, SystemFolderId _systemFolderId);

		public delegate void AddFileNotification(long _parentFolderId, SystemFolderId _systemFolderId, CARespFile _file);

		public delegate void FolderDidChangeNotification(long _parentFolderId, SystemFolderId _systemFolderId, IList<CARespFile> _fileList);

		/// <summary>
		/// Marked volatile so the unlocked first null check in CreateInstance sees a fully
		/// constructed instance written by another thread.
		/// </summary>
		private static volatile FileSystemManager _instance = null;

		private static readonly object lockHelper = new object();

		/// <summary>
		/// Holds the cut/copy clipboard (list, cut flag, source parent, system folder) plus
		/// media-type and parent-index lookups used throughout.
		/// </summary>
		public FileSystemHelper _helper;
		/// <summary>
		/// Maps a request task's GetHashCode() to extra data, such as the system folder id, that
		/// the task's response callback cannot carry itself. Entries are added only for list-files
		/// and create-folder tasks.
		/// </summary>
		private Dictionary<long, Dictionary<string, long>> dictSearchIndex = new Dictionary<long, Dictionary<string, long>>();

		/// <summary>
		/// These are plain delegate fields rather than events, so assigning with = replaces every
		/// earlier subscriber and any holder of the instance can invoke them.
		/// </summary>
		public FolderDidChangeNotification OnFolderDidChangeNotification;

		public AddFileNotification OnAddFileNotification;

		public RemoveFileNotification OnRemoveFileNotification;

		public RenameFileNotification OnRenameFileNotification;

		private FileSystemManager()
		{
			this._helper = new FileSystemHelper();
		}

		/// <summary>
		/// Double-checked locking: the outer check skips the lock once the instance exists, and the
		/// inner check stops two threads that both saw null from each building one.
		/// </summary>
		public static FileSystemManager CreateInstance()
		{
			if (FileSystemManager._instance == null)
			{
				lock (FileSystemManager.lockHelper)
				{
					if (FileSystemManager._instance == null)
					{
						FileSystemManager._instance = new FileSystemManager();
					}
				}
			}
			return FileSystemManager._instance;
		}

		/// <summary>
		/// Clears UploadPhotoManager's pending uploads and requests before purging the user photo
		/// directory in isolated storage.
		/// </summary>
		public void clearAllFileCache()
		{
			UploadPhotoManager.CreateInstance().ClearUploadList();
			UploadPhotoManager.CreateInstance().clearRequest();
			IsolatedStorageFile userStoreForApplication = IsolatedStorageFile.GetUserStoreForApplication();
			userStoreForApplication.PurgeDirectory(UploadPhotoManager.GetUserPhotoDirectory());
		}

		/// <summary>
		/// Requests one non-recursive page of up to 5000 entries of all types with large icons. The
		/// system folder id is stored against the task's hash so OnListFilesResponse can report
		/// which system folder the listing belongs to.
		/// </summary>
		public object loadFolderFormNet(long folderId, SystemFolderId systemFolderId)
		{
			CAReqListFile cAReqListFile = new CAReqListFile();
			cAReqListFile.folderId = folderId;
			cAReqListFile.recursive = RecursiveFlag.Recursive_NO;
			cAReqListFile.fileType = FileType.FileType_All;
			cAReqListFile.iconOption = IconOption.IconOption_Large;
			cAReqListFile.mediaType = MediaType.MediaType_All;
			cAReqListFile.mediaAttr = GetMediaAttr.GetMediaAttr_NO;
			cAReqListFile.pageNum = 1;
			cAReqListFile.pageSize = 5000;
			CATaskListFiles cATaskListFiles = (CATaskListFiles)CloudAPI.CreateInstance().listFiles(cAReqListFile);
			cATaskListFiles.RequestHttp();
			cATaskListFiles.OnListFilesResponse += new CATaskListFiles.ListFilesResponse(this.OnListFilesResponse);
			this.setSearchTask(cATaskListFiles, (long)systemFolderId);
			return cATaskListFiles;
		}

		/// <summary>
		/// forceReload is not consulted, and every call goes to the network.
		/// </summary>
		public object loadFolder(long folderId, SystemFolderId systemFolderId, bool forceReload)
		{
			return this.loadFolderFormNet(folderId, systemFolderId);
		}

		/// <summary>
		/// Recursion is requested only when systemFolderId sorts below SystemFolderId_VirtualBegin.
		/// Unlike loadFolderFormNet, the task is returned without calling RequestHttp, subscribing
		/// a handler or registering it in dictSearchIndex.
		/// </summary>
		public object listMediaFiles(long folderId, MediaType mediaType, SystemFolderId systemFolderId, bool forceReload, int pageSize, int pageNum)
		{
			CAReqListFile cAReqListFile = new CAReqListFile();
			cAReqListFile.folderId = folderId;
			cAReqListFile.recursive = ((systemFolderId < SystemFolderId.SystemFolderId_VirtualBegin) ? RecursiveFlag.Recursive_YES : RecursiveFlag.Recursive_NO);
			cAReqListFile.fileType = FileType.FileType_File;
			cAReqListFile.iconOption = IconOption.IconOption_Small | IconOption.IconOption_Large;
			cAReqListFile.mediaType = mediaType;
			cAReqListFile.mediaAttr = GetMediaAttr.GetMediaAttr_YES;
			cAReqListFile.pageNum = pageNum;
			cAReqListFile.pageSize = pageSize;
			return CloudAPI.CreateInstance().listMediaFiles(cAReqListFile);
		}

		/// <summary>
		/// Falls back to "WindowsPhone" when the device name is null or empty, then inserts the
		/// name into the fixed format string.
		/// </summary>
		public string longliveUploadFolderName()
		{
			string deviceName = UserDeviceInfo.GetDeviceName();
			if (string.IsNullOrEmpty(deviceName))
			{
				deviceName = "WindowsPhone";
			}
			return string.Format("{0}相册", deviceName);
		}

		/// <summary>
		/// Splits the path into parent and leaf, for example "Root\Sub\Leaf" into "Root\Sub" and
		/// "Leaf", and returns the create-folder task without starting it.
		/// </summary>
		public object createPhotoFolder(string folderPathName, long systemFolderId)
		{
			string directoryName = System.IO.Path.GetDirectoryName(folderPathName);
			string fileName = System.IO.Path.GetFileName(folderPathName);
			return CloudAPI.CreateInstance().createFolder(systemFolderId, directoryName, fileName);
		}

		/// <summary>
		/// Passes a null path so the folder is created directly under systemFolderId. The response
		/// comes back through OnCreateFolderResponse, which raises OnAddFileNotification.
		/// </summary>
		public object createFolder(string folderName, long systemFolderId)
		{
			CATaskCreateFolder cATaskCreateFolder = (CATaskCreateFolder)CloudAPI.CreateInstance().createFolder(systemFolderId, null, folderName);
			cATaskCreateFolder.RequestHttp();
			cATaskCreateFolder.OnCreateFolderResponse += new CATaskCreateFolder.CreateFolderResponse(this.OnCreateFolderResponse);
			this.setSearchTask(cATaskCreateFolder, systemFolderId);
			return cATaskCreateFolder;
		}

		public object shareFile(CARespFile fileList, IList<string> shareMobileList, IList<string> shareEmailList)
		{
			return CloudAPI.CreateInstance().shareFile(fileList.fileId, shareMobileList, shareEmailList);
		}

		/// <summary>
		/// Issues one delete request per entry, choosing file or folder deletion by isFile, and
		/// returns true without waiting for any response. canDeleteFiles is not checked here.
		/// </summary>
		public bool deleteFiles(IList<CARespFile> fileList)
		{
			foreach (CARespFile file in fileList)
			{
				if (file.isFile)
				{
					CATaskDeleteFile cATaskDeleteFile = (CATaskDeleteFile)CloudAPI.CreateInstance().deleteFile(file.fileId);
					cATaskDeleteFile.OnDeleteFileResponse += new CATaskDeleteFile.DeleteFileResponse(this.OnRemoveFileResponse);
					cATaskDeleteFile.RequestHttp();
				}
				else
				{
					CATaskDeleteFolder cATaskDeleteFolder = (CATaskDeleteFolder)CloudAPI.CreateInstance().deleteFolder(file.fileId);
					cATaskDeleteFolder.OnDeleteFolderResponse += new CATaskDeleteFolder.DeleteFolderResponse(this.OnRemoveFileResponse);
					cATaskDeleteFolder.RequestHttp();
				}
			}
			return true;
		}

		/// <summary>
		/// Starts a single delete without subscribing to the response, so no remove notification is
		/// raised for it.
		/// </summary>
		public void deleteFile(CARespFile file)
		{
			CloudAPITask cloudAPITask;
			if (file.isFile)
			{
				cloudAPITask = (CloudAPITask)CloudAPI.CreateInstance().deleteFile(file.fileId);
			}
			else
			{
				cloudAPITask = (CloudAPITask)CloudAPI.CreateInstance().deleteFolder(file.fileId);
			}
			cloudAPITask.RequestHttp();
		}

		/// <summary>
		/// Returns false without any request when canRenameFile rejects the entry, otherwise true
		/// once the request is sent. The outcome arrives later through OnRenameFileResponse.
		/// </summary>
		public bool renameFile(CARespFile file, string name, long folderId)
		{
			if (!this.canRenameFile(file))
			{
				return false;
			}
			if (file.isFile)
			{
				CATaskRenameFile cATaskRenameFile = (CATaskRenameFile)CloudAPI.CreateInstance().renameFile(file.fileId, name);
				cATaskRenameFile.OnRenameFileResponse += new CATaskRenameFile.RenameFileResponse(this.OnRenameFileResponse);
				cATaskRenameFile.RequestHttp();
			}
			else
			{
				CATaskRenameFolder cATaskRenameFolder = (CATaskRenameFolder)CloudAPI.CreateInstance().renameFolder(file.fileId, name);
				cATaskRenameFolder.OnRenameFolderResponse += new CATaskRenameFolder.RenameFolderResponse(this.OnRenameFileResponse);
				cATaskRenameFolder.RequestHttp();
			}
			return true;
		}

		/// <summary>
		/// Only records the clipboard state in the helper, and nothing is moved until
		/// pasteFilesToFolder. Returns false and leaves the earlier clipboard untouched when
		/// canCutFiles fails.
		/// </summary>
		public bool cutFiles(IList<CARespFile> fileList, long folderId, SystemFolderId systemFolderId)
		{
			if (!this.canCutFiles(fileList))
			{
				return false;
			}
			this._helper.copyCutFileList = fileList;
			this._helper.copyCutIsCutOperation = true;
			this._helper.copyCutSrcParentFolderId = folderId;
			this._helper.copyCutSystemFolderId = systemFolderId;
			return true;
		}

		public void resetCopyCutFileList()
		{
			this._helper.copyCutFileList = null;
		}

		/// <summary>
		/// For a cut, each entry is moved (file or folder request by isFile), and the responses
		/// raise remove-then-add notifications. Otherwise each entry is copied with no response
		/// handler. Afterwards the list and cut flag are cleared, so a cut can be pasted once.
		/// </summary>
		public bool pasteFilesToFolder(long folderId, SystemFolderId systemFolderId)
		{
			if (!this.canPasteFilesToFolder(folderId, systemFolderId))
			{
				return false;
			}
			foreach (CARespFile file in this._helper.copyCutFileList)
			{
				if (this._helper.copyCutIsCutOperation)
				{
					if (file.isFile)
					{
						CATaskMoveFile cATaskMoveFile = (CATaskMoveFile)CloudAPI.CreateInstance().moveFile(file.fileId, folderId, string.Empty);
						cATaskMoveFile.OnMoveFileResponse += new CATaskMoveFile.MoveFileResponse(this.OnMoveFileResponse);
						cATaskMoveFile.RequestHttp();
					}
					else
					{
						CATaskMoveFolder cATaskMoveFolder = (CATaskMoveFolder)CloudAPI.CreateInstance().moveFolder(file.fileId, folderId, string.Empty);
						cATaskMoveFolder.OnMoveFolderResponse += new CATaskMoveFolder.MoveFolderResponse(this.OnMoveFileResponse);
						cATaskMoveFolder.RequestHttp();
					}
				}
				else
				{
					CATaskCopyFile cATaskCopyFile = (CATaskCopyFile)CloudAPI.CreateInstance().copyFile(file.fileId, folderId, string.Empty);
					cATaskCopyFile.RequestHttp();
				}
			}
			this.resetCopyCutFileList();
			this._helper.copyCutIsCutOperation = false;
			return true;
		}

		/// <summary>
		/// The helper returns -1 when it has no id for the path, and then the system folder id
		/// itself is used as the target. forceCreate is not consulted.
		/// </summary>
		public long longLiveFolderId(string folderPathName, long systemFolderId, bool forceCreate)
		{
			long folderId = this._helper.longLiveFolderId(folderPathName, systemFolderId);
			if (folderId == -1)
			{
				folderId = systemFolderId;
			}
			return folderId;
		}

		/// <summary>
		/// Returns an Image whose source is a fixed absolute URI, whatever file and folder are
		/// passed.
		/// </summary>
		public Image getIconWithFile(CARespFile file, long systemFolderId)
		{
			return new Image
			{
				Source = new BitmapImage(new Uri("http://images.example/photos/sample-photo.jpg", UriKind.RelativeOrAbsolute))
			};
		}

		/// <summary>
		/// Files first try an extension-specific icon: "Photo.JPG" gives "jpg" and, if the helper
		/// recognises it, "icon_jpg.png". Otherwise the file's media type picks a generic icon.
		/// Folders with a negative fileId use that id as their system folder, else systemFolderId
		/// is used. A folder with no media type and fileId 0 gets the sync icon.
		/// </summary>
		public string getIconUriWithFile(CARespFile file, long systemFolderId)
		{
			string result = null;
			if (file.isFile)
			{
				string extension = System.IO.Path.GetExtension(file.fileName);
				if (extension.Length > 0)
				{
					// Substring(1) drops the leading dot that Path.GetExtension includes, and
					// ToLower makes the icon name case-insensitive.
					extension = extension.Substring(1).ToLower();
					if (this._helper.isContainsMediaByName(extension))
					{
						result = "../Resource/image/icon/icon_" + extension + ".png";
					}
				}
				if (result == null)
				{
					switch (this.getFileMediaType(file))
					{
					case MediaType.MediaType_Image:
						result = "../Resource/image/icon/icon_image.png";
						break;
					case MediaType.MediaType_Music:
						result = "../Resource/image/icon/icon_music.png";
						break;
					case MediaType.MediaType_Video:
						result = "../Resource/image/icon/icon_video.png";
						break;
					case MediaType.MediaType_Document:
						result = "../Resource/image/icon/icon_document.png";
						break;
					case MediaType.MediaType_WebPage:
						result = "../Resource/image/icon/icon_webpage.png";
						break;
					default:
						result = "../Resource/image/icon/icon_other.png";
						break;
					}
				}
			}
			else
			{
				SystemFolderId folderSystemId = (SystemFolderId)((file.fileId < 0) ? file.fileId : systemFolderId);
				switch (this.getMediaTypeWithSystemFolder(folderSystemId))
				{
				case MediaType.MediaType_Image:
					result = "../Resource/image/icon/icon_folder_image.png";
					break;
				case MediaType.MediaType_Music:
					result = "../Resource/image/icon/icon_folder_music.png";
					break;
				case MediaType.MediaType_Video:
					result = "../Resource/image/icon/icon_folder_video.png";
					break;
				case MediaType.MediaType_Document:
					result = "../Resource/image/icon/icon_folder_document.png";
					break;
				default:
					if (file.fileId == 0)
					{
						result = "../Resource/image/icon/icon_folder_sync.png";
					}
					else
					{
						result = "../Resource/image/icon/icon_folder.png";
					}
					break;
				}
			}
			return result;
		}

		public MediaType getFileMediaType(CARespFile file)
		{
			return this._helper.getFileMediaType(file);
		}

		/// <summary>
		/// The search, plain and "New" variants of each system folder share one media type. Any
		/// other id, including ordinary folders, yields MediaType_All.
		/// </summary>
		public MediaType getMediaTypeWithSystemFolder(SystemFolderId systemFolderId)
		{
			MediaType result = MediaType.MediaType_All;
			switch (systemFolderId)
			{
			case SystemFolderId.SystemFolderId_SearchMusic:
			case SystemFolderId.SystemFolderId_Music:
			case SystemFolderId.SystemFolderId_New_Music:
				result = MediaType.MediaType_Music;
				break;
			case SystemFolderId.SystemFolderId_SearchMovie:
			case SystemFolderId.SystemFolderId_Movie:
			case SystemFolderId.SystemFolderId_New_Movie:
				result = MediaType.MediaType_Video;
				break;
			case SystemFolderId.SystemFolderId_SearchImage:
			case SystemFolderId.SystemFolderId_Image:
			case SystemFolderId.SystemFolderId_New_Image:
				result = MediaType.MediaType_Image;
				break;
			case SystemFolderId.SystemFolderId_SearchDocument:
			case SystemFolderId.SystemFolderId_Document:
			case SystemFolderId.SystemFolderId_New_Document:
				result = MediaType.MediaType_Document;
				break;
			}
			return result;
		}

		/// <summary>
		/// False when any entry has a non-positive id or when the list is empty. For example, ids
		/// {5, 0} give false because id 0 is rejected.
		/// </summary>
		public bool canDeleteFiles(IList<CARespFile> fileList)
		{
			foreach (CARespFile file in fileList)
			{
				if (file.fileId <= 0)
				{
					return false;
				}
			}
			return fileList != null && fileList.Count > 0;
		}

		/// <summary>
		/// Only positive ids are renameable, so system folders (negative ids) and id 0 are
		/// excluded.
		/// </summary>
		public bool canRenameFile(CARespFile file)
		{
			return file.fileId > 0;
		}

		/// <summary>
		/// A null list is rejected but an empty list passes, unlike canDeleteFiles. Any
		/// non-positive id rejects the whole list.
		/// </summary>
		public bool canCutFiles(IList<CARespFile> fileList)
		{
			if (fileList == null)
			{
				return false;
			}
			foreach (CARespFile file in fileList)
			{
				if (file.fileId <= 0)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Passes only when every entry is a file, so an empty list returns true.
		/// </summary>
		public bool canShareFiles(IList<CARespFile> fileList)
		{
			foreach (CARespFile file in fileList)
			{
				if (!file.isFile)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Same file-only rule as canShareFiles, with a final non-null requirement on the list.
		/// </summary>
		public bool canCopyFiles(IList<CARespFile> fileList)
		{
			foreach (CARespFile file in fileList)
			{
				if (!file.isFile)
				{
					return false;
				}
			}
			return fileList != null;
		}

		/// <summary>
		/// The target must differ from the source parent, lie in the same system folder, and a
		/// non-empty list must be held. Cutting from folder 10 under SystemFolderId_Files allows a
		/// paste into 12 under SystemFolderId_Files, but not into 10.
		/// </summary>
		public bool canPasteFilesToFolder(long folderId, SystemFolderId systemFolderId)
		{
			return this._helper.copyCutSrcParentFolderId != folderId && this._helper.copyCutSystemFolderId == systemFolderId && this._helper.copyCutFileList != null && this._helper.copyCutFileList.Count > 0;
		}

		public IList<CARespFile> filterFileList(IList<CARespFile> fileList, MediaType mediaType)
		{
			return this._helper.filterFileList(fileList, mediaType);
		}

		private void setSearchTask(object task, long folderId)
		{
			Dictionary<string, long> dictionary = new Dictionary<string, long>();
			dictionary.Add("folderId", folderId);
			this.setSearchTask(task, dictionary);
		}

		/// <summary>
		/// Dictionary.Add requires the key to be absent, so a task hash can be registered only once
		/// until its response removes it.
		/// </summary>
		private void setSearchTask(object task, Dictionary<string, long> userInfo)
		{
			this.dictSearchIndex.Add(task.GetHashCode(), userInfo);
		}

		/// <summary>
		/// Reads the entry that loadFolderFormNet stored and removes it. The stored long is the
		/// system folder id and is cast back to SystemFolderId, so 5 stored becomes
		/// (SystemFolderId)5. The indexer requires the entry to exist. Listeners are told only on
		/// success.
		/// </summary>
		public void OnListFilesResponse(object sender, long folderId, CARespListFiles listFiles, Exception error)
		{
			long hashCode = sender.GetHashCode();
			IDictionary<string, long> dictionary = this.dictSearchIndex[hashCode];
			SystemFolderId systemFolderId = (SystemFolderId)dictionary["folderId"];
			this.dictSearchIndex.Remove(hashCode);
			if (error == null && this.OnFolderDidChangeNotification != null)
			{
				this.OnFolderDidChangeNotification(folderId, systemFolderId, listFiles.fileList);
			}
		}

		/// <summary>
		/// Dictionary.Remove on an absent key does nothing, so this handler also tolerates tasks
		/// that were never registered. The notification is always tagged SystemFolderId_Files.
		/// </summary>
		public void OnCreateFolderResponse(object sender, string relativePath, CARespFile folder, long destParentFolderId, Exception error)
		{
			long hashCode = sender.GetHashCode();
			this.dictSearchIndex.Remove(hashCode);
			SystemFolderId systemFolderId = SystemFolderId.SystemFolderId_Files;
			if (error == null && this.OnAddFileNotification != null)
			{
				this.OnAddFileNotification(destParentFolderId, systemFolderId, folder);
			}
		}

		/// <summary>
		/// The parent folder is looked up from the helper's index by file id, and the notification
		/// fires only on success.
		/// </summary>
		public void OnRemoveFileResponse(object sender, long fileId, Exception error)
		{
			long hashCode = sender.GetHashCode();
			this.dictSearchIndex.Remove(hashCode);
			SystemFolderId systemFolderId = SystemFolderId.SystemFolderId_Files;
			long parentFolderId = this._helper.fileParentIndex(fileId);
			if (error == null && this.OnRemoveFileNotification != null)
			{
				this.OnRemoveFileNotification(fileId, parentFolderId, systemFolderId);
			}
		}

		/// <summary>
		/// A successful move is reported as a removal with parent 0 followed by an addition under
		/// the destination folder. Each step is raised only if its delegate has a subscriber.
		/// </summary>
		public void OnMoveFileResponse(object sender, CARespFile file, long fileId, long destParentFolderId, Exception error)
		{
			long hashCode = sender.GetHashCode();
			this.dictSearchIndex.Remove(hashCode);
			SystemFolderId systemFolderId = SystemFolderId.SystemFolderId_Files;
			if (error == null)
			{
				if (this.OnRemoveFileNotification != null)
				{
					this.OnRemoveFileNotification(fileId, 0, systemFolderId);
				}
				if (this.OnAddFileNotification != null)
				{
					this.OnAddFileNotification(destParentFolderId, systemFolderId, file);
				}
			}
		}

		/// <summary>
		/// Forwards the server's updated file entry together with the original id so listeners can
		/// replace the old item.
		/// </summary>
		public void OnRenameFileResponse(object sender, CARespFile file, long fileId, Exception error)
		{
			long hashCode = sender.GetHashCode();
			this.dictSearchIndex.Remove(hashCode);
			SystemFolderId systemFolderId = SystemFolderId.SystemFolderId_Files;
			if (error == null && this.OnRenameFileNotification != null)
			{
				this.OnRenameFileNotification(fileId, file, systemFolderId);
			}
		}
	}
}
