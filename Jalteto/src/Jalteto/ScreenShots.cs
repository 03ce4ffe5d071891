/*
 * Pictures of the screen, for reporting an error: each is taken from what the app shows and saved
 * to the phone's picture library.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Xna.Framework.Media;
using LateStart;

namespace Jalteto
{
    public static class ScreenShots
    {
        /// <summary>
        /// Takes the given number of pictures, one a second, starting once the page has been drawn.
        /// </summary>
        public static void BeginTakingPictures(int count)
        {
            int taken = 0;
            DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
            timer.Tick += (sender, e) =>
            {
                TakePicture();
                if (++taken >= count)
                {
                    timer.Stop();
                }
            };
            timer.Start();
        }

        private static void TakePicture()
        {
            WriteableBitmap screen = new WriteableBitmap(Application.Current.RootVisual, null);
            using (MemoryStream picture = new MemoryStream())
            {
                screen.SaveJpeg(picture, screen.PixelWidth, screen.PixelHeight, 0, 90);
                picture.Seek(0, SeekOrigin.Begin);
                new MediaLibrary().SavePicture(PickImageUpload.uploadFileNameFromDate(DateTime.Now, "jpg"), picture);
            }
        }
    }
}
