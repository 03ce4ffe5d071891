/*
 * Runs the sign-in screen. The constructor logs a launch event, registers the API tasks and hides
 * the login title when auto sign-in is configured. On Loaded, init_userLogin either fills in the
 * stored credentials and calls userLogin, or shows the form and hides the splash image. userLogin
 * shows the progress bar and starts a CATaskUserLogin. Its OnLoginSuccess callback either saves
 * the credentials, starts reporting and navigates to the home page, or shows a failure message and
 * brings the form back. The autoLogin check box writes the stored flag, and OnLoginSuccess writes
 * it again after every attempt, while the navigation overrides save and restore control state or
 * handle launches that carry a token or FileId.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using Microsoft.Devices;
using TombstoneHelper;

using System.ComponentModel;
using System.Windows.Threading;
using CloudAPI_Task;
using System.Windows.Resources;


using Microsoft.Xna.Framework.Media;
using System.Windows.Media.Imaging;

namespace Jalteto
{
    public partial class MainPage : PhoneApplicationPage
    {
        // 构造函数
        public MainPage()
        {
            // 确定已定义 InitializeComponent
            InitializeComponent();

            // Logged each time the page is constructed, before any stored sign-in setting is read.
            UmengSDK.UmengAnalytics.onEvent("app_launch");

            //注册所有api任务
            CloudAPI.CreateInstance().regAllClientTask();

            // Sign-in waits for Loaded rather than running here, so the named controls and the
            // splash image already exist when init_userLogin changes them.
            Loaded += new RoutedEventHandler(MainPage_Loaded);


            BackKeyPress += MainPage_BackKeyPress;

            // The cast requires isAutoLogin to hold a boolean; a missing value throws here. Hiding
            // PageLogin this early keeps the title from flashing while the stored credentials are
            // tried.
            if ((bool)(UserManager.CreateInstance().configData.isAutoLogin))
            {
                PageLogin.Visibility = System.Windows.Visibility.Collapsed;
            }
        }



        void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            init_userLogin();
        }




        //加载用户信息
        void init_userLogin()
        {
            // The saved flag alone picks the path: stored credentials are used only when it is
            // true, and otherwise only the name is prefilled.
            bool isAutoLogin = (bool)UserManager.CreateInstance().configData.isAutoLogin;
            autoLogin.IsChecked = isAutoLogin;


            // 设置 LoginName
            if (isAutoLogin)
            {
                string loginName = UserManager.CreateInstance().getLoginName();
                string password = UserManager.CreateInstance().getPassword();
                // Both the stored name and the stored password must be non-empty; if either is
                // missing, the page falls back to the manual form even though auto sign-in is on.
                if (!string.IsNullOrEmpty(loginName) && !string.IsNullOrEmpty(password))
                {
                    // The stored values are copied into the controls because OnLoginSuccess saves
                    // the credentials from text_UserName and text_Password, not from the
                    // arguments. The splash image stays up until the attempt fails.
                    text_UserName.Text = loginName;
                    text_Password.Password = password;
                    userLogin(loginName, password);

                    PageLogin.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    PageLogin.Visibility = System.Windows.Visibility.Visible;
                    SplashScreenImage.Visibility = System.Windows.Visibility.Collapsed;//隐藏logo
                }
                
                
            }
            else
            {
                // Without auto sign-in only the name is prefilled, so the password must be typed
                // again.
                text_UserName.Text = UserManager.CreateInstance().getLoginName();

                PageLogin.Visibility = System.Windows.Visibility.Visible;
                
                SplashScreenImage.Visibility = System.Windows.Visibility.Collapsed;//隐藏logo
            }
        }



        private void click_Login(object sender, RoutedEventArgs e)
        {
            // Either field being empty stops the attempt before any request: the phone vibrates
            // for one second and a toast explains why.
            if (text_UserName.Text.Length == 0 || text_Password.Password.Length == 0)
            {
                //振动
                VibrateController.Default.Start(TimeSpan.FromMilliseconds(1000));

                Util.ToastShowMessage("用户名和密码不能为空");
                return;
            }

            userLogin(text_UserName.Text, text_Password.Password);

        }

        private void click_register(object sender, RoutedEventArgs e)
        {
            // The popup reports which item was tapped through OnPopupItem_Click, which picks the
            // registration page.
            PopupCotainer _ccontainer = new PopupCotainer(this);
            PopupItemControl _cmp = new PopupItemControl();
            _cmp.OnPopupItem_Click += new PopupItemControl.PopupItem_Click(OnPopupItem_Click);
            _ccontainer.Show(_cmp);
        }


        

        void OnPopupItem_Click(object sender,int index)
        {
            // Indexes 1 and 2 open two different registration pages in the web browser. Any other
            // index does nothing.
            if (index == 1)
            {
                Util.OpenWebBrowserTask("http://passport.example/SelfS/Reg/");
            }
            else if(index ==2)
            {
                Util.OpenWebBrowserTask("http://passport.example/SelfS/Reg/OCellphone.aspx");
            }
        }

        void userLogin(string loginName,string password)
        {
            // The bar stays visible until OnLoginSuccess hides it, whatever the outcome.
            progressBar.Visibility = System.Windows.Visibility.Visible;
        
            CATaskUserLogin task = (CATaskUserLogin)UserManager.CreateInstance().userLogin(loginName,password);
            task.RequestHttp();

            task.OnLoginSuccess += new CATaskUserLogin.loginSuccess(OnLoginSuccess);
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Guards against the handler running before the autoLogin field has been assigned.
            if(autoLogin != null)
            {
                UserManager.CreateInstance().configData.isAutoLogin = true;
            }
            
        }




        void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (autoLogin != null)
            {
                UserManager.CreateInstance().configData.isAutoLogin = false;
            }
           
        }



        //验证登录
        void OnLoginSuccess(bool result,Exception error)
        {
            // Hidden first so both the success path and the failure path end without the busy
            // indicator.
            progressBar.Visibility = System.Windows.Visibility.Collapsed;
                  
            if (result)
            {
                // Saved from the controls, so a manual sign-in stores whatever was typed and an
                // auto sign-in stores the values init_userLogin copied in.
                UserManager.CreateInstance().saveLoginName(text_UserName.Text);
                UserManager.CreateInstance().savePassword(text_Password.Password);

                UserManager.CreateInstance().UpLoadStatisticsReport();
                UserManager.CreateInstance().StartReport(60);


                // Cleared after saving, so the fields are empty if the user navigates back to this
                // page.
                text_UserName.Text = "";
                text_Password.Password = "";

                UmengSDK.UmengAnalytics.onEvent("user_logined");

                NavigationService.Navigate(new Uri("/Page/HomePage.xaml", UriKind.Relative));
            }
            else
            {
                // The message is chosen by exact text match. A server NotFound is reported as
                // wrong credentials, "APIErrorUnkown" as a network fault, and every other error as
                // a generic failure.
                if (error.Message.Equals("The remote server returned an error: NotFound."))
                {
                    MessageBox.Show("你输入的用户名和密码有误!", "登录失败:", MessageBoxButton.OK);
                }
                else if (error.Message.Equals("APIErrorUnkown"))
                {
                    MessageBox.Show("网络异常!", "登录失败:", MessageBoxButton.OK);
                }
                else
                {
                    MessageBox.Show("其他故障", "登录失败:", MessageBoxButton.OK);
                }

                // Shows the form and removes the splash image so the user can retry by hand.
                PageLogin.Visibility = System.Windows.Visibility.Visible;
                SplashScreenImage.Visibility = System.Windows.Visibility.Collapsed;//隐藏logo
            }

            // 保存到本地存储
            UserManager.CreateInstance().configData.isAutoLogin = (bool)autoLogin.IsChecked;
        }


        private void MainPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }



        //被系统挂起时会被调用
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // SaveState records the control values before leaving; RestoreState in OnNavigatedTo
            // reads them back.
            this.SaveState(e);
            base.OnNavigatingFrom(e);
        }

        //当应用程序从完全退出状态重新启动时会被调用
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {

            // The query string picks one of three entries: a "token" launch, a "FileId" launch, or
            // a plain launch that restores saved state.
            IDictionary<string, string> parms = NavigationContext.QueryString;
            if (parms.ContainsKey("token"))
            {
                //处理 有token值参数的情况
                MediaLibrary library = new MediaLibrary();
                // The picture is looked up in the phone's media library by the token value. With
                // CreateOptions None, the image is decoded when SetSource runs rather than later.
                Picture pic = library.GetPictureFromToken(parms["token"]);

                // read the token on mobile phone and show on MessageBox
                BitmapImage bmp = new BitmapImage()
                {
                    CreateOptions = BitmapCreateOptions.None
                };

                bmp.SetSource(pic.GetImage());
                MessageBox.Show("应用程序连接扩展图片查看器");
            }
            else if (NavigationContext.QueryString.ContainsKey("FileId"))
            {

                MediaLibrary library = new MediaLibrary();
                // The same media-library lookup as the token path, but keyed by the FileId value.
                Picture pic = library.GetPictureFromToken(NavigationContext.QueryString["FileId"]);

                // read the token on mobile phone and show on MessageBox
                BitmapImage bmp = new BitmapImage()
                {
                    CreateOptions = BitmapCreateOptions.None
                };

                bmp.SetSource(pic.GetImage());
                WriteableBitmap originalPic = new WriteableBitmap(bmp);
                MessageBox.Show("应用程序连接扩展共享选取器");
                if (NavigationContext.QueryString.ContainsKey("Action"))
                {
                    string tAction = NavigationContext.QueryString["Action"];
                    // Queued on the dispatcher, so the Action text is shown after this handler
                    // returns rather than during navigation.
                    Dispatcher.BeginInvoke(() => MessageBox.Show(tAction));
                }
            }
            else
            {
                // Only the plain launch restores saved control values; both extension launches
                // skip it.
                this.RestoreState();
            }

            base.OnNavigatedTo(e);
        }

        private void txt189_GotFocus(object sender, RoutedEventArgs e)
        {
            // Tapping txt189 hands focus straight to text_UserName, so txt189 never keeps focus
            // for typing.
            text_UserName.Focus();
        }
    }
}
