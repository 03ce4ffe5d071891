/*
 * Holds one file entry for data binding to a list or grid. FileName, CreateDate and FileIcon raise
 * PropertyChanged only when the new string differs from the stored one, so a bound view refreshes
 * just on real changes. fileId is a plain auto-property with no notification.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Jalteto
{
    public class FileBrowserModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Setting this raises no PropertyChanged event, so a bound view will not see later changes
        /// to it.
        /// </summary>
        public long fileId { get; set; }

        private string _FileName;
        public string FileName
        {
            get
            {
                return _FileName;
            }
            set
            {
                // This is an ordinal string comparison. Assigning an equal string, or null over
                // null, raises no event.
                if (value != _FileName)
                {
                    _FileName = value;
                    NotifyPropertyChanged("FileName");
                }
            }
        }

        private string _CreateDate;
        public string CreateDate
        {
            get
            {
                return _CreateDate;
            }
            set
            {
                if (value != _CreateDate)
                {
                    _CreateDate = value;
                    NotifyPropertyChanged("CreateDate");
                }
            }
        }

        private string _FileIcon;
        public string FileIcon
        {
            get
            {
                return _FileIcon;
            }
            set
            {
                if (value != _FileIcon)
                {
                    _FileIcon = value;
                    NotifyPropertyChanged("FileIcon");
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the call cannot leave it null when invoked.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion INotifyPropertyChanged Members

    }
}
