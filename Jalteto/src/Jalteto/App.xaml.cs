/*
 * The phone part of the application, beside its data part in App.cs: the root frame that the
 * pages are shown in (MainPage first, as the manifest names it), and the error page for an
 * exception nothing else handled.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace Jalteto
{
    public partial class App : Application
    {
        public PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            UnhandledException += Application_UnhandledException;
            InitializeComponent();

            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;
        }

        /// <summary>
        /// The frame is shown once the first page is in it.
        /// </summary>
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            RootVisual = RootFrame;
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        private void ShowError(Exception exception)
        {
            ErrorPage.Exception = exception;
            RootFrame.Navigate(new Uri(Constants.ErrorPage, UriKind.Relative));
        }

        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            e.Handled = true;
            ShowError(e.Exception);
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            ShowError(e.ExceptionObject);
        }
    }
}
