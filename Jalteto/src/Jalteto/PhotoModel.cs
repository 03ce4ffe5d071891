/*
 * Bindable item for one photo: each setter stores the value and raises PropertyChanged with the
 * property's own name only when the value actually changes, so assigning the same URL or
 * visibility again does not refresh bindings.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Jalteto
{
    public class PhotoModel : INotifyPropertyChanged
    {
        private string _PhotoUrl;
        public string PhotoUrl
        {
            get
            {
                return _PhotoUrl;
            }
            set
            {
                if (value != _PhotoUrl)
                {
                    _PhotoUrl = value;
                    NotifyPropertyChanged("PhotoUrl");
                }
            }
        }

        private Visibility _LoadingIndeterminatey;
        public Visibility LoadingIndeterminatey
        {
            get
            {
                return _LoadingIndeterminatey;
            }
            set
            {
                if (value != _LoadingIndeterminatey)
                {
                    _LoadingIndeterminatey = value;
                    NotifyPropertyChanged("LoadingIndeterminatey");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises nothing when no handler is attached; the name passed must match the property name
        /// exactly for bindings to pick up the change.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
