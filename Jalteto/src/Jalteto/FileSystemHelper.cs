/*
 * Keeps an on-device cache of the cloud drive for the logged-in user. File records are saved to
 * App.Database, each folder's ordered child ids go to an XML file under a per-login
 * isolated-storage directory, and a fileId-to-parent-folder index lives in a static dictionary
 * that is rewritten to its own XML file on every change. Saving a listing writes each record and
 * its index entry, then the folder's id list; reading walks that id list back, loads each record,
 * and for image folders fills in sub-folders and missing icon URLs. A static
 * extension-to-media-type table, loaded from an XML file in the app's Resource folder on a thread
 * started by each constructor, supplies the media type when a record has none. Static folder ids
 * keyed by path and per-instance copy/cut state are also held here, and clearCache empties all of
 * it, loading the media-type table again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO.IsolatedStorage;
using Utility;
using CloudAPI_Task;
using System.Xml.Linq;

namespace Jalteto
{
    public class FileSystemHelper
    {
        /// <summary>
        /// Shared by every instance: a lower-case extension without its dot, as written in the
        /// resource file, mapped to the media type number kept as a string; replaced only by
        /// loadMediaTypeOnThread once its table is complete.
        /// </summary>
        public static Dictionary<string, string> _dictMediaType = new Dictionary<string, string>();
        /// <summary>
        /// Maps fileId to parent folder id; stays null until the first getFileParentIndex call,
        /// which loads it once and keeps it for the rest of the process.
        /// </summary>
        private static Dictionary<long, long> g_dictFileParentIndex = null;
        /// <summary>
        /// Holds a pending copy or cut: the chosen files, whether it is a cut, the source parent
        /// folder and its system folder; clearCache empties only the list.
        /// </summary>
        public IList<CARespFile> copyCutFileList = null;
        public bool copyCutIsCutOperation = false;
        public long copyCutSrcParentFolderId = 0;
        public SystemFolderId copyCutSystemFolderId;
        /// <summary>
        /// Static map from the key built by getLongLiveFolderKey to a folder id, filled by
        /// OnCreateFolderResponse and read by longLiveFolderId.
        /// </summary>
        public static Dictionary<string, long> dictLongLiveFolder = new Dictionary<string, long>();

        public FileSystemHelper()
        {
            // Each new instance starts another load of the shared static table, so lookups made
            // before the thread finishes return MediaType_Other.
            System.Threading.Thread t = new System.Threading.Thread(loadMediaTypeOnThread);
            t.Start();
        }

        public void clearCache()
        {
            if (copyCutFileList != null)
            {
                copyCutFileList.Clear();
            }
            // The table is swapped for an empty one and loaded again, so until that thread finishes
            // every extension lookup returns MediaType_Other.
            _dictMediaType = new Dictionary<string, string>();
            new System.Threading.Thread(loadMediaTypeOnThread).Start();
            if (g_dictFileParentIndex != null)
            {
                // Set to null, so the next getFileParentIndex call loads the saved XML of the user
                // then logged in.
                g_dictFileParentIndex = null;
            }
            dictLongLiveFolder.Clear();
        }

        public MediaType getFileMediaType(CARespFile file)
        {
            // The type stored on the record wins; the extension is consulted only when the record
            // says unknown.
            MediaType fileMediaType = (MediaType)file.mediaType;
            if (fileMediaType == MediaType.MediaType_Other)
            {
                fileMediaType = getFileMediaTypeByName(file.fileName);
            }
            return fileMediaType;
        }


        public bool isContainsMediaByName(string name)
        {
            return _dictMediaType.ContainsKey(name);
        }
        public MediaType getFileMediaTypeByName(string name)
        {
            MediaType fileMediaType = MediaType.MediaType_Other;
            // Example: "Photo.JPG" gives ".JPG", which becomes "jpg" before the lookup; a name
            // with no extension returns unknown without touching the table.
            string fileExt = System.IO.Path.GetExtension(name);
            if (!String.IsNullOrEmpty(fileExt))
            {
                if (fileExt.StartsWith("."))
                {
                    fileExt = fileExt.Substring(1);
                }
                fileExt = fileExt.ToLower();
                if (_dictMediaType.ContainsKey(fileExt))
                {
                    string filetype = _dictMediaType[fileExt];
                    if (!System.String.IsNullOrEmpty(filetype))
                    {
                        // The table value is parsed as a 16-bit number; a non-numeric value makes
                        // Convert.ToInt16 throw here.
                        fileMediaType = (MediaType)System.Convert.ToInt16(filetype);
                        // Numbers above MediaType_Document are reported as unknown, so callers
                        // only see values up to that member.
                        if (fileMediaType > MediaType.MediaType_Document)
                        {
                            fileMediaType = MediaType.MediaType_Other;
                        }
                    }
                }
            }
            return fileMediaType;
        }

        private static void loadMediaTypeOnThread()
        {
            XElement elem = XElement.Load("Resource/file/mediaType.xml");
            // Built apart and swapped in whole, so lookups on other threads never see it half filled.
            Dictionary<string, string> dictMediaType = new Dictionary<string, string>();

            // Expected layout: type elements whose value attribute is the media type number and
            // whose text is a comma-separated extension list.
            foreach (var mt in elem.Elements("type"))
            {
                string mtvalue = (string)mt.Attribute("value");
                // Elements without a value attribute, or with an empty one, are skipped.
                if (!String.IsNullOrEmpty(mtvalue))
                {
                    try
                    {
                        // Only the whole text is trimmed, so in "jpg, png" the second key keeps
                        // its leading space.
                        string[] filetypelist = mt.Value.Trim().Split(',');
                        foreach (string ext in filetypelist)
                        {
                            // A duplicate extension within the file makes Add throw; the catch logs
                            // it and the rest of that element's list is dropped.
                            dictMediaType.Add(ext, mtvalue);
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog.CreateInstance().setExceptionLog("Read mediaType Xml err:" + ex.ToString());
                    }
                }

            }
            _dictMediaType = dictMediaType;

        }


        private string getLongLiveFolderKey(String folderPathName, long systemFolderId)
        {
            // Example: path "Docs/Work/" with id 5 gives "LongLiveFolder_5_Docs/Work/".
            String folderKey = String.Format("LongLiveFolder_{0:d}_{1}", systemFolderId, folderPathName);
            return folderKey;
        }
        public long longLiveFolderId(String folderPathName, long systemFolderId)
        {
            // -1 means no folder has been recorded under this key.
            long folderId = -1;
            string folderKey = getLongLiveFolderKey(folderPathName, systemFolderId);
            if (dictLongLiveFolder.ContainsKey(folderKey))
            {
                folderId = dictLongLiveFolder[folderKey];
            }
            return folderId;
        }

        public static String cacheDirectory()
        {

            String lname = UserManager.CreateInstance().getLoginName();
            // One cache root per login name, so two accounts on the device never share cached
            // listings or the parent index file.
            String rootPath = String.Format("{0}\\Filesystemcache", lname);

            IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();

            // Created on demand; every path helper below goes through here, so each call checks
            // isolated storage.
            if (!isf.DirectoryExists(rootPath))
            {
                isf.CreateDirectory(rootPath);
            }
            return rootPath;

        }

        public static String fileCacheDirectory(long folderId)
        {
            String fileCacheDirectory;
            SystemFolderId systemFolderId = (SystemFolderId)folderId;
            // Only the shared and recycle system folders keep their own content directory; every
            // other value shares the root one.
            switch (systemFolderId)
            {
                case SystemFolderId.SystemFolderId_BeShared:
                case SystemFolderId.SystemFolderId_Recycle:
                    break;
                default:
                    systemFolderId = SystemFolderId.SystemFolderId_Root;
                    break;
            }
            if (systemFolderId > 0)
            {
                systemFolderId = SystemFolderId.SystemFolderId_Root;
            }
            // After the switch the value is always a defined member, so its name is written, e.g.
            // "{login}\Filesystemcache/Folder_SystemFolderId_Root_FileCache" for an ordinary
            // folder.
            fileCacheDirectory = String.Format("{0}/Folder_{1}_{2}", cacheDirectory(), Convert.ToString(systemFolderId), "FileCache");
            IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
            if (!isf.DirectoryExists(fileCacheDirectory))
            {
                isf.CreateDirectory(fileCacheDirectory);
            }
            return fileCacheDirectory;
        }

        public static String getFileContentSavePath(long fileId, long folderId)
        {
            // Example: file 42 in an ordinary folder maps to "file_42.dat" inside the root content
            // directory.
            string filepath = String.Format("{0}/file_{1:d}.dat", fileCacheDirectory(folderId), fileId);
            return filepath;
        }
        public static String getFileParentIndexSavePath()
        {
            string filepath = String.Format("{0}/FileParentIndex.xml", cacheDirectory());
            return filepath;
        }
        public String getFolderFileListSavePath(long folderId, SystemFolderId systemFolderId)
        {
            // Every system folder id above VirtualBegin is written under the Root name, so only ids
            // at or below it keep their own name; e.g. folder 7 is saved as
            // "Sys_SystemFolderId_Root_folder_7.xml".
            if (systemFolderId > SystemFolderId.SystemFolderId_VirtualBegin)
            {
                systemFolderId = SystemFolderId.SystemFolderId_Root;
            }
            string filepath = String.Format("{0}/Sys_{1}_folder_{2}.xml", cacheDirectory(), systemFolderId, folderId);
            return filepath;
        }

        public static void saveFile(CARespFile file, long folderId)
        {
            // Each single save is flushed at once; folderId plays no part in where the record
            // goes.
            App.Database.Save(file);
            App.Database.Flush();
        }

        public static void deleteFile(CARespFile file, long folderId)
        {
            App.Database.Delete(file);
            App.Database.Flush();
        }

        /// <summary>
        /// key fileId value folderId;
        /// </summary>
        public static Dictionary<long, long> getFileParentIndex()
        {
            // Loaded from disk only on the first call; later calls return the same dictionary,
            // which callers change in place.
            if (g_dictFileParentIndex == null)
            {

                string savePath = getFileParentIndexSavePath();

                Utility.SerializationHelper.DictionarySerializer<long, long>
                    ds = Utility.SerializationHelper.DictionarySerializer<long, long>.LoadXML(savePath);
                // A null result from LoadXML, such as when nothing has been saved yet, starts an
                // empty index.
                if (ds == null)
                {
                    g_dictFileParentIndex = new Dictionary<long, long>();
                }
                else
                {
                    g_dictFileParentIndex = ds.Dictionary;
                }
            }
            return g_dictFileParentIndex;
        }

        public static long fileParentIndexGetParentFolderIdNum(long fileId)
        {
            Dictionary<long, long> dictFileParentIndex = getFileParentIndex();
            if (dictFileParentIndex.ContainsKey(fileId))
            {
                return dictFileParentIndex[fileId];
            }
            // The files root is returned for a file that has no entry.
            return (long)SystemFolderId.SystemFolderId_Files;
        }

        public long fileParentIndex(long fileId)
        {
            return fileParentIndexGetParentFolderIdNum(fileId);
        }


        public static void fileParentIndexRemoveFileId(long fileId)
        {
            Dictionary<long, long> dictFileIndex = getFileParentIndex();
            if (dictFileIndex.ContainsKey(fileId))
            {
                dictFileIndex.Remove(fileId);
            }
            // The whole index is written back to XML on every removal, even when the id was
            // absent.
            string savePath = getFileParentIndexSavePath();

            Utility.SerializationHelper.DictionarySerializer<long, long> ds = new Utility.SerializationHelper.DictionarySerializer<long, long>();
            ds.Dictionary = dictFileIndex;
            ds.SaveXML(savePath);
        }

        public static void fileParentIndexSaveFileId(long fileId, long parentFolderId)
        {
            // Parent ids at or below VirtualBegin are neither recorded nor written.
            if (parentFolderId > (long)SystemFolderId.SystemFolderId_VirtualBegin)
            {
                Dictionary<long, long> dictFileIndex = getFileParentIndex();
                // Remove then Add overwrites an earlier parent, so a file keeps only its latest
                // folder.
                if (dictFileIndex.ContainsKey(fileId))
                {
                    dictFileIndex.Remove(fileId);
                }
                dictFileIndex.Add(fileId, parentFolderId);
                string savePath = getFileParentIndexSavePath();
                Utility.SerializationHelper.DictionarySerializer<long, long> ds = new Utility.SerializationHelper.DictionarySerializer<long, long>();
                ds.Dictionary = dictFileIndex;
                // Every call rewrites the full index file, so saving a listing of N files writes
                // it N times.
                ds.SaveXML(savePath);
            }
        }
        public void saveFileIdList(List<long> fileIdList, long folderId, SystemFolderId systemFolderId)
        {
            // Replaces any earlier list for this folder with fileIdList in its given order.
            string savePath = getFolderFileListSavePath(folderId, systemFolderId);
            Utility.SerializationHelper.CollectionSerializer<long> cs = new Utility.SerializationHelper.CollectionSerializer<long>();
            cs.ObjectList = fileIdList;
            cs.SaveXML(savePath);
        }
        public void removeFileIdListFile(long folderId, SystemFolderId systemFolderId)
        {
            string savePath = getFolderFileListSavePath(folderId, systemFolderId);
            IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
            if (isf.FileExists(savePath))
            {
                isf.DeleteFile(savePath);
            }
        }

        public void saveFileList(List<CARespFile> fileList, long folderId, SystemFolderId systemFolderId)
        {
            // A null list leaves the existing cache untouched; an empty list writes an empty id
            // list, which isFolderCached then treats as not cached.
            if (fileList == null)
                return;

            List<long> fileIdList = new List<long>();
            foreach (CARespFile file in fileList)
            {
                saveFile(file, folderId);
                fileParentIndexSaveFileId(file.fileId, folderId);
                fileIdList.Add(file.fileId);
                // In search results a folder can carry its children inline; those are saved
                // recursively as their own cached folder, using the sub-folder's fileId as folder
                // id and the same search system folder.
                switch (systemFolderId)
                {
                    case SystemFolderId.SystemFolderId_SearchDocument:
                    case SystemFolderId.SystemFolderId_SearchMusic:
                    case SystemFolderId.SystemFolderId_SearchMovie:
                    case SystemFolderId.SystemFolderId_SearchImage:
                    case SystemFolderId.SystemFolderId_Search:
                        if ((!file.isFile) && (file.fileList != null) && (file.fileList.Count() > 0))
                        {
                            saveFileList(file.fileList, file.fileId, systemFolderId);
                        }
                        break;
                }
            }
            // The id list is written last, after every record and index entry it refers to.
            saveFileIdList(fileIdList, folderId, systemFolderId);
        }
        public List<long> getFileIdDictionaryOfFolder(long folderId, SystemFolderId systemFolderId)
        {
            // Returns the very list that getFileIdListOfFolder gives, null when nothing is cached.
            List<long> fileIdList = getFileIdListOfFolder(folderId, systemFolderId);
            return fileIdList;
        }
        /// <summary>
        /// 插入文件记录
        /// </summary>
        public void saveInsertFile(CARespFile file, long fileId, long folderId, SystemFolderId systemFolderId)
        {
            // A folder with no cached list starts a new one holding just this file.
            List<long> fileIdList = getFileIdListOfFolder(folderId, systemFolderId);
            if (fileIdList == null)
            {
                fileIdList = new List<long>();
            }
            // No duplicate check: inserting the same id twice lists it twice, and
            // getFixedFileListOfFolder then returns that file twice.
            fileIdList.Add(fileId);
            saveFile(file, folderId);
            fileParentIndexSaveFileId(file.fileId, folderId);
            saveFileIdList(fileIdList, folderId, systemFolderId);
        }
        /// <summary>
        /// 删除文件记录
        /// </summary>
        /// <param name="fileId"></param>
        public void saveRemoveFile(long fileId, long folderId, SystemFolderId systemFolderId)
        {
            // The stored record is loaded first because deleteFile removes that object from
            // App.Database.
            CARespFile file = getSavedFile(fileId, folderId);
            deleteFile(file, fileId);
            fileParentIndexRemoveFileId(fileId);
            removeFileIdListFile(fileId, systemFolderId);
            List<long> fileIdList = getFileIdListOfFolder(folderId, systemFolderId);
            if (fileIdList != null)
            {
                fileIdList.Remove(fileId);
                saveFileIdList(fileIdList, folderId, systemFolderId);
            }
        }
        public bool isFolderCached(long folderId, SystemFolderId systemFolderId)
        {
            string savePath = getFolderFileListSavePath(folderId, systemFolderId);
            IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
            // True only when the list file exists, loads, and holds at least one id.
            if (!isf.FileExists(savePath))
            {
                return false;
            }
            Utility.SerializationHelper.CollectionSerializer<long>
                cs = Utility.SerializationHelper.CollectionSerializer<long>.LoadXML(savePath);
            List<long> fileIdList = null;
            if (cs != null)
            {
                fileIdList = cs.ObjectList;
                if ((fileIdList != null) && (fileIdList.Count > 0))
                {
                    return true;
                }
            }
            return false;
        }
        public List<long> getFileIdListOfFolder(long folderId, SystemFolderId systemFolderId)
        {
            string savePath = getFolderFileListSavePath(folderId, systemFolderId);
            Utility.SerializationHelper.CollectionSerializer<long>
                cs = Utility.SerializationHelper.CollectionSerializer<long>.LoadXML(savePath);
            // Null when LoadXML finds nothing to read for this folder.
            if (cs == null)
                return null;
            return cs.ObjectList;
        }

        public static CARespFile getSavedFile(long fileId, long folderId)
        {
            getFileContentSavePath(fileId, folderId);
            // The record is looked up by fileId alone; null means it is not in App.Database.
            return App.Database.Load<CARespFile>(fileId);
        }

        public CARespFile getFileById(long fileId, long folderId)
        {
            CARespFile respFile = getSavedFile(fileId, folderId);
            return respFile;
        }
        public List<CARespFile> getFixedFileListOfFolder(long folderId, SystemFolderId systemFolderId)
        {
            Dictionary<long, CARespFile> dictParamAlbum = null;
            // For image folders the folder's own record must be in App.Database with a non-null
            // fileList; its inline children are indexed by id so their icon URLs can fill gaps
            // below.
            if (systemFolderId == SystemFolderId.SystemFolderId_Image)
            {
                dictParamAlbum = new Dictionary<long, CARespFile>();
                CARespFile folder = getSavedFile(folderId, folderId);
                foreach (CARespFile file in folder.fileList)
                {
                    dictParamAlbum.Add(file.fileId, file);
                }
            }


            List<CARespFile> newFileList = null;
            // The cached id list decides membership and order; the result is null when there is
            // none.
            List<long> fileIdList = getFileIdListOfFolder(folderId, systemFolderId);
            if (fileIdList != null)
            {
                newFileList = new List<CARespFile>();
                foreach (long fileId in fileIdList)
                {
                    CARespFile respFile = getFileById(fileId, folderId);
                    // Ids whose record is missing are skipped, so the result can be shorter than
                    // the id list.
                    if (respFile != null)
                    {
                        // An image sub-folder whose stored children list is empty (it must be
                        // non-null) is filled recursively from its own cached listing.
                        if (!respFile.isFile && (systemFolderId == SystemFolderId.SystemFolderId_Image)
                            && (respFile.fileList.Count() == 0))
                        {
                            respFile.fileList = getFixedFileListOfFolder(respFile.fileId, systemFolderId);
                        }
                        // Example: item 7 has no large, medium or small icon URL, but the parent
                        // folder's inline copy of item 7 has all three; they are copied onto the
                        // loaded record for this result only and are not saved.
                        if ((systemFolderId == SystemFolderId.SystemFolderId_Image)
                            && (respFile.iconLargeUrl == null)
                               && (respFile.iconMediumUrl == null)
                               && (respFile.iconSmallUrl == null)
                               && (dictParamAlbum != null)
                               && (dictParamAlbum.Count > 0))
                        {
                            CARespFile pfile = null;
                            dictParamAlbum.TryGetValue(respFile.fileId, out pfile);
                            if (pfile != null)
                            {
                                respFile.iconLargeUrl = pfile.iconLargeUrl;
                                respFile.iconMediumUrl = pfile.iconMediumUrl;
                                respFile.iconSmallUrl = pfile.iconSmallUrl;
                            }

                        }

                        newFileList.Add(respFile);
                    }
                }
            }
            return newFileList;
        }

        public void OnCreateFolderResponse(CARespFile folder, string relativePath, long destParentFolderId)
        {
            string auditFolderName = String.Format("{0}{1}", relativePath, folder.fileName);
            string folderKey = getLongLiveFolderKey(auditFolderName, destParentFolderId);
            // The key names the newest folder, so a folder made again at the same path replaces
            // the earlier id.
            dictLongLiveFolder[folderKey] = folder.fileId;
        }

        /// <summary>
        /// 过滤掉不适合的MediaType
        /// </summary>
        public IList<CARespFile> filterFileList(IList<CARespFile> fileList, MediaType mediaType)
        {
            // fileList must not be null; the result is a new list and the input is left as it was.
            List<CARespFile> newFileList = new List<CARespFile>();
            foreach (CARespFile file in fileList)
            {
                // Keeps a file when its stored type matches or, for an unknown stored type, when
                // its extension maps to mediaType through the shared table.
                if (file.mediaType == (int)mediaType
                    || this.getFileMediaType(file) == mediaType)
                {
                    newFileList.Add(file);
                }
            }
            return newFileList;
        }


    }
}
