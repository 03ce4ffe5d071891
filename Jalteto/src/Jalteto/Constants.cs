/*
 * Holds shared string constants: the paths of the app's XAML pages, used as navigation targets,
 * and the event names defined for analytics.
 */
using System.Windows;
using System.Windows.Controls;
namespace Jalteto
{
    public class Constants
    {
        //页面地址
        public const string FileBrowserPage = "/Page/FileBrowserPage.xaml";
        public const string HomePage = "/Page/HomePage.xaml";
        public const string ImageListPage = "/Page/ImageListPage.xaml";
        public const string ImageGridPage = "/Page/ImageGridPage.xaml";
        /// <summary>
        /// Every path begins with a slash; the photo browser page alone sits one folder deeper,
        /// under PhotoBrowser.
        /// </summary>
        public const string PhotoBrowserPage = "/Page/PhotoBrowser/PhotoBrowserPage.xaml";
        public const string MusicPlayListPage = "/Page/MusicPlayListPage.xaml";
        public const string SettingPage = "/Page/SettingPage.xaml";
        public const string TransferMangerPage = "/Page/TransferMangerPage.xaml";
        public const string ViewImagePage = "/Page/ViewImagePage.xaml";
        public const string ErrorPage = "/Page/ErrorPage.xaml";

        public const string ImageSelectPage = "/Page/ImageSelectPage.xaml";



        //UMeng统计分析 定义的事件
        public const string App_Launch = "app_launch";
        /// <summary>
        /// The event values are lowercase with underscores and are spelled differently from the
        /// member names that hold them.
        /// </summary>
        public const string User_Logined = "user_logined";
    }
}
