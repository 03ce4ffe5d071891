/*
 * The home page is a panorama with a transfer list bound to a TransferMangerViewModel and a
 * settings panel that shows the user's name. On its first Loaded it becomes UploadPhotoManager's
 * listener for progress, finish and newly added uploads. A background thread then makes sure the
 * photo folder exists, reloads the saved upload list and restarts it, and posts one transfer row
 * per upload back to the UI thread. Later callbacks find their row by uploadFileId and change its
 * state text. Buttons open the file browser, the image list, the image picker and the camera.
 * Logout and cache cleaning ask for confirmation first, and the Back key asks before leaving the
 * app.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using TombstoneHelper;

using Microsoft.Xna.Framework.Media;
using Microsoft.Phone.Tasks;

using Utility;
using LateStart;

using CloudAPI_Task;
using Jalteto.Page;


namespace Jalteto.UIController
{
    public partial class HomePage : PhoneApplicationPage
    {
        /// <summary>
        /// Loaded fires again whenever the page comes back into view. This flag limits callback
        /// setup and the upload-list reload to the first time, so rows are not added twice.
        /// </summary>
        private bool alreadyViewLoaded = false;
        UserManager userman = UserManager.CreateInstance();
        
        private login lgname;
        /// <summary>
        /// Backs the transfer panel. Rows are added and changed only on the UI thread, because the
        /// collection is bound to the view.
        /// </summary>
        private TransferMangerViewModel transferViewModel;             

        public HomePage()
        {
            InitializeComponent();

            transferViewModel = new TransferMangerViewModel();
            // 下载数据集合
            transferMgrPanorama.DataContext = transferViewModel;

            //帐户信息
            lgname = new login();
            settingPanorama.DataContext = lgname;
            // This is set after the DataContext. The setter raises PropertyChanged, so the bound
            // text still picks up the name.
            lgname.loginname = userman.getUserName();

            this.BackKeyPress += new EventHandler<System.ComponentModel.CancelEventArgs>(HomePage_BackKeyPress);
            this.Loaded += new RoutedEventHandler(PageView_Loaded);
        }

        private void PageView_Loaded(object sender, RoutedEventArgs e)
        {
            if (alreadyViewLoaded)
            {
                return;
            }

            // 往任务队列里添加Task
            UploadPhotoManager.CreateInstance().OnUploadPhotoProgress = new UploadPhotoManager.UploadPhotoProgress(OnUploadPhotoProgress);
            // The three callbacks are set before AddUploadFileToList restarts the uploads, so
            // progress from restarted uploads already reaches this page.
            UploadPhotoManager.CreateInstance().OnUploadPhotoFinish = new UploadPhotoManager.UploadPhotoFinish(OnUploadPhotoFinish);
            UploadPhotoManager.CreateInstance().OnAddUploadPhoto = new UploadPhotoManager.AddUploadPhoto(OnAddUploadPhoto);
            AddUploadFileToList();
            
            alreadyViewLoaded = true;
        }

        // 获取后台存放数据，并添加到uploadPanorama管理
        private void AddUploadFileToList()
        {
            // The manager calls run off the UI thread, and only the row creation is sent back
            // through the Dispatcher. An exception anywhere in this work ends the thread without
            // adding any rows.
            Thread initFileThread = new Thread(new ThreadStart(() =>
            {
                try
                {
                    // A folder id of zero or less leads to createPhotoFolder before anything is
                    // reloaded or restarted.
                    if (UploadPhotoManager.CreateInstance().getPhotFolderId() <= 0)
                    {
                        UploadPhotoManager.CreateInstance().createPhotoFolder();
                    }
                    List<UploadPhotoObject> uploadList = UploadPhotoManager.CreateInstance().reloadUploadList();
                    // A null list ends the thread with nothing restarted and no rows.
                    if (uploadList == null)
                        return;
                    // The reloaded list goes through ChangeUploadingState before
                    // ReStartUploadPhoto, so the restart sees the states as they are after that
                    // call.
                    UploadPhotoManager.CreateInstance().ChangeUploadingState(uploadList);
                    UploadPhotoManager.CreateInstance().ReStartUploadPhoto();
                    // 回到主UI线程 显示UplodPanorama中的数据
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        // Each row shows the state its object has when this delegate runs on the
                        // UI thread, not the state it had on the worker thread.
                        foreach (UploadPhotoObject uploadObj in uploadList)
                        {
                            AddUploadFile(uploadObj);
                        }
                    });
                }
                catch
                {
                    
                }
                
            }));
            // Start returns at once, so PageView_Loaded sets its flag without waiting for the
            // reload.
            initFileThread.Start();            
        }

        private void InitLoadFileThreadProc()
        {
            if (UploadPhotoManager.CreateInstance().getPhotFolderId() <= 0)
            {
                UploadPhotoManager.CreateInstance().createPhotoFolder();
            }
            List<UploadPhotoObject> uploadList = UploadPhotoManager.CreateInstance().reloadUploadList();
            if (uploadList == null)
                return;
            UploadPhotoManager.CreateInstance().ChangeUploadingState(uploadList);
            UploadPhotoManager.CreateInstance().ReStartUploadPhoto();
            Deployment.Current.Dispatcher.BeginInvoke(new AddUploadFileToListDelegate(OnMainThreadAddUploadFileToList), uploadList);
        }

        private delegate void AddUploadFileToListDelegate(UploadPhotoObject tempObject);
        private void OnMainThreadAddUploadFileToList(object _param)
        {
            List<UploadPhotoObject> uploadList = (List<UploadPhotoObject>)_param;
            foreach (UploadPhotoObject uploadObj in uploadList)
            {
                AddUploadFile(uploadObj);
            }
        }

        private void RequestUserInfo()
        {
            CATaskGetUserInfo task = (CATaskGetUserInfo)UserManager.CreateInstance().getUserInfo();
            task.OnGetUserInfoResponse += OnGetUserInfoResponse;
            task.RequestHttp();
        }

        private void OnGetUserInfoResponse(CARespUserInfo userInfo, Exception error)
        {
            if (error == null)
            {
                double capacity = userInfo.capacity;
                double available = userInfo.available;
                double percent = (capacity - available) / capacity; 
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }

        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // TombstoneHelper saves the page state before base handling. OnNavigatedTo restores it
            // the same way.
            this.SaveState(e);
            base.OnNavigatingFrom(e);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            this.RestoreState();
            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// 点击"文件管理"按钮事件
        /// </summary>
        private void FileManger_Click(object sender, RoutedEventArgs e)
        {
            // With "d", -11L prints as "-11", so this gives
            // "/Page/FileBrowserPage.xaml?FolderId=-11&SFolderId=-11".
            string page2 = string.Format("{0}?FolderId={1:d}&SFolderId={2:d}", "/Page/FileBrowserPage.xaml", -11L, -11L);
            NavigationService.Navigate(new Uri(page2, UriKind.Relative));
        }
       
        private void PhotoBrowser_Click(object sender, RoutedEventArgs e)
        {
            // 图片浏览
              NavigationService.Navigate(new Uri("/Page/ImageListPage.xaml", UriKind.Relative));
        }

        private void TakeAMedia_Click(object sender, RoutedEventArgs e)
        {
            // 选择云上传
            FileSystemManager manager = FileSystemManager.CreateInstance();
            // The upload folder named by longliveUploadFolderName is requested under folder id -12
            // before the picker opens.
            manager.createPhotoFolder(manager.longliveUploadFolderName(), -12L); //创建目录
 
            NavigationService.Navigate(new Uri("/Page/ImageSelectPage.xaml", UriKind.Relative));
        }

        private void TakeAPhoto_Click(object sender, RoutedEventArgs e)
        {
            // 照相机拍照回传,并且上传
            FileSystemManager manager = FileSystemManager.CreateInstance();
            manager.createPhotoFolder(manager.longliveUploadFolderName(), -12L);
            // This asks for the same folder as TakeAMedia_Click, then starts a camera capture with
            // argument 0.
            PickImageUpload.CreateInstance().takeMediaFromCamera(0);
        }

        #region 主框架函数
        private void Panorama_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            int index = panorama.SelectedIndex;
            switch (index)
            {
                case 0:
                    break;
                case 1:
                    break;
                case 2:
                    break;
                case 3:
                    break;
                default:
                    break;
            }

        }

        private void Logout_Click(object sender, RoutedEventArgs e)
        {
            // Only OK goes on. The cache is cleared before the account is closed, and then the
            // page returns to the one it was navigated from.
            if (MessageBox.Show("注销将清空缓存文件", "确认注销", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                FileSystemManager.CreateInstance().clearAllFileCache();//删除缓存文件
                UserManager.CreateInstance().CloseAccount();
                NavigationService.GoBack();             
            }
        }

        private void CacheCleaner_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("是否清理缓存", "确认清理缓存", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                FileSystemManager.CreateInstance().clearAllFileCache();//删除缓存文件
            }
        }

        #endregion

        #region Upload list 上传列表 Panorama 控件相关
        public void OnUploadPhotoProgress(object sender)
        {
            // "as" gives null for any other sender type, and UploadStateChanged returns on null.
            UploadPhotoObject uploadObj = sender as UploadPhotoObject;
            UploadStateChanged(uploadObj);
        }

        public void OnUploadPhotoFinish(object sender)
        {
            UploadPhotoObject uploadObj = sender as UploadPhotoObject;
            UploadStateChanged(uploadObj);
        }

        public void OnAddUploadPhoto(object sender)
        {
            UploadPhotoObject uploadObj = sender as UploadPhotoObject;
            AddUploadFile(uploadObj);
        }

        #region UploadPanorama 控制函数
        /// <summary>
        /// Maps each UploadState to its label, with any other state shown as the unknown label. It
        /// then adds a row keyed by uploadFileId, which later state changes use to find it.
        /// </summary>
        public void AddUploadFile(UploadPhotoObject uploadObj)
        {
            string uploadStateStr = string.Empty;
            if (uploadObj.state == UploadState.UploadStateWaiting)
            {
                uploadStateStr = "等待上传";
            }
            else if (uploadObj.state == UploadState.UploadStateDone)
            {
                uploadStateStr = "上传完成";
            }
            else if (uploadObj.state == UploadState.UploadStateError)
            {
                uploadStateStr = "上传失败";
            }
            else if (uploadObj.state == UploadState.UploadStateUploading)
            {
                uploadStateStr = "正在上传";
            }
            else if (uploadObj.state == UploadState.UploadStatePause)
            {
                uploadStateStr = "暂定上传";
            }
            else
            {
                uploadStateStr = "未知问题";
            }
            transferViewModel.AddData(uploadObj.uploadFileId, uploadObj.fileName, uploadObj.fileDate, uploadObj.fileSize, uploadStateStr);
        }

        // 改变对象上传状态
        private void UploadStateChanged(UploadPhotoObject uploadObj)
        {
            if (uploadObj == null)
                return;
            string uploadStateStr = string.Empty;
            if (uploadObj.state == UploadState.UploadStateWaiting)
            {
                uploadStateStr = "等待上传";
            }
            else if (uploadObj.state == UploadState.UploadStateDone)
            {
                uploadStateStr = "上传完成";
            }
            else if (uploadObj.state == UploadState.UploadStateError)
            {
                uploadStateStr = "上传失败";
            }
            else if (uploadObj.state == UploadState.UploadStateUploading)
            {
                // "0%" treats current as a fraction and multiplies by 100, so 0.5 shows as "50%".
                uploadStateStr = string.Format("当前进度：{0:0%}", uploadObj.current);
            }
            else if (uploadObj.state == UploadState.UploadStatePause)
            {
                uploadStateStr = "暂定上传";
            }
            else
            {
                uploadStateStr = "未知问题";
            }
            // The row is found by the same uploadFileId that AddUploadFile gave it.
            transferViewModel.ChangeUploadStated(uploadObj.uploadFileId, uploadStateStr);                        
        }

        private void ItemsToList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuData = (MenuItem)sender;
            FrameworkElement fe = System.Windows.Media.VisualTreeHelper.GetParent(menuData) as FrameworkElement;
            // The context menu item's visual parent carries the row's TransferMangerModel as its
            // DataContext. Its fileId is the upload id used by both the manager and the view
            // model.
            TransferMangerModel convertData = fe.DataContext as TransferMangerModel;
            // The upload is removed from the manager before its row is removed from the list.
            UploadPhotoManager.CreateInstance().RemoveUploadObjectById(convertData.fileId);
            transferViewModel.Remove(convertData);

        }
        #endregion

        #endregion 


        #region 切换页面到对应url地址
        /// <summary>  
        /// 切换页面到对应url地址  
        /// </summary>  
        /// <param name="page"></param> 
        private void NavigateTo(string page)
        {
            NavigationService.Navigate(new Uri(page, UriKind.Relative));
        }
        #endregion 

        #region 退出程序
        /// <summary>  
        /// 退出程序  
        /// </summary>  
        private void Exit()
        {
            while (NavigationService.BackStack.Any())
            {
                NavigationService.RemoveBackEntry();
            }

            IsHitTestVisible = IsEnabled = false;
            if (ApplicationBar != null)
            {
                foreach (var appbarButton in this.ApplicationBar.Buttons.OfType<ApplicationBarIconButton>())
                {
                    appbarButton.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// 返回键，退出应用程序
        /// </summary>
        private void HomePage_BackKeyPress(object sender, CancelEventArgs e)
        {
            if (MessageBox.Show("您确定要退出程序？", "提醒", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
            {
                // Cancel keeps the page and the app open.
                e.Cancel = true;
                return;
            }
            // The count is read once before the loop because each RemoveBackEntry shrinks the back
            // stack. With no entries left, Back then leaves the app instead of returning to
            // earlier pages.
            int backStackCount = this.NavigationService.BackStack.Count();
            if (backStackCount > 0)
            {
                for (int i = 0; i < backStackCount; i++)
                {
                    this.NavigationService.RemoveBackEntry();
                }                
            }      
        }
        #endregion

        private void MenuItem_Click2(object sender, RoutedEventArgs e)
        {

        }
    }

    #region class login

    /// <summary>
    /// Holds the user name that the settings panel binds to. Every set raises PropertyChanged, even
    /// when the value is unchanged.
    /// </summary>
    public class login : INotifyPropertyChanged
    {

        private string _loginname;
        public string loginname
        {
            get { return _loginname; }
            set { _loginname = value; NotifyPropertyChanged("loginname"); }
        }       

    #region INotifyPropertyChanged Member

    public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            // The handler is copied first so the null check and the call use the same delegate,
            // even if a listener is removed in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
    #endregion   
       
}
