/*
 * Grid item with a name and a bitmap that notifies bound UI through INotifyPropertyChanged
 * whenever either property actually changes.
 */
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace Jalteto.GridListController
{
    public class Item : INotifyPropertyChanged
    {
        #region  字段 属性

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                // Assigning the same value raises no event, so rebinding an unchanged name doesn't
                // refresh the UI.
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }

        private BitmapImage _bImage;
        public BitmapImage BImage
        {
            get { return _bImage; }
            set
            {
                if (_bImage != value)
                {
                    _bImage = value;
                    RaisePropertyChanged("BImage");
                }
            }
        }

        #endregion

        #region 事件

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string info)
        {
            // The handler is copied first so an unsubscribe between the null check and the call
            // can't leave a null delegate to invoke.
            var ev = PropertyChanged;
            if (ev != null)
            {
                ev(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion
    }
}
