/*
 * Shows the contents of one cloud folder, identified by a folder id and a system folder id read
 * from the navigation query string, and lets the user open, create, rename, delete, cut, paste,
 * share and upload items. The page asks the FileSystemManager singleton to act and does not change
 * its own list directly. The list changes only when the manager raises folder-changed, add, remove
 * or rename notifications, which the page subscribes to in the constructor and unsubscribes from
 * when it leaves the journal. respFileList keeps the raw CARespFile records and the view model
 * mirrors them for binding. Two application bars are swapped to switch between normal browsing and
 * an edit state that allows multi-selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using CloudAPI_Task;
using Jalteto;
using Coding4Fun.Phone.Controls;
using System.Windows.Navigation;
using System.Collections;
using FTControl.ListBoxWithCheckBoxes;
using LateStart;

namespace Jalteto
{
    public partial class FileBrowserPage : PhoneApplicationPage
    {
        /// <summary>
        /// Normal-state bar with refresh, create folder, upload and edit buttons plus a
        /// back-to-home menu item. It is built once in ConstructApplicationBar and put back by
        /// SwitchToNormalState.
        /// </summary>
        private ApplicationBar applicationBarChoose;
        private ApplicationBarIconButton applicationBarIconButtonChoose;
        private ApplicationBarIconButton applicationBarIconButtonRefresh;
        private ApplicationBarIconButton applicationBarIconButtonCreateFolder;
        private ApplicationBarIconButton applicationBarIconButtonAdd;
        /// <summary>
        /// Edit-state bar shown by SwitchToChooseState. Its delete, cut and share entries are
        /// enabled by ItemsToList_SelectionChanged according to how many items are selected.
        /// </summary>
        private ApplicationBar applicationBarDeleteOrCancel;
        private ApplicationBarIconButton applicationBarIconButtonDelete;
        private ApplicationBarIconButton applicationBarIconButtonInRemove;
        private ApplicationBarIconButton applicationBarIconButtonOutRemove;
        private ApplicationBarIconButton applicationBarIconButtonCancel;
        private ApplicationBarMenuItem applicationBarIconItemShare;

        /// <summary>
        /// Parsed from the FolderId query parameter. Together with currentSFolderId it decides
        /// which manager notifications belong to this page, and both are passed to load, cut and
        /// paste calls.
        /// </summary>
        public long currentFolderId;
        public SystemFolderId currentSFolderId;


        /// <summary>
        /// Raw records of the folder being shown. The folder-change notification replaces its
        /// contents, and the add, remove and rename notifications patch it. getFileById searches
        /// it, and the tap handler indexes it by list position.
        /// </summary>
        private List<CARespFile> respFileList = new List<CARespFile>();


        //是否点击Page
        private bool isNavTo;

        /// <summary>
        /// True from pressing edit until SwitchToNormalState. It decides whether a selection change
        /// toggles edit buttons or opens the tapped item.
        /// </summary>
        private bool IsInEditState = false;
        private FileBrowserViewModel viewModel;
        //界面加載一次
        private bool alreadyViewLoaded;
        //重命名文件
        private FileBrowserModel renameFile;
        private PopupShareControl _popupShareControl;
        /// <summary>
        /// Counts successful share responses in OnShareFileResponse. It is reset to zero once it
        /// equals the number of selected items.
        /// </summary>
        public int ShareFileCount = 0;
        /// <summary>
        /// The bars are built before anything else so the page shows the normal bar from the start.
        /// The four notification handlers are attached to the long-lived manager singleton, which
        /// is why OnRemovedFromJournal must detach them.
        /// </summary>
        public FileBrowserPage()
        {

            InitializeComponent();
            ConstructApplicationBar();
            this.Loaded += new RoutedEventHandler(PageView_Loaded);
            // Starts true so the first OnNavigatedTo on a new instance loads the folder.
            this.isNavTo = true;
            viewModel = new FileBrowserViewModel();
            this.DataContext = viewModel;

            // 注册 Folder 内容发生改变的通知
            FileSystemManager.CreateInstance().OnFolderDidChangeNotification += this.OnFolderDidChangeNotification;
            // 注册 添加文件 
            FileSystemManager.CreateInstance().OnAddFileNotification += this.OnAddFileNotification;
            // 注册 删除文件
            FileSystemManager.CreateInstance().OnRemoveFileNotification += this.OnRemoveFileNotification;
            // 注册 重命名文件
            FileSystemManager.CreateInstance().OnRenameFileNotification += this.OnRenameFileNotification;
            
        }
        /// <summary>
        /// Only the first Loaded event sets alreadyViewLoaded. Any later Loaded event returns at
        /// the guard.
        /// </summary>
        private void PageView_Loaded(object sender, RoutedEventArgs e)
        {

            if (alreadyViewLoaded)
            {
                return;
            }
            alreadyViewLoaded = true;
           
        }

        /// <summary>
        /// When the page drops out of the back stack, the handlers are removed from the singleton.
        /// Otherwise the manager would keep this page reachable and keep calling into it.
        /// DataContext is cleared to release the view model.
        /// </summary>
        protected override void OnRemovedFromJournal(JournalEntryRemovedEventArgs e)
        {
           
            FileSystemManager.CreateInstance().OnFolderDidChangeNotification -= this.OnFolderDidChangeNotification;
            FileSystemManager.CreateInstance().OnAddFileNotification -= this.OnAddFileNotification;
            FileSystemManager.CreateInstance().OnRemoveFileNotification -= this.OnRemoveFileNotification;
            FileSystemManager.CreateInstance().OnRenameFileNotification -= this.OnRenameFileNotification;

            this.DataContext = null;
            base.OnRemovedFromJournal(e);
        }
        #region 封装方法
        // 获取当前 Item
        private CARespFile getFileById(long fileId)
        {
            // Linear search through respFileList that returns the first record whose fileId
            // matches, or null when the id is not in the current folder's list.
            CARespFile file = null;

            foreach (CARespFile file1 in respFileList)
            {
                if (file1.fileId == fileId)
                {
                    file = file1;
                    break;
                }
            }

            return file;
        }
        #endregion


      

        /// <summary>
        /// Each of the three query parameters is optional, and an absent one keeps the field's
        /// earlier value. FolderId goes through long.Parse and SFolderId through int.Parse cast to
        /// the enum, so a non-numeric value throws. For example, "?FolderId=42&amp;Title=Docs" sets
        /// currentFolderId to 42 and the header to "Docs".
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

                // 获取 导航url 的数据

                IDictionary<String, String> QueryStrings = this.NavigationContext.QueryString;
                String _queryString = string.Empty;
                if (QueryStrings.Keys.Contains("FolderId"))
                {
                    QueryStrings.TryGetValue("FolderId", out _queryString);
                    currentFolderId = long.Parse(_queryString);
                }

                if (QueryStrings.Keys.Contains("SFolderId"))
                {
                    QueryStrings.TryGetValue("SFolderId", out _queryString);
                    currentSFolderId = (SystemFolderId)int.Parse(_queryString);
                }

                if (QueryStrings.Keys.Contains("Title"))
                {
                    QueryStrings.TryGetValue("Title", out _queryString);
                    PageTitle.Text = _queryString;

                }
                        

            //refreash message
            if (isNavTo)
            {
                // OnNavigatingFrom clears isNavTo. So returning to this instance, for example back
                // from the image viewer, skips the reload and only re-arms the flag. Loads from a
                // new navigation pass isFresh false.
                refreshFileList(false);
            }
            else
            {
                isNavTo = true;
            }

        }

        /// <summary>
        /// Marks that the page is being left, so the next OnNavigatedTo on this same instance is
        /// treated as a return and not as a fresh visit.
        /// </summary>
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);
            isNavTo = false;
        }

        /// <summary>
        /// In edit state, delete, cut and share are enabled only while at least one item is
        /// selected. The paste button keeps the value set when edit state began. Outside edit state
        /// a selection is treated as a tap that opens the item.
        /// </summary>
        private void ItemsToList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsInEditState)
            {
                if (FileListBox.SelectedItems.Count > 0)
                {
                    applicationBarIconButtonDelete.IsEnabled = true;
                    applicationBarIconButtonOutRemove.IsEnabled = true;
                    applicationBarIconItemShare.IsEnabled = true;
                }
                else
                {
                    applicationBarIconButtonDelete.IsEnabled = false;
                    applicationBarIconButtonOutRemove.IsEnabled = false;
                    applicationBarIconItemShare.IsEnabled = false;
                }
            }
            else
            {
                // The selection is reset to -1 after each tap so the same row can be tapped again.
                // That reset raises this event once more, and this guard ends the second pass.
                if (FileListBox.SelectedIndex == -1)
                    return;
                int index = FileListBox.SelectedIndex;
                // The list box's selected index is used directly as an index into respFileList.
                // This assumes the rows appear in respFileList order.
                if (index < respFileList.Count)
                {
                    CARespFile file = respFileList[index];
                    if (!file.isFile)
                    {
                        //  文件夹
                        long folderId = file.fileId;
                        // Reopens this same page for the child folder, keeping the current system
                        // folder id. The title is escaped so names containing & or ? don't break
                        // the query. For example, folder 42 named "A&B" yields
                        // "...?FolderId=42&SFolderId=…&Title=A%26B".
                        string Str = string.Format("{0}?FolderId={1:d}&SFolderId={2:d}&Title={3}", "/Page/FileBrowserPage.xaml", folderId, (long)currentSFolderId, Uri.EscapeDataString(file.fileName));
                        NavigationService.Navigate(new Uri(Str, UriKind.Relative));
                    }
                    else
                    {
                        // 文件类形
                        //获取 File 类形 打开的界面
                        MediaType mt = FileSystemManager.CreateInstance().getFileMediaType(file);
                        // img
                        if (MediaType.MediaType_Image == mt)
                        {
                            // Chooses the image address from the small icon URL, then the medium
                            // one, then the large one. If all three are empty, an error message is
                            // shown and no navigation happens.
                            string imageUrl = string.Empty;
                            if (file.iconSmallUrl != "")
                            {
                                imageUrl = file.iconSmallUrl;
                            }
                            else if (file.iconMediumUrl != "")
                            {
                                imageUrl = file.iconMediumUrl;
                            }
                            else if (file.iconLargeUrl != "")
                            {
                                imageUrl = file.iconLargeUrl;
                            }
                            else
                            {
                                MessageBox.Show("服务器出现错误！");
                                return;
                            }
                            // The tapped image's position among only the image records is what the
                            // viewer receives. The loop does not break, so the last match wins,
                            // and n stays 0 if nothing matches. For example, with [folder, imgA,
                            // doc, imgB] and a tap on imgB, the filter gives [imgA, imgB] and n =
                            // 1. The list and index travel through the App fields mediaList and
                            // selectIndex, and the URL travels in the query string.
                            IList<CARespFile> fileList = FileSystemManager.CreateInstance().filterFileList(respFileList, MediaType.MediaType_Image);
                            int n = 0;
                            for (int i = 0; i < fileList.Count; i++)
                            {
                                CARespFile f = fileList[i];
                                if (f.fileId == file.fileId)
                                {
                                    n = i;
                                }
                            }
                            App app = Application.Current as App;
                            app.mediaList = fileList;
                            app.selectIndex = n;
                            string nav = string.Format("{0}?ImageUri={1}", "/Page/ViewImagePage.xaml", imageUrl);
                            this.NavigationService.Navigate(new Uri(nav, UriKind.RelativeOrAbsolute));
                        }
                        else
                        {
                            MessageBox.Show("无法打开此格式文件");
                        }

                    }
                }
                // 当前状态
                FileListBox.SelectedIndex = -1;
            }
        }


        /// <summary>
        /// The tapped menu item's visual parent carries the row's FileBrowserModel as its
        /// DataContext. The Tag string selects the action, and any tag other than "rename" or
        /// "delete" does nothing. A single delete is wrapped in a list so it goes through the same
        /// check and confirmation as a multi-item delete.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            FrameworkElement realSender = VisualTreeHelper.GetParent(item) as FrameworkElement;
            FileBrowserModel fileObj = realSender.DataContext as FileBrowserModel;
            CARespFile file = getFileById(fileObj.fileId);
            // 重命名
            if (item.Tag.Equals("rename"))
            {
                renameFile = fileObj;
                rename(file);
            }
            else if (item.Tag.Equals("delete"))
            {
                List<FileBrowserModel> viewModels = new List<FileBrowserModel>();
                viewModels.Add(fileObj);
                this.delete(viewModels);
            }


        }


        // 撤銷到管理階段
        private void SwitchToChooseState()
        {
            // Only switches the list into checkbox mode and swaps the bar. The caller sets
            // IsInEditState.
            FileListBox.IsInChooseState = true;
            ApplicationBar = applicationBarDeleteOrCancel;
        }
        // 撤销到普通定制状态
        private void SwitchToNormalState()
        {
            // Leaves checkbox mode, clears the edit flag and restores the normal bar.
            FileListBox.IsInChooseState = false;
            IsInEditState = false;
            ApplicationBar = applicationBarChoose;
        }



        //删除文件_Click
        private void applicationBarIconButtonDelete_Click(object sender, EventArgs e)
        {
            // With nothing selected this only shows a toast. Otherwise it runs the delete path and
            // returns to normal state whether or not the user confirmed, because delete reports no
            // result.
            if (FileListBox.SelectedItems.Count == 0)
            {
                Util.ToastShowMessage("请选择需要删除的文件");
            }
            else
            {
                this.deleteFileList();
                this.SwitchToNormalState();
            }

        }

        // 粘贴文件_Click
        private void applicationBarIconButtonInRemove_Click(object sender, EventArgs e)
        {
            // Pastes into this folder; pasteFilesToFolder checks first that the manager has items
            // to paste.
            pasteFilesToFolder();
        }

        // 剪切文件_Click
        private void applicationBarIconButtonOutRemove_Click(object sender, EventArgs e)
        {
            // Hands the current selection to the manager as items to move; cutFiles checks the
            // selection first.
            cutFiles();
        }

        // 编辑_Click
        private void applicationBarIconButtonChoose_Click(object sender, EventArgs e)
        {
            // Selection-dependent actions start disabled until SelectionChanged enables them.
            // Paste is enabled only if the manager reports that something can be pasted into this
            // folder, and that check is made here when edit state begins.
            IsInEditState = true;
            // 管理階段
            SwitchToChooseState();
            applicationBarIconButtonDelete.IsEnabled = false;
            applicationBarIconButtonOutRemove.IsEnabled = false;
            applicationBarIconItemShare.IsEnabled = false;
            bool result = FileSystemManager.CreateInstance().canPasteFilesToFolder(this.currentFolderId, this.currentSFolderId);
            applicationBarIconButtonInRemove.IsEnabled = result;
        }

        // 刷新_Click
        private void applicationBarIconButtonRefresh_Click(object sender, EventArgs e)
        {
            // A manual refresh passes isFresh true, while navigation loads pass false. How the
            // flag is used is up to loadFolder.
            refreshFileList(true);
        }

        // 返回首頁
         private void applicationBarMenuItem_BackHome(object sender, EventArgs e)
        {

            // Goes back one page when possible, then removes back-stack entries until three
            // remain. With a count of 5, two entries are removed. With a count of 3 or fewer, the
            // loop does not run.
            if (this.NavigationService.CanGoBack)
            {
                this.NavigationService.GoBack();
            }
            int backStackCount = this.NavigationService.BackStack.Count();
            for (int i = 0; i < backStackCount - 3; i++)
            {
                this.NavigationService.RemoveBackEntry();
            }

            


        }


        // 分享
        private void applicationBarMenuItem_Share(object sender, EventArgs e)
        {
            // The selected rows are mapped to records only to ask canShareFiles. share ignores its
            // argument, and the records are collected again from the selection when the popup
            // calls back.
            List<CARespFile> fileList1 = new List<CARespFile>();
            foreach (FileBrowserModel p in FileListBox.SelectedItems)
            {
                CARespFile file = getFileById(p.fileId);
                fileList1.Add(file);
            }
            bool result = FileSystemManager.CreateInstance().canShareFiles(fileList1);
            if (result)
            {
                this.share(null);
            }
            else
            {
                Util.ToastShowMessage("文件夹无法分享");
            }

        }

        // 創建文件夾_Click
        private void applicationBarIconButtonCreateFolder_Click(object sender, EventArgs e)
        {

            // The folder-name prompt opens pre-filled with a default name. Its result goes to
            // inputFolderName_Completed, which can reopen this prompt.
            InputPrompt input = new InputPrompt();
            input.Completed += new EventHandler<PopUpEventArgs<string, PopUpResult>>(this.inputFolderName_Completed);
            input.Title = "请输入文件夹名";
            input.InputScope = new System.Windows.Input.InputScope() { Names = { new System.Windows.Input.InputScopeName() { NameValue = InputScopeNameValue.FileName } } };
            input.IsCancelVisible = true;//显示cancel取消按钮
            input.Value = "新建文件夹";
            input.Show();
        }

        // 添加文件_Click
        private void applicationBarIconButtonAdd_Click(object sender, EventArgs e)
        {
            // Starts picking media from the photo library through the PickImageUpload singleton. A
            // false result only shows a toast and has no other effect here.
            bool result = PickImageUpload.CreateInstance().takeMediaFromPhotoLibrary();
            if (!result)
            {
                Util.ToastShowMessage("当前版本仅支持单张图片上传");
            }


        }
        // 取消_Click
        private void applicationBarIconButtonCancel_Click(object sender, EventArgs e)
        {
            // SwitchToNormalState already clears the edit flag. Because that happens before the
            // selection reset, the SelectionChanged event that follows takes the non-edit path and
            // stops at its -1 guard.
            SwitchToNormalState();
            IsInEditState = false;
            FileListBox.SelectedIndex = -1;
        }

        // 刷新
        private void updateCell(IList<CARespFile> fileList)
        {
            // Replaces everything in the view model with the given list. A null list leaves the
            // display unchanged. Any exception is shown in a message box and logged, not rethrown.
            try
            {
                if (fileList != null)
                {
                    //清空
                    viewModel.RemoveAll();

                    viewModel.LoadData(fileList);



                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message.ToString());
                ExceptionLog.CreateInstance().setExceptionLog("FileBrowserPage updateCell err:" + e.ToString());
            }



        }
        /// <summary>
        /// Builds both bars once. Buttons appear in the order they are added. The normal bar
        /// becomes the page's bar immediately, and the edit bar is held until SwitchToChooseState.
        /// Share is a menu item on the edit bar, kept in a field so the selection handler can
        /// enable and disable it.
        /// </summary>
        private void ConstructApplicationBar()
        {
            applicationBarChoose = new ApplicationBar();
            applicationBarChoose.BackgroundColor = Util.AppBarBackgroundColor;
            // 刷新
            applicationBarIconButtonRefresh = new ApplicationBarIconButton(new Uri("/Resource/image/appbar/appbar.refresh.png", UriKind.Relative));
            applicationBarIconButtonRefresh.Text = "刷新";
            applicationBarIconButtonRefresh.Click += new EventHandler(applicationBarIconButtonRefresh_Click);
            applicationBarChoose.Buttons.Add(applicationBarIconButtonRefresh);
            //// 新建文件夾
            applicationBarIconButtonCreateFolder = new ApplicationBarIconButton(new Uri("/Resource/image/appbar/appbar.folder.png", UriKind.Relative));
            applicationBarIconButtonCreateFolder.Text = "创建文件夹";
            applicationBarIconButtonCreateFolder.Click += new EventHandler(applicationBarIconButtonCreateFolder_Click);
            applicationBarChoose.Buttons.Add(applicationBarIconButtonCreateFolder);
            //// 添加
            applicationBarIconButtonAdd = new ApplicationBarIconButton(new Uri("/Resource/image/appbar/appbar.add.png", UriKind.Relative));
            applicationBarIconButtonAdd.Text = "上传";
            applicationBarIconButtonAdd.Click += new EventHandler(applicationBarIconButtonAdd_Click);
            applicationBarChoose.Buttons.Add(applicationBarIconButtonAdd);
            // 管理
            applicationBarIconButtonChoose = new ApplicationBarIconButton(new Uri("/Resource/image/appbar/appbar.edit.png", UriKind.Relative));
            applicationBarIconButtonChoose.Text = "编辑";
            applicationBarIconButtonChoose.Click += new EventHandler(applicationBarIconButtonChoose_Click);
            applicationBarChoose.Buttons.Add(applicationBarIconButtonChoose);
            // 返回首页
            ApplicationBarMenuItem item = new ApplicationBarMenuItem("返回首页");
            item.Click += new EventHandler(applicationBarMenuItem_BackHome);
            applicationBarChoose.MenuItems.Add(item);

            applicationBarChoose.IsMenuEnabled = true;
            applicationBarChoose.IsVisible = true;
            this.ApplicationBar = applicationBarChoose;
           

            applicationBarDeleteOrCancel = new ApplicationBar();
            applicationBarDeleteOrCancel.BackgroundColor = Util.AppBarBackgroundColor;
            // 刪除
            applicationBarIconButtonDelete = new ApplicationBarIconButton(new Uri("/Resource/image/appbar/appbar.delete.png", UriKind.Relative));
            applicationBarIconButtonDelete.Text = "删除";
            applicationBarIconButtonDelete.Click += new EventHandler(applicationBarIconButtonDelete_Click);
            applicationBarDeleteOrCancel.Buttons.Add(applicationBarIconButtonDelete);
            // 粘貼
            applicationBarIconButtonInRemove = new ApplicationBarIconButton(new Uri("/Resource/image/appbar/appbar.in_remove.png", UriKind.Relative));
            applicationBarIconButtonInRemove.Text = "粘贴";
            applicationBarIconButtonInRemove.Click += new EventHandler(applicationBarIconButtonInRemove_Click);
            applicationBarDeleteOrCancel.Buttons.Add(applicationBarIconButtonInRemove);
            // 剪切
            applicationBarIconButtonOutRemove = new ApplicationBarIconButton(new Uri("/Resource/image/appbar/appbar.out_remove.png", UriKind.Relative));
            applicationBarIconButtonOutRemove.Text = "剪切";
            applicationBarIconButtonOutRemove.Click += new EventHandler(applicationBarIconButtonOutRemove_Click);
            applicationBarDeleteOrCancel.Buttons.Add(applicationBarIconButtonOutRemove);
           
            // 取消
            applicationBarIconButtonCancel = new ApplicationBarIconButton(new Uri("/Resource/image/appbar/appbar.cancel.png", UriKind.Relative));
            applicationBarIconButtonCancel.Text = "取消";
            applicationBarIconButtonCancel.Click += new EventHandler(applicationBarIconButtonCancel_Click);
            applicationBarDeleteOrCancel.Buttons.Add(applicationBarIconButtonCancel);


            applicationBarDeleteOrCancel.IsMenuEnabled = true;
            applicationBarDeleteOrCancel.IsVisible = true;

            // 分享
            applicationBarIconItemShare = new ApplicationBarMenuItem("分享");
            applicationBarIconItemShare.Click += new EventHandler(applicationBarMenuItem_Share);
            applicationBarDeleteOrCancel.MenuItems.Add(applicationBarIconItemShare);
        }

        // 创建新文件夹
        private void inputFolderName_Completed(object sender, Coding4Fun.Phone.Controls.PopUpEventArgs<string, Coding4Fun.Phone.Controls.PopUpResult> e)
        {
            // Cancelling does nothing. An empty name, or one longer than 255 characters, shows a
            // message and calls the click handler again to reopen the prompt, so the user loops
            // until the name is valid or they cancel. A name of exactly 255 characters is
            // accepted. The new folder is created under currentFolderId, and the page waits for a
            // notification to show it.
            if (e.PopUpResult == PopUpResult.Cancelled)
            {
                return;
            }
            string newFolderName = e.Result.ToString();
            if (!string.IsNullOrEmpty(newFolderName))
            {
                if (newFolderName.Length > 255)
                {
                    MessageBox.Show("请输入小于255个字符的文件夹名！");
                    this.applicationBarIconButtonCreateFolder_Click(sender, e);
                    return;

                }
                FileSystemManager instance = FileSystemManager.CreateInstance();
                instance.createFolder(newFolderName, this.currentFolderId);
            }
            else
            {
                MessageBox.Show("文件夹名不能为空，请重新输入文件夹名!");
                this.applicationBarIconButtonCreateFolder_Click(sender, e);
            }
        }



        // 重命名
        public void rename(CARespFile file)
        {
            // The manager decides whether this record may be renamed. If it may, the prompt opens
            // with the current name so an unchanged submit can be recognised.
            bool result = FileSystemManager.CreateInstance().canRenameFile(file);
            if (!result)
            {
                Util.ToastShowMessage("无法更改此文件名");
                return;
            }
            InputPrompt input = new InputPrompt();
            input.Completed += new EventHandler<PopUpEventArgs<string, PopUpResult>>(this.input_Completed);
            input.Title = "请输入新的文件名";
            input.InputScope = new System.Windows.Input.InputScope() { Names = { new System.Windows.Input.InputScopeName() { NameValue = InputScopeNameValue.FileName } } };
            input.IsCancelVisible = true;//显示cancel取消按钮
            input.Value = file.fileName;
            input.Show();
        }



        /// <summary>
        /// The record is fetched again by the stored row id. A submit with the same name does
        /// nothing. An empty name shows a message worded for a folder or a file, depending on
        /// isFile, and reopens the prompt. Any other name goes to renameFile, and the list updates
        /// through OnRenameFileNotification.
        /// </summary>
        private void input_Completed(object sender,
            Coding4Fun.Phone.Controls.PopUpEventArgs<string, Coding4Fun.Phone.Controls.PopUpResult> e)
        {
            if (e.PopUpResult == PopUpResult.Cancelled)
            {
                return;
            }
            string newName = e.Result.ToString();
            CARespFile file = getFileById(renameFile.fileId);
            if (!string.IsNullOrEmpty(newName) && !newName.Equals(file.fileName))
            {
                FileSystemManager.CreateInstance().renameFile(file, newName, currentFolderId);


            }
            else if (string.IsNullOrEmpty(newName))
            {
                if (!file.isFile)
                {
                    MessageBox.Show("文件夹名不能为空，请重新输入文件夹名!");
                    this.rename(file);
                }
                else
                {
                    MessageBox.Show("文件名不能为空，请重新输入文件名!");
                    this.rename(file);
                }
            }
        }



        // 刪除文件
        public void delete(IList<FileBrowserModel> fileViewModels)
        {

            // Row models are mapped to records by id. canDeleteFiles judges the whole list, so one
            // item the manager refuses blocks the whole delete. Only after an OK on the
            // confirmation box does deleteFiles run, and removed rows disappear through
            // OnRemoveFileNotification.
            List<CARespFile> fileList = new List<CARespFile>();
            foreach (FileBrowserModel p in fileViewModels)
            {
                CARespFile file = getFileById(p.fileId);
                fileList.Add(file);
            }

            bool result = FileSystemManager.CreateInstance().canDeleteFiles(fileList);
            if (!result)
            {
                Util.ToastShowMessage("无法删除的文件");
                return;
            }

            MessageBoxResult r = MessageBox.Show("您确定要删除这些文件?", "提示", MessageBoxButton.OKCancel);
            if (r == MessageBoxResult.OK)
            {
                FileSystemManager.CreateInstance().deleteFiles(fileList);
            }





        }

        //共享文件
        public void share(CARespFile file)
        {
            // A new popup control is created for each share. Its callbacks hide the application
            // bar while the popup is open, show it again when the popup asks, and deliver the
            // entered phone and email strings to OnCallBack_ShareDataItem.
            _popupShareControl = new PopupShareControl();
            PopupCotainer popupcontainer = new PopupCotainer(this);
            popupcontainer.ManipulationCompleted += new EventHandler<ManipulationCompletedEventArgs>(input_ManipulationCompleted);
            popupcontainer.Show(_popupShareControl);
            _popupShareControl.OnCallBack_ShareDataItem += new PopupShareControl.CallBack_ShareDataItem(OnCallBack_ShareDataItem);
            _popupShareControl.OnPopup_PageControl += new PopupShareControl.Popup_PageControl(OnPopup_PageControl);
            _popupShareControl.OnPopup_ApplicationBarControl += new PopupShareControl.Popup_ApplicationBarControl(OnPopup_ApplicationBarControl);
        }
        private void OnCallBack_ShareDataItem(String phoneStr, String emailStr)
        {
            // Sharing continues unless both strings are blank after trimming. Each trimmed string
            // is split on ';' and every piece is kept, so "a;b" gives ["a", "b"], and a blank
            // string gives a one-item list containing an empty string.
            ApplicationBar.IsVisible = true;    
         
                if (!(emailStr.Trim().Equals("") && phoneStr.Trim().Equals("")))
            {
                List<CARespFile> fileList1 = new List<CARespFile>();
                foreach (FileBrowserModel p in FileListBox.SelectedItems)
                {
                    CARespFile file = getFileById(p.fileId);
                    fileList1.Add(file);
                }
                FileSystemManager mgrObj = FileSystemManager.CreateInstance();
                List<String> PhoneNumberList = new List<String>();
                List<String> EmailAddList = new List<String>();
                String[] PhoneAry = phoneStr.Trim().Split(';');
                String[] EmailAry = emailStr.Trim().Split(';');
                foreach (String phone in PhoneAry)
                {
                    PhoneNumberList.Add(phone);
                }
                foreach (String email in EmailAry)
                {
                    EmailAddList.Add(email);
                }

                foreach (CARespFile file in fileList1)
                {
                    // One share task is started per selected file, and each task reports back
                    // through its own OnShareFileResponse subscription. The cast assumes shareFile
                    // returns a CATaskShareFile.
                    CATaskShareFile Share = (CATaskShareFile)mgrObj.shareFile(file, PhoneNumberList, EmailAddList);
                    Share.OnShareFileResponse += new CATaskShareFile.ShareFileResponse(OnShareFileResponse);
                }

                this.SwitchToNormalState();
            }
           
        }
        /// <summary>
        /// Called by the popup to hide the application bar while it is showing.
        /// </summary>
        private void OnPopup_PageControl()
        {
            ApplicationBar.IsVisible = false;
        }
        /// <summary>
        /// Called by the popup to show the application bar again.
        /// </summary>
        private void OnPopup_ApplicationBarControl()
        {
            ApplicationBar.IsVisible = true;        
        }
        private void input_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            
        }
        /// <summary>
        /// Each success adds one to the counter, and each failure shows a toast with that file's
        /// name. The success toast fires when the counter equals the number of items selected at
        /// the moment the response arrives. For example, three selected files and three successes
        /// give the toast on the third response, and the counter returns to 0.
        /// </summary>
        private void OnShareFileResponse(Object sender, Int64 fileId, Exception error)
        {
            if (error == null)
            {
                ShareFileCount++;
            }
            else
            {
                CARespFile file = getFileById(fileId);
                    Util.ToastShowMessage(file.fileName + "文件分享失败");
            }
            if (ShareFileCount == FileListBox.SelectedItems.Count)
            {
                Util.ToastShowMessage("分享成功!");
                ShareFileCount = 0;
            }
        }
       
        // 剪切文件
        public void cutFiles()
        {
            // Selected rows whose records cannot be found are skipped. canCutFiles can refuse the
            // whole selection. The toast reports how many records were passed to the manager when
            // cutFiles returns true. The page itself does not change its list here.
            if (FileListBox.SelectedItems.Count == 0)
            {
                Util.ToastShowMessage("请选择需要移动的文件");
                return;
            }
            List<CARespFile> selectedFile = new List<CARespFile>();
            foreach (FileBrowserModel p in FileListBox.SelectedItems)
            {
                CARespFile file = getFileById(p.fileId);
                if (file != null)
                {
                    selectedFile.Add(file);
                }
            }

            bool result = FileSystemManager.CreateInstance().canCutFiles(selectedFile);
            if (!result)
            {
                Util.ToastShowMessage("无法移动系统文件夹");
                return;
            }
            bool result1 = FileSystemManager.CreateInstance().cutFiles(selectedFile, this.currentFolderId, this.currentSFolderId);
            if (result1)
            {
                string s = String.Format("已成功选择{0}个文件", selectedFile.Count);
                Util.ToastShowMessage(s);
            }
        }
        // 粘贴移动文件
        public void pasteFilesToFolder()
        {

            // If the manager has nothing pending for this folder, only a toast is shown. Otherwise
            // the manager pastes into the current folder and system folder.
            bool result = FileSystemManager.CreateInstance().canPasteFilesToFolder(this.currentFolderId, this.currentSFolderId);
            if (!result)
            {
                Util.ToastShowMessage("请先选择需要粘贴的文件");
                return;
            }
            FileSystemManager.CreateInstance().pasteFilesToFolder(this.currentFolderId, this.currentSFolderId);
        }

        // 全選
        public void selectAllFileList()
        {
            // Selects every row in the list box.
            FileListBox.SelectAll();
        }

        // 刪除選中文件
        public void deleteFileList()
        {
            // The selected models are copied into a separate list before being passed to delete.
            List<FileBrowserModel> selectedFile = new List<FileBrowserModel>();
            foreach (FileBrowserModel p in FileListBox.SelectedItems)
            {
               
                selectedFile.Add(p);
            }
            delete(selectedFile);
        }

        public void refreshFileList(bool isFresh)
        {

            // The progress bar stays visible until OnFolderDidChangeNotification receives the
            // matching folder's contents.
            this.progressBar.Visibility = Visibility.Visible;
            FileSystemManager.CreateInstance().loadFolder(this.currentFolderId, this.currentSFolderId, isFresh);
        }

        /* 回調 Notification
         */

        // 获取Folder中的FileList
        public void OnFolderDidChangeNotification(long _folderId,
            SystemFolderId _systemFolderId, IList<CARespFile> _fileList)
        {

            // 如果当前folder
            if ((_folderId == currentFolderId) && (_systemFolderId == currentSFolderId))
            {
                // Runs only when both ids match the page's folder. The same list object is emptied
                // and refilled, so anything holding a reference to respFileList sees the new
                // contents. The view model is then rebuilt from it.
                respFileList.RemoveRange(0, respFileList.Count);
                respFileList.AddRange(_fileList);
                this.progressBar.Visibility = Visibility.Collapsed;
                updateCell(respFileList);

            }
        }
        // 添加文件
        public void OnAddFileNotification(long _parentFolderId,
            SystemFolderId _systemFolderId, CARespFile _file)
        {
            // Only additions to this folder are applied. The new record is appended to both the
            // raw list and the view model.
            if ((_parentFolderId == currentFolderId) && (_systemFolderId == currentSFolderId))
            {
                respFileList.Add(_file);
                viewModel.Add(_file);
            }
        }
        /// <summary>
        /// There is no folder filter here. A removal applies only when the id is found in the
        /// current list, and other ids are ignored.
        /// </summary>
        public void OnRemoveFileNotification(long fileId,
             long _parentFolderId, SystemFolderId _systemFolderId)
        {
            CARespFile file = getFileById(fileId);
            if (file != null)
            {
                respFileList.Remove(file);
                viewModel.Remove(file);
            }
        }
        /// <summary>
        /// The old record is swapped for the new one. In respFileList the new record goes to the
        /// end, and the view model gets the new entry before the old one is removed.
        /// </summary>
        public void OnRenameFileNotification(long fileId, CARespFile _newFile,
            SystemFolderId _systemFolderId)
        {

            CARespFile file = getFileById(fileId);
            if (file != null)
            {
                respFileList.Remove(file);
                respFileList.Add(_newFile);
                viewModel.Add(_newFile);
                viewModel.Remove(file);

            }
        }

        /// <summary>
        /// Adds nothing to the base back-key handling.
        /// </summary>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
        }
    }
}
