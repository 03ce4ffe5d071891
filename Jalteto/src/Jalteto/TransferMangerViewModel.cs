/*
 * A list of transfer rows for the transfer screen; rows are added, updated by id, removed singly
 * or all cleared, and bound views follow adds, removes and clears through the
 * ObservableCollection's own notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using CloudAPI_Task;

namespace Jalteto
{
    public class TransferMangerViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 传输集合
        /// </summary>
        public ObservableCollection<TransferMangerModel> TransferMangerModels { get; private set; }

        /// <summary>
        /// 标识集合是否被载入
        /// </summary>
        public bool IsDataLoaded { get; private set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public TransferMangerViewModel()
        {
            this.TransferMangerModels = new ObservableCollection<TransferMangerModel>();
        }

        public void AddData(long id, string fileName, DateTime createDate, long fileSize, string state)
        {
            // Every row gets the jpg icon whatever its file name; the date is turned to text with
            // ToString, and the size is formatted by Util.formatFileSize.
            TransferMangerModels.Add(new TransferMangerModel() 
            { 
                fileId = id,
                FileName = fileName, 
                CreateDate = createDate.ToString(), 
                FileIcon = "../Resource/image/icon/icon_jpg.png", 
                FileSize = Util.formatFileSize(fileSize), 
                UploadState = state
            });
        }

        /// <summary>
        /// Only the first row with the id is changed; later rows with the same id keep their state,
        /// and an unknown id changes nothing.
        /// </summary>
        public void ChangeUploadStated(long id, string state)
        {
            foreach (var model in TransferMangerModels)
            {
                if (model.fileId == id)
                {
                    model.UploadState = state;
                    break;
                }
            }
        }

        public void RemoveAll()
        {
            TransferMangerModels.Clear();
        }

        public void Remove(TransferMangerModel model)
        {
            TransferMangerModels.Remove(model);
        }


        /// <summary>
        /// 对指定的属性进行通知
        /// InotifyPropertyChanged的实现
        /// </summary>
        /// <param name="thePropertyName"></param>
        protected void NotifyPropertyChanged(String thePropertyName)
        {
            // The event is raised only when someone has subscribed.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(thePropertyName));
            }
        }

        
    }
}
