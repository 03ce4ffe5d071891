/*
 * Builds the bound list of file-browser rows from server file records, one row per record. Rows
 * are matched back to records only by fileId.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CloudAPI_Task;

namespace Jalteto
{
    public class FileBrowserViewModel
    {
        /// <summary>
        /// 文件集合
        /// </summary>
        public ObservableCollection<FileBrowserModel> FileBrowserModels { get; private set; }

        public FileBrowserViewModel()
        {
            this.FileBrowserModels = new ObservableCollection<FileBrowserModel>();
        }

        /// <summary>
        /// Appends to the rows already there without clearing them, so callers that want a fresh
        /// list call RemoveAll first.
        /// </summary>
        public void LoadData(IList<CARespFile> fileList)
        {
            foreach (CARespFile file in fileList)
            {
                Add(file);
            }
        }

        public void Add(CARespFile file)
        {
            FileBrowserModels.Add(new FileBrowserModel()
            {
                fileId = file.fileId,
                FileName = file.fileName,
                CreateDate = file.createDate.ToString(),
                FileIcon = FileSystemManager.CreateInstance().getIconUriWithFile(file, (long)SystemFolderId.SystemFolderId_Files)
            });
        }

        public void Remove(CARespFile file)
        {
            foreach (FileBrowserModel model in FileBrowserModels)
            {
                if (model.fileId == file.fileId)
                {
                    FileBrowserModels.Remove(model);
                    // Only the first row with a matching fileId goes. Leaving the loop right after
                    // Remove also matters, because changing the collection while foreach walks it
                    // throws.
                    break;
                }
            }
        }

        public void RemoveAll()
        {
            FileBrowserModels.Clear();
        }
    }
}
