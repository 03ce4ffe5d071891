/*
 * Holds one transfer row's display data for Silverlight data binding. Every property except fileId
 * keeps its value in a backing field. Each setter raises PropertyChanged through
 * NotifyPropertyChanged only when the new value differs from the old one. A bound list item
 * therefore redraws just the field that changed.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Jalteto
{
    /// <summary>
    /// Implements INotifyPropertyChanged so a bound control refreshes when the name, date, icon,
    /// size or upload state text changes.
    /// </summary>
    public   class TransferMangerModel : INotifyPropertyChanged
    {

        /// <summary>
        /// Plain auto-property: changing fileId raises no PropertyChanged, so a bound view will not
        /// pick up a new value.
        /// </summary>
        public long fileId { get; set; }
        private string _FileName;
        public string FileName 
        { 
            get 
            { 
                return this._FileName; 
            } 
            set 
            {
                // Skipping equal values keeps repeated assignments of the same text from firing
                // needless change events and redraws.
                if (value != this._FileName)
                {
                    this._FileName = value;
                    NotifyPropertyChanged("FileName");
                }
            
            }
        }
        private string _CreateDate;
        public string CreateDate { 
        
        get 
            { 
                return this._CreateDate; 
            } 
            set 
            {
                if (value != this._CreateDate)
                {
                     this._CreateDate = value; 
                    NotifyPropertyChanged("CreateDate");
                }
            
            }
    }
        private string _FileIcon;
        public string FileIcon { 
        
        get { return this._FileIcon; } 
            set {
                if (value != this._FileIcon)
                {
                    this._FileIcon = value; 
                    NotifyPropertyChanged("FileIcon");
                }

            }
        }

        private string _FileSize;
         public string FileSize { 
        
        get 
            { 
                return this._FileSize; 
            } 
            set 
            {
                if (value != this._FileSize)
                {
                     this._FileSize = value; 
                    NotifyPropertyChanged("FileSize");
                }
            
            }
    }
         /// <summary>
         /// Stored as a numeric byte count, unlike FileSize, which holds text.
         /// </summary>
         private long _SendFileSize;
         public long SendFileSize
         {

             get
             {
                 return this._SendFileSize;
             }
             set
             {
                 if (value != this._SendFileSize)
                 {
                     this._SendFileSize = value;
                     NotifyPropertyChanged("SendFileSize");
                 }

             }
         }

         private string _UploadState;
        public string UploadState { 
        
        get 
            { 
                return this._UploadState; 
            } 
            set 
            {
                if (value != this._UploadState)
                {
                     this._UploadState = value; 
                    NotifyPropertyChanged("UploadState");
                }
            
            }
    }






        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        // Used to notify Silverlight that a property has changed.
        private void NotifyPropertyChanged(string propertyName)
        {
            // The null check is needed because invoking an event that has no subscribers throws
            // NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
