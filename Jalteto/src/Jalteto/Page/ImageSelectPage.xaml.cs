/*
 * Shows the phone's media-library pictures as a grid of selectable thumbnails and queues the
 * chosen ones for upload. ShowMediaPicture adds one OverlayButton per picture in collection order,
 * so a button's index in wrapPanel is its picture's index in mediaL.Pictures. The upload button
 * collects the indices of the overlaid buttons and starts a worker thread, then goes back at once.
 * The worker copies each picture into the photo save directory and builds a waiting
 * UploadPhotoObject for it. It posts each object to the UI thread, where
 * UploadPhotoManager.BeginUploadPhoto starts it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using Microsoft.Phone.Controls;
using TombstoneHelper;
using System.Collections.Generic;
using System.Xml.Serialization;


using System.IO;
using Microsoft.Xna.Framework.Media;
using Microsoft.Phone.Tasks;
using FTControl.OverlayButton;
using System.Threading;

using LateStart;

namespace Jalteto.Page
{
    public partial class ImageSelectPage : PhoneApplicationPage
    {
        /// <summary>
        /// The grid and the worker both use this one library, so the button indices line up with
        /// the entries in Pictures.
        /// </summary>
        MediaLibrary mediaL = new MediaLibrary();
        private bool alreadyViewLoaded = false;
        /// <summary>
        /// Filled on the UI thread before the worker starts; the worker then reads it in the same
        /// order.
        /// </summary>
        List<int> selectIndex;

        public ImageSelectPage()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(PageView_Loaded);
            selectIndex = new List<int>();
        }

        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            this.SaveState(e);
            base.OnNavigatingFrom(e);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            this.RestoreState();
            base.OnNavigatedTo(e);
        }

        private void PageView_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the page returns. Without this flag, a second set of
            // buttons would be appended.
            if (alreadyViewLoaded)
            {
                return;
            }
            ShowMediaPicture();
            alreadyViewLoaded = true;
        }

        private void ApplicationBarIconButton_Click(object sender, System.EventArgs e)
        {
            {
                UIElementCollection vec = wrapPanel.Children;
                // Cleared so indices from an earlier press do not carry over.
                selectIndex.Clear();
                for (int i = 0; i < vec.Count; i++)
                {
                    OverlayButton owner = (OverlayButton)vec[i];
                    // An overlaid button marks a selected picture.
                    if (owner.IsOverlay)
                    {
                        selectIndex.Add(i);
                    }
                }

                // With nothing selected, a toast is shown and the page stays open.
                if (selectIndex.Count == 0)
                {
                    Util.ToastShowMessage("请先选择需要上传的图片");
                    return ;
                }
            }
            Thread newThread = new Thread(new ParameterizedThreadStart(saveImageThreadProc));
            newThread.Start(e);
            // The page goes back without waiting. The worker keeps posting uploads after the page
            // has left.
            NavigationService.GoBack();
        }

        private void saveImageThreadProc(object _param)
        {
            PictureCollection pictures = mediaL.Pictures;
            foreach (int iIndex in selectIndex)
            {                
                // 将图片保存到文件中
                Picture pic = pictures[iIndex];
                DateTime nowTime = DateTime.Now;
                Stream image = pic.GetImage();
                String md5Value = Util.ExcuteStreamMD5Encrypt(image);
                String fileName = pic.Name;
                // Format puts the picture name right after the directory with nothing between
                // them.
                String fileSavePath = String.Format("{0}{1}",UploadPhotoManager.savePhotoDirectory(),fileName);
                Util.moveFile(fileSavePath, image);

                UploadPhotoObject photoObject = new UploadPhotoObject();
                // The current time's ticks, in 100-nanosecond units, become the upload id that
                // rows and the manager use to match this upload.
                photoObject.uploadFileId = nowTime.Ticks;
                photoObject.fileMD5 = md5Value;
                photoObject.fileURL = pic.Name;
                // Length is read before the stream is closed on the next line.
                photoObject.fileSize = image.Length;
                image.Close();
                photoObject.fileDate = nowTime;
                photoObject.fileName = fileName;
                photoObject.state = UploadState.UploadStateWaiting;
                photoObject.saveFilePath = fileSavePath;

                // 传递UploadPhotoObject对象到主线程,开始上传找对象文件数据
                Deployment.Current.Dispatcher.BeginInvoke(new UploadPhotoObjectDelegate(onMainThreadUploadPotoObject), photoObject);
            }
        }

        /// <summary>
        /// 返回到主线程 开始上传照片对象
        /// </summary>
        /// <param name="photoObject"></param>
        ///         
        // 声明
        private delegate void UploadPhotoObjectDelegate(UploadPhotoObject tempObject);
        /// <summary>
        /// Runs once for each picture, in selection order, because the worker posts one delegate
        /// per picture.
        /// </summary>
        private void onMainThreadUploadPotoObject(UploadPhotoObject photoObject)
        {
            UploadPhotoManager.CreateInstance().BeginUploadPhoto(photoObject);
        }

        private void ShowMediaPicture()
        {
            //get the overlay BitmapImage
            Uri fileUri = new Uri("/Jalteto;component/Resource/image/background/icon_photo_overlay.png", UriKind.Relative);
            StreamResourceInfo resourceInfo = Application.GetResourceStream(fileUri);
            // One image read from the stream once, shared by every button.
            BitmapImage bi2 = new BitmapImage();
            bi2.SetSource(resourceInfo.Stream);

            PictureCollection pictures = mediaL.Pictures;
            foreach (Picture pic in pictures)
            {
                BitmapImage bi = new BitmapImage();
                // The grid uses the picture's thumbnail, and the full image is read only on the
                // worker when the picture is uploaded.
                bi.SetSource(pic.GetThumbnail());

                OverlayButton overLayBtn = new OverlayButton();
                overLayBtn.ImageSource = bi;
                // Each button is a fixed 120 by 120 cell in the wrap panel.
                overLayBtn.Width = 120;
                overLayBtn.Height = 120;

                overLayBtn.OverlayImageSource = bi2;

                wrapPanel.Children.Add(overLayBtn);
            }
        }
    }
}
