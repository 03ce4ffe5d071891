/*
 * Holds a bindable collection of PhotoModel items and can raise PropertyChanged for named
 * properties. Photos is created in the constructor, so bindings get a non-null collection from the
 * start.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Jalteto
{
    public class PhotoViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 照片集合
        /// </summary>
        public ObservableCollection<PhotoModel> Photos { get; private set; }

        public bool IsDataLoaded { get; private set; }

        public PhotoViewModel()
        {
            this.Photos = new ObservableCollection<PhotoModel>();
        }


        private void NotifyPropertyChanged(String propertyName)
        {
            // Copying the delegate to a local before the null check keeps a handler removed in
            // between from causing a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
