/*
 * Shows the exception stored in the static ErrorPage.Exception as page text and then calls
 * ScreenShots.BeginTakingPictures. The field must be set before navigating here, because
 * OnNavigatedTo calls ToString on it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace Jalteto
{
    /// <summary>
    /// 显示异常信息的页面  
    /// </summary>
    public partial class ErrorPage : PhoneApplicationPage
    {
        /// <summary>
        /// 异常
        /// </summary>
        public static Exception Exception;

        /// <summary>
        /// 构造函数
        /// </summary>
        public ErrorPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 跳转设置 用于截图
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            ErrorText.Text = Exception.ToString();
            // Called after ErrorText is filled, so the exception text is already on the page when
            // this runs.
            ScreenShots.BeginTakingPictures(1);
        }
        
    }
}
