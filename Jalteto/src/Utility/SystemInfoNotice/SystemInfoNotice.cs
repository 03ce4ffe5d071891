/*
 * Shows the app's current and peak memory use as text in the phone's system tray. Initialize
 * creates the shared ProgressIndicator and hooks the root frame's Navigated event, so every page
 * reached afterwards gets that indicator and the tray colors. Initialize must run before
 * IsStartNotice is set, because the setter uses the indicator. Setting IsStartNotice to true
 * starts a two-second DispatcherTimer that rewrites the indicator text; setting it to false stops
 * the timer and discards it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;

namespace Utility.SystemInfoNotice
{
    public class SystemInfoNotice : INotifyPropertyChanged
    {
        private ProgressIndicator _mangoIndicator;
        private PhoneApplicationPage CurrentPage;
        private DispatcherTimer _timer;
        
        public SystemInfoNotice()
        {
        }

        public  void Initialize(PhoneApplicationFrame frame)
        {
            _mangoIndicator = new ProgressIndicator();
            ((Frame)frame).Navigated += new NavigatedEventHandler(OnRootFrameNavigated);
        }

        /// <summary>
        /// Runs after every navigation because the tray indicator is a per-page attached property:
        /// without reassigning it, a newly shown page would have no indicator. It also makes the
        /// indicator visible whatever IsStartNotice holds.
        /// </summary>
        private void OnRootFrameNavigated(object sender, NavigationEventArgs e)
        {
            object obj = e.Content;
            var currentPage = obj as PhoneApplicationPage;
            CurrentPage = currentPage;
            if (currentPage != null)
            {
                _mangoIndicator.IsVisible = true;
                PhoneApplicationPage applicationPage = currentPage;
                DependencyProperty progressIndicatorProperty = SystemTray.ProgressIndicatorProperty;
                ProgressIndicator progressIndicator = _mangoIndicator;
                ((DependencyObject)applicationPage).SetValue(progressIndicatorProperty, progressIndicator);
                ((DependencyObject)currentPage).SetValue(SystemTray.OpacityProperty, (object)0.9);
                ((DependencyObject)currentPage).SetValue(SystemTray.BackgroundColorProperty, (object)Color.FromArgb(byte.MaxValue, (byte)0, (byte)0, (byte)0));
                ((DependencyObject)currentPage).SetValue(SystemTray.ForegroundColorProperty, (object)Color.FromArgb(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue));
            }
        }



        private static SystemInfoNotice _in;

        /// <summary>
        /// Created lazily on first read, with no lock; later reads return the same object.
        /// </summary>
        public static SystemInfoNotice Instance
        {
            get
            {
                if (_in == null)
                {
                    _in = new SystemInfoNotice();
                }
                return _in;
            }

        }

        private bool _isStartNotice;
        public bool IsStartNotice
        {
            get
            {
                return _isStartNotice;
            }
            set
            {
                _isStartNotice = value;
                // Throws NullReferenceException if Initialize has not run, because the indicator
                // is only created there.
                _mangoIndicator.IsVisible = value;
                if (value)
                {
                    StartTimer();
                }
                else
                {
                    StopTimer();
                }
            }
        }

        private void StartTimer()
        {
            // A timer already running is dropped first, so only one Tick handler updates the text.
            StopTimer();
            if (_timer == null)
            {
                _timer = new DispatcherTimer();
            }
            // DispatcherTimer ticks on the UI thread, so the handler can set the indicator text
            // directly.
            _timer.Interval = TimeSpan.FromSeconds(2);
            _timer.Tick += delegate(object sender, EventArgs e)
            {
                string current = DeviceExtendedProperties.GetValue("ApplicationCurrentMemoryUsage").ToString();
                string peek = DeviceExtendedProperties.GetValue("ApplicationPeakMemoryUsage").ToString();
                // Both values are byte counts read as strings; integer division by 1024*1024
                // truncates to whole megabytes, so 25,690,112 bytes shows as 24 MB.
                var str = string.Format("memony current:{0:d}MB   peek:{1:d}MB", long.Parse(current) / (1024 * 1024), long.Parse(peek) / (1024 * 1024));
                this._mangoIndicator.Text = str;

            };
            _timer.Start();


        }

        private void StopTimer()
        {
            if (_timer != null)
            {
                _timer.Stop();
                // Dropping the reference makes the next StartTimer build a fresh timer.
                _timer = null;
            }
        }


        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }

}
