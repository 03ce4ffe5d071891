/*
 * Shows the photos in the app-wide mediaList in a Pivot that holds a three-item window. The first
 * load adds the entries on either side of app.selectIndex, kept inside the list at its ends, and
 * selects that photo; currentIndex is the window's middle. Each time the third item is loaded and
 * a later photo exists, the window advances: currentIndex goes up, the next photo is appended and
 * the first item is removed. skipPivotItem carries the first load over to the first
 * LoadedPivotItem event, so the event caused by the initial fill does not move the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using CloudAPI_Task;

namespace Jalteto
{
    public partial class PhotoBrowserPage : PhoneApplicationPage
    {

        /// <summary>
        /// Set at the end of the first load, so a later Loaded adds nothing.
        /// </summary>
        private bool alreadyViewLoaded;
        /// <summary>
        /// Set at the end of the first load and cleared by the next LoadedPivotItem, which it tells
        /// to do nothing.
        /// </summary>
        private bool skipPivotItem;
        private int currentIndex;//默认当前选中的index


        /// <summary>
        /// Static, so every page instance shares it. The constructor reads the field directly, so
        /// DataContext stays null until the ViewModel getter has created the model.
        /// </summary>
        private static PhotoViewModel viewModel = null;


        public PhotoBrowserPage()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(PageView_Loaded);

            this.DataContext = viewModel;
        }

        public static PhotoViewModel ViewModel
        {
            get
            {
                if (viewModel == null)
                {
                    viewModel = new PhotoViewModel();
                }
                return viewModel;
            }
        }

        
        private void PageView_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the page is shown again; the flag keeps the items from
            // being added twice.
            if (alreadyViewLoaded)
            {
                return;
            }
            
            //初始化 需要透视的图片
            try
            {
                App app = Application.Current as App;
                currentIndex = app.selectIndex;
                // For example, selectIndex 5 adds mediaList[4], [5] and [6], and SelectedIndex 1
                // puts photo 5 in the middle; the first photo adds [0], [1] and [2] and selects
                // the first item. Any exception is shown and logged, and the page is still marked
                // as loaded.
                int first = Math.Max(0, Math.Min(currentIndex - 1, app.mediaList.Count - 3));
                for (int i = first; i <= first + 2 && i < app.mediaList.Count; i++)
                {
                    CARespFile file = app.mediaList[i];
                    this.browserImage.Items.Add(new PhotoModel()
                    {
                        PhotoUrl = file.iconLargeUrl,
                    });
                }

                browserImage.SelectedIndex = currentIndex - first;
                currentIndex = first + 1;
            }
            catch(Exception ee)
            {
                MessageBox.Show(ee.Message.ToString());
                ExceptionLog.CreateInstance().setExceptionLog("PhotoBrowserPage PageView_Loaded err:" + ee.ToString());
            }

            alreadyViewLoaded = true;
            skipPivotItem = true;
        }


 
 
        void GestureListener_DragDelta(object sender, DragDeltaGestureEventArgs e)
        {

        }

        //选中条目被跟新之后等会触发
        private void browserImage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        //当item条目发生更新后触发
        private void browserImage_LoadedPivotItem(object sender, PivotItemEventArgs e)
        {

            if (skipPivotItem)
            {
                skipPivotItem = false;
                return;
            }
           
            App app = Application.Current as App;

            //左移 到达临界值 不做处理
            if (browserImage.SelectedIndex == 0)
            {
            }
            else if (browserImage.SelectedIndex == 1)
            {
            }
            else if (browserImage.SelectedIndex == 2 && currentIndex + 2 < app.mediaList.Count)
            {
                // For example, currentIndex 5 becomes 6, mediaList[7] is appended, and removing
                // the first item leaves photos 5, 6 and 7. Indexes 0 and 1, and the last photo,
                // leave the window as it is.
                currentIndex++;


                CARespFile file = app.mediaList[currentIndex + 1];
                this.browserImage.Items.Add(new PhotoModel()
                {
                    PhotoUrl = file.iconLargeUrl,
                });

                //删除左边 已经滚动过去的缓存页面
                browserImage.Items.RemoveAt(0);
            }
        }

    }
}
