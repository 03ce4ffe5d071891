/*
 * Shows one photo from the app-wide media list full screen and lets the user pinch-zoom, drag,
 * double-tap to reset, and flick between photos. The selected index comes from the App object, and
 * the thumbnail and large image addresses are bound through a small data context object that the
 * viewer control reads. Gesture handlers keep a running scale and offset in fields and write them
 * into the viewer's CompositeTransform. A flick plays a 0.3 s slide storyboard whose Completed
 * handler moves the index and loads the neighbouring photo. The save menu item is enabled once the
 * image opens and writes a JPEG copy to the picture library on a worker thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Media;
using FTControl.ImageViewer;
using System.Windows.Media.Imaging;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.Threading;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Media;
using TombstoneHelper;
using LateStart;

namespace Jalteto
{
    public partial class ViewImagePage : PhoneApplicationPage
    {
        /// <summary>
        /// Upper bound on the accumulated zoom; IsScaleValid also keeps the total at or above 1, so
        /// the image is never shown smaller than its laid-out size.
        /// </summary>
        private const double MAX_IMAGE_ZOOM = 5;
        
        
        // Zoom
        private Point ImagePosition = new Point(0, 0);
        /// <summary>
        /// ImagePosition and TotalImageScale are the accumulated offset and zoom; they reach the
        /// screen only through ApplyPosition and ApplyScale, and UpdateImagePosition keeps the
        /// offset at or below zero on both axes.
        /// </summary>
        private double TotalImageScale = 1d;


        /// <summary>
        /// Index into the App's mediaList of the photo on screen; only the slide storyboards'
        /// Completed handlers move it after navigation.
        /// </summary>
        private int currentIndex;

        #region 手指操作
        /// <summary>
        /// Finger positions from the previous pinch event, relative to the image, and the
        /// DistanceRatio seen then; PinchDelta turns the difference into a step scale and shift.
        /// </summary>
        private Point _oldFinger1;
        private Point _oldFinger2;
        private double _oldScaleFactor;

        #endregion
        public ViewImagePage()
        {
            InitializeComponent();
           
        }

      

        /// <summary>
        /// Clears the App's media list when the page is left by going back; showCurrentImage and
        /// the flick handler read that list, so it must be filled again before the page is next
        /// opened. Leaving the app keeps it for the return.
        /// </summary>
        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            
            App app = Application.Current as App;
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
                app.mediaList = null;
            this.SaveState(e);
            base.OnNavigatingFrom(e);
           
        }

        /// <summary>
        /// Checks the query string for ImageUri and ThumbUri, and goes back when ImageUri is
        /// missing and there is history; the photo displayed is then picked by the App's
        /// selectIndex.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            this.RestoreState();
            base.OnNavigatedTo(e);
            
            string imageUri = null;
            string thumbUri = null;
            if (NavigationContext.QueryString.ContainsKey("ImageUri"))
            {
                imageUri = NavigationContext.QueryString["ImageUri"];
            }

            DataContextObject parameters = new DataContextObject();
            if (!string.IsNullOrEmpty(imageUri))
            {
                // Query values arrive escaped and are unescaped before parsing; with
                // UriKind.Absolute a relative value throws here.
                parameters.ImageUri = new Uri(Uri.UnescapeDataString(imageUri), UriKind.Absolute);
            }
            else if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }

            if (NavigationContext.QueryString.ContainsKey("ThumbUri"))
            {
                thumbUri = NavigationContext.QueryString["ThumbUri"];
            }

            if (!string.IsNullOrEmpty(thumbUri))
            {
                parameters.ThumbnailUri = new Uri(Uri.UnescapeDataString(thumbUri), UriKind.Absolute);
            }
            parameters = null;
            App app = Application.Current as App;
            currentIndex = app.selectIndex;
            showCurrentImage(currentIndex);
            
        }

        /// <summary>
        /// Hides the progress bar and enables the save item, so saving is offered only once the
        /// viewer holds a loaded image.
        /// </summary>
        private void ImageViewer_ImageOpened(object sender, EventArgs e)
        {
            progressBar.Visibility = Visibility.Collapsed;

            // MenuItems[0] is the single save item declared in the page's application bar.
            ApplicationBarMenuItem appBarMenuItem = ApplicationBar.MenuItems[0] as ApplicationBarMenuItem;
            appBarMenuItem.IsEnabled = true;
            
        }

        /// <summary>
        /// On a load failure a message box is shown and the page is left if there is history;
        /// otherwise the page stays with no image.
        /// </summary>
        private void ImageViewer_ImageFailed(object sender, EventArgs e)
        {
            MessageBox.Show("Failed to load image");

            // navigate back if we can
            if (NavigationService.CanGoBack)
                NavigationService.GoBack();
        }
       
        
        

        /// <summary>
        /// 保存图片线程
        /// </summary>
        /// <param name="ParObject"></param>
        private static void saveImageOnThread(object ParObject)
        {
            // Runs on a background thread with the WriteableBitmap passed to Thread.Start; a null
            // argument only shows a failure toast.
            if (ParObject == null)
            {
                Util.ToastShowMessage("图片保存失败");
                return;
            }

            WriteableBitmap writeImage = (WriteableBitmap)ParObject;
            // The JPEG goes to a temporary file of this save's own in isolated storage, is handed
            // to the media library, and the file is deleted afterwards.
            string tempJPEG = "tempImage" + Guid.NewGuid().ToString("N") + ".jpg";
            using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                //保存文件到isolateStore空间
                IsolatedStorageFileStream fileStream=myIsolatedStorage.CreateFile(tempJPEG);
                // Encodes at the bitmap's full pixel size, orientation 0, quality 100.
                writeImage.SaveJpeg(fileStream, writeImage.PixelWidth, writeImage.PixelHeight, 0, 100);
                // Rewinds after writing so SavePicture reads the whole JPEG from its first byte.
                fileStream.Seek(0, SeekOrigin.Begin);
                // The picture's name in the library is built from the current time and the
                // extension jpg.
                string tempStr=PickImageUpload.uploadFileNameFromDate(DateTime.Now,"jpg");
                MediaLibrary lib = new MediaLibrary();
                lib.SavePicture(tempStr,fileStream);
                fileStream.Close();
                // The stream is closed just before this so the temporary file can be deleted.
                myIsolatedStorage.DeleteFile(tempJPEG);
               // The success toast is sent to the UI thread through the dispatcher.
               Deployment.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Util.ToastShowMessage("图片保存成功");

                }));
            }
            
        }

        private void ApplicationBarMenuItem_Click(object sender, EventArgs e)
        {
            // The viewer's current image is copied into a WriteableBitmap here on the UI thread,
            // where Silverlight bitmaps must be created; only that copy is passed to the worker
            // thread.
            ImageSource ims=CurrentImage.Image;
            
            WriteableBitmap image = new WriteableBitmap((BitmapSource)ims);
            
            
            // A new thread is started for each tap; the page neither waits for it nor tracks it.
            Thread saveThread = new Thread(saveImageOnThread);
            saveThread.Start(image);
            
        }
     
        
        

        #region 图像操作
        /// <summary>
        /// Computes the shift that keeps the image points under the fingers beneath them after
        /// scaling: each old finger's offset from the image position is scaled and added to the new
        /// finger position, the two results are averaged, and the current position is subtracted.
        /// Example: position (0,0), fingers moving from (100,100) and (200,200) to (90,90) and
        /// (210,210), factor 1.2: both new points are 90-120 = -30 and 210-240 = -30, so the delta
        /// is (-30,-30).
        /// </summary>
        private Point GetTranslationDelta(Point currentFinger1, Point currentFinger2, Point oldFinger1, Point oldFinger2, Point currentPosition, double scaleFactor)
        {
            Point newPf1 = new Point(
               currentFinger1.X + (currentPosition.X - oldFinger1.X) * scaleFactor,
               currentFinger1.Y + (currentPosition.Y - oldFinger1.Y) * scaleFactor
            );
            Point newPf2 = new Point(
               currentFinger2.X + (currentPosition.X - oldFinger2.X) * scaleFactor,
               currentFinger2.Y + (currentPosition.Y - oldFinger2.Y) * scaleFactor
            );
            Point newPc = new Point(
             (newPf1.X + newPf2.X) / 2,
             (newPf1.Y + newPf2.Y) / 2
            );

            return new Point(
                newPc.X - currentPosition.X,
                newPc.Y - currentPosition.Y
            );
        }

        private void UpdateImageScale(double scaleFactor)
        {
            // Factors multiply: steps of 1.25 and 1.2 give a total of 1.5.
            TotalImageScale *= scaleFactor;
            ApplyScale();
        }

        private void ApplyScale()
        {
            CompositeTransform ct = (CompositeTransform)CurrentImage.RenderTransform;
            ct.ScaleX = TotalImageScale;
            ct.ScaleY = TotalImageScale;
        }

        private void UpdateImagePosition(Point delta)
        {
            // Clamps the offset so no empty space shows: it may not exceed 0, and the scaled far
            // edge may not move inside the unscaled width or height. Example: width 480 at scale 2
            // keeps X between 480-960 = -480 and 0.
            Point newPosition = new Point(ImagePosition.X + delta.X, ImagePosition.Y + delta.Y);
            if (newPosition.X > 0) newPosition.X = 0;
            if (newPosition.Y > 0) newPosition.Y = 0;
            if (CurrentImage.ActualWidth * TotalImageScale + newPosition.X < CurrentImage.ActualWidth)
                newPosition.X = CurrentImage.ActualWidth - CurrentImage.ActualWidth * TotalImageScale;
            if (CurrentImage.ActualHeight * TotalImageScale + newPosition.Y < CurrentImage.ActualHeight)
                newPosition.Y = CurrentImage.ActualHeight - CurrentImage.ActualHeight * TotalImageScale;
            ImagePosition = newPosition;
            ApplyPosition();
        }

        private void ApplyPosition()
        {
            CompositeTransform ct = (CompositeTransform)CurrentImage.RenderTransform;
            ct.TranslateX = ImagePosition.X;
            ct.TranslateY = ImagePosition.Y;
        }

        /// <summary>
        /// Returns to scale 1 at offset (0,0); double tap and an out-of-range pinch end both use
        /// it.
        /// </summary>
        private void ResetImagePosition()
        {
            TotalImageScale = 1d;
            ImagePosition = new Point(0, 0);
            ApplyScale();
            ApplyPosition();
        }

        /// <summary>
        /// Tests the same bounds as UpdateImagePosition without changing anything, with the size
        /// also multiplied by scaleDelta; DragDelta passes 1, and a failing drag is ignored rather
        /// than clamped.
        /// </summary>
        private bool IsDragValid(double scaleDelta, Point translateDelta)
        {
            if (ImagePosition.X + translateDelta.X > 0 || ImagePosition.Y + translateDelta.Y > 0)
                return false;
            if (CurrentImage.ActualWidth * TotalImageScale * scaleDelta + (ImagePosition.X + translateDelta.X) < CurrentImage.ActualWidth)
                return false;
            if (CurrentImage.ActualHeight * TotalImageScale * scaleDelta + (ImagePosition.Y + translateDelta.Y) < CurrentImage.ActualHeight)
                return false;
            return true;
        }

        private bool IsScaleValid(double scaleDelta)
        {
            // True only when the resulting total lies in [1, MAX_IMAGE_ZOOM]; example: at total
            // 4.5 a step of 1.2 gives 5.4 and is rejected.
            return TotalImageScale * scaleDelta >= 1 && TotalImageScale * scaleDelta <= MAX_IMAGE_ZOOM ? true : false;
        }
        #endregion
        #region 左右图片切换动画
        private void prev()
        {
            // Stopping before Begin restarts the slide from its start value.
            Prev.Stop();
            Prev.Begin();
        }

        private void next()
        {
            Next.Stop();
            Next.Begin();
        }
        #endregion
        #region Gesture
        private void GestureListener_PinchStarted(object sender, PinchStartedGestureEventArgs e)
        {
            // Positions are taken relative to the image, the same frame GetTranslationDelta works
            // in.
            _oldFinger1 = e.GetPosition(CurrentImage, 0);
            _oldFinger2 = e.GetPosition(CurrentImage, 1);
            // DistanceRatio is measured from the start of the pinch, so 1 is the baseline for the
            // first PinchDelta.
            _oldScaleFactor = 1;
        }

        private void GestureListener_PinchDelta(object sender, PinchGestureEventArgs e)
        {
            // DistanceRatio is cumulative, so dividing by the last stored ratio gives this step's
            // factor. Example: ratios 1.1 then 1.32 give steps 1.1 and 1.2.
            double scaleFactor = e.DistanceRatio / _oldScaleFactor;
            // A rejected step leaves the stored fingers and ratio untouched, so the next accepted
            // step covers the whole change since the last accepted one.
            if (!IsScaleValid(scaleFactor)) return;
            var p1 = e.GetPosition(CurrentImage, 0);
            var p2 = e.GetPosition(CurrentImage, 1);
            var delta = GetTranslationDelta(
                p1, p2,
                _oldFinger1, _oldFinger2,
                ImagePosition,
                scaleFactor
            );
            // This event's positions and ratio become the baseline for the next PinchDelta.
            _oldFinger1 = p1;
            _oldFinger2 = p2;
            _oldScaleFactor = e.DistanceRatio;
            // Scale is updated first, so UpdateImagePosition clamps the shift against the new
            // total.
            UpdateImageScale(scaleFactor);
            UpdateImagePosition(delta);
        }

        private void GestureListener_PinchCompleted(object sender, PinchGestureEventArgs e)
        {
            // If the final step would take the total outside [1, MAX_IMAGE_ZOOM], the view returns
            // to scale 1 and offset 0.
            double scaleFactor = e.DistanceRatio / _oldScaleFactor;
            if (!IsScaleValid(scaleFactor))
                ResetImagePosition();
        }

        private void GestureListener_DragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            var delta = new Point(e.HorizontalChange, e.VerticalChange);
            // A drag that would pass an edge is dropped whole.
            if (IsDragValid(1, delta))
            {
                UpdateImagePosition(delta);
            }

        }

        private void GestureListener_DoubleTap(object sender, GestureEventArgs e)
        {
            ResetImagePosition();
        }
        private void GestureListener_Flick(object sender, FlickGestureEventArgs e)
        {
            // Flicks switch photos only at scale exactly 1; any zoom makes them do nothing.
            if (TotalImageScale != 1) return;
          
            if (e.Direction == System.Windows.Controls.Orientation.Horizontal)
            {
                
                // A positive horizontal velocity goes to the previous photo, anything else to the
                // next; nothing happens at either end of the list.
                if (e.HorizontalVelocity > 0)//向右
                {
                    int prevIndex = currentIndex - 1;
                    if (prevIndex < 0) return;
                    
                    // The index changes only in the storyboard's Completed handler, after the
                    // slide ends.
                    prev();
                    return;
                }
                int nextIndex = currentIndex + 1;
                App app = Application.Current as App;
                if (app.mediaList == null || nextIndex >= app.mediaList.Count) return;
                next();
            }
        }
        
        #endregion
        #region 图片切换
        private void showCurrentImage(int index)
        {
            try
            {
                // Clearing the DataContext first unbinds the old photo, and it stays null if the
                // lookup below fails.
                DataContext = null;
                CompositeTransform ct = (CompositeTransform)CurrentImage.RenderTransform;
                // Only the horizontal offset is put back to 0; scale and vertical offset are left
                // as they are.
                ct.TranslateX = 0;
                App app = Application.Current as App;
                // Any exception from this lookup or from building the Uris is caught below and
                // ignored.
                CloudAPI_Task.CARespFile respfile = app.mediaList[index];
                if (respfile != null)
                {
                    DataContextObject parameters = new DataContextObject();
                    // The small icon feeds the viewer's ThumbnailUri and the large icon its
                    // ImageUri; a missing one stays null.
                    if (!string.IsNullOrEmpty(respfile.iconSmallUrl))
                    {
                        parameters.ThumbnailUri = new Uri(Uri.UnescapeDataString(respfile.iconSmallUrl), UriKind.Absolute);
                    }

                    if (!string.IsNullOrEmpty(respfile.iconLargeUrl))
                    {
                        parameters.ImageUri = new Uri(Uri.UnescapeDataString(respfile.iconLargeUrl), UriKind.Absolute);
                    }
                    DataContext = parameters;
                }

            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Runs after the leftward slide: advances the index and loads that photo.
        /// </summary>
        private void NextImageAnimatio_Completed(object sender, EventArgs e)
        {
            int nextIndex = currentIndex + 1;
            App app = Application.Current as App;
            if (nextIndex > app.mediaList.Count) return;
            currentIndex = nextIndex;
            showCurrentImage(nextIndex);
        }

        /// <summary>
        /// Runs after the rightward slide: steps the index back unless it is already 0, then loads
        /// that photo.
        /// </summary>
        private void PreviousImageAnimatio_Completed(object sender, EventArgs e)
        {
            int prevIndex =currentIndex - 1;
            if (prevIndex < 0) return;
            currentIndex = prevIndex;
            showCurrentImage(prevIndex);

        }
        #endregion

        /// <summary>
        /// Binding source for the viewer's ImageUri and ThumbnailUri in the page XAML.
        /// </summary>
        public class DataContextObject
        {
            public Uri ImageUri { get; set; }

            public Uri ThumbnailUri { get; set; }
        }
    }
}
