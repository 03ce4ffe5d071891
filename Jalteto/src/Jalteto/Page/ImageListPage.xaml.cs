/*
 * Shows the user's cloud images as a grid of thumbnails and opens the full-size viewer on a tap.
 * On first load it requests an image listing from FileSystemManager; the response handler keeps
 * the returned records and adds one list item per record in the same order, so a selected index
 * picks its record. Selecting an item hands the whole list and the index to App and navigates to
 * the viewer with escaped large and small image URLs. TombstoneHelper saves and restores page
 * state around navigation, and leaving the back stack clears the list.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using CloudAPI_Task;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Input;
using TombstoneHelper;

namespace Jalteto
{
    /// <summary>
    /// 图片浏览器
    /// </summary>
    public partial class ImageListPage : PhoneApplicationPage
    {
        public long currentFolderId;
        public SystemFolderId currentSFolderId;

        private List<CARespFile> respFileList;
        /// <summary>
        /// Loaded fires again each time the page comes back into view; the flag keeps the request
        /// from running twice and adding duplicate thumbnails.
        /// </summary>
        private bool alreadyViewLoaded = false;
        public ImageListPage()
        {
            InitializeComponent();
            this.Loaded += PageView_Loaded;  //页面加载
        }

        private void PageView_Loaded(Object sender, RoutedEventArgs e)
        {
            if (alreadyViewLoaded)
            {
                return;
            }
            CATaskListMediaFiles folderTask = (CATaskListMediaFiles)FileSystemManager.CreateInstance().listMediaFiles((long)SystemFolderId.SystemFolderId_Files,
                MediaType.MediaType_Image, SystemFolderId.SystemFolderId_SearchMusic, true, 5000, 1);
            // The handler is attached before RequestHttp so the response can't arrive unobserved.
            folderTask.OnMediaListFilesResponse += OnMediaListFilesResponse;
            folderTask.RequestHttp();
            alreadyViewLoaded = true;
        }


        protected override void OnRemovedFromJournal(JournalEntryRemovedEventArgs e)
        {
            // Each model's bindings are emptied, then the list and data contexts are dropped and a
            // collection is forced, so the thumbnail images can be reclaimed once the page leaves
            // the back stack.
            var count = ImageBrowserList.Items.Count;
            for (int i = 0; i < count; i++)
            {
                FileBrowserModel model = (FileBrowserModel)ImageBrowserList.Items[i];
                model.FileName = null;
                model.FileIcon = string.Empty;
                model = null;
            }
            count = ImageBrowserList.Items.Count;
            ImageBrowserList.Items.Clear();
            ImageBrowserList.DataContext = null;
            ImageBrowserList = null;
            this.DataContext = null;
            GC.Collect();

            base.OnRemovedFromJournal(e);
        }
        private void updateCell(CARespListMediaFiles listFiles)
        {
            try
            {
                var files = listFiles.fileList;
                respFileList = files;
                foreach (CARespFile file in files)
                {   
                    // Each item layers the thumbnail URL over a fixed background image, matching
                    // the two Image elements in the template.
                    ImageBrowserList.Items.Add(new FileBrowserModel
                    {
                        FileName = "/Resource/image/background/icon_photo_background.png",
                        FileIcon = file.iconSmallUrl
                    });

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString());
            }
        }

        public void OnMediaListFilesResponse(Object sender, long folderId, CARespListMediaFiles listFiles, Exception error)
        {
            // The error argument isn't read; a null listing throws inside updateCell and shows as
            // a message box.
            updateCell(listFiles);
        }
        private void viewDidLoad(Object sender, RoutedEventArgs e)
        {
            IDictionary<string, string> queryStrings = NavigationContext.QueryString;
            string param = "";
            //获取传递来的FolderId参数
            if (queryStrings.Keys.Contains("FolderId"))
            {
                queryStrings.TryGetValue("FolderId", out param);
                // int.Parse throws on a non-numeric or out-of-range value.
                currentFolderId = int.Parse(param);
            }
            //获取传递来的FolderId参数
            if (queryStrings.Keys.Contains("SFolderId"))
            {
                queryStrings.TryGetValue("SFolderId", out param);
                currentSFolderId = (SystemFolderId)int.Parse(param);
            }
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Restores the state TombstoneHelper saved in OnNavigatingFrom.
            this.RestoreState();
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            this.SaveState(e);
            base.OnNavigatingFrom(e);
        }

        private void ItemsToList_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            if (this.ImageBrowserList.SelectedIndex == -1) return;
            int index = this.ImageBrowserList.SelectedIndex;
            // List items were added in the same order as respFileList, so the index picks the
            // matching record.
            var file = respFileList[index];
            if (file != null)
            {
                //对文件进行保存
                App app = Application.Current as App;
                app.mediaList = respFileList;
                app.selectIndex = index;
                // Uri.EscapeDataString throws when either URL is null.
                String navigateToTest = String.Format("{0}?ImageUri={1}&ThumbUri={2}", "/Page/ViewImagePage.xaml", Uri.EscapeDataString(file.iconLargeUrl), Uri.EscapeDataString(file.iconSmallUrl));

                NavigationService.Navigate(new Uri(navigateToTest, UriKind.Relative));
            }
            // Clearing the selection lets the same thumbnail be tapped again; the SelectionChanged
            // this raises returns at the -1 check above.
            this.ImageBrowserList.SelectedIndex = -1;//将选中置空
            return;

        }

        private void OnTapped(Object sender, System.Windows.Input.GestureEventArgs e)
        {
        }
    }
}
