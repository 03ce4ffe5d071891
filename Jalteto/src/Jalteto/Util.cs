using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
#if WINDOWS_PHONE71
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using System.Windows.Resources;
#endif
using System.Net.NetworkInformation;
using System.Windows.Media.Imaging;
using System.IO;
using Coding4Fun.Phone.Controls;
using CloudAPI_Task;
using System.Windows.Threading;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Tasks;
using System.Security.Cryptography;
using CommonLibrary.DataEncryptCommon;
using Microsoft.Xna.Framework.Media;
namespace Jalteto
{
    public class Util
    {
  
   
        
        /// <summary>
        /// 获取文件的MD5
        /// </summary>
        /// <param name="stream">流</param>
        /// <returns>文件的MD5</returns>
        public static string ExcuteStreamMD5Encrypt(Stream stream)
        {
            byte[] bytes = new byte[stream.Length];
            stream.Seek(0, SeekOrigin.Begin);
            int offset = 0;
            int readCount;
            while (offset < bytes.Length && (readCount = stream.Read(bytes, offset, bytes.Length - offset)) > 0)
            {
                offset += readCount;
            }
            stream.Seek(0, SeekOrigin.Begin);
            return DataEncryptHelper.ExcuteByteMD5Encrypt(bytes);
        }
    

        
        /// <summary>
        /// 指定显示Toast弹出
        /// </summary>
        /// <param name="message">消息</param>
        public static void ToastShowMessage(string message)
        {
           ToastPrompt toastPrompt = new ToastPrompt()
            {
                FontSize = 30,
                Message = message,
                TextOrientation =Orientation.Horizontal 
                
                
            };
            toastPrompt.Show();
        }



        public static void OpenWebBrowserTask(string url)
        {
            WebBrowserTask webBrowserTask = new WebBrowserTask()
            {
                Uri = new Uri(url, UriKind.RelativeOrAbsolute)
            };
            webBrowserTask.Show();
        }
       

        public static string formatFileSize(long size)
        {
            string result = string.Empty;
            if (size == 0)
            {
                result = "Empty";
            }
            else if (size > 0 && size < 1024)
            {
                result = string.Format("{0} bytes", size);
            }
            else if (size >= 1024 && size < Math.Pow(1024, 2))
            {
                result = string.Format("{0:f} KB", (size / 1024d));
            }
            else if (size >= Math.Pow(1024, 2) && size < Math.Pow(1024, 3))
            {
                result = string.Format("{0:f} MB", (size / Math.Pow(1024, 2)));
            }
            else if (size >= Math.Pow(1024, 3))
            {
                result = string.Format("{0:f} GB", (size / Math.Pow(1024, 3)));
            }
            return result;
        }

        /// <summary>
        /// 将文件流拷贝到用户存储进行保存
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="r_Stream"></param>
        public static void moveFile(string filePath, Stream r_Stream)
        {
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = isoStore.OpenFile(filePath, FileMode.Create, FileAccess.Write))
            {
                byte[] buffer = new byte[4096];
                int readCount;
                r_Stream.Seek(0, SeekOrigin.Begin);
                int process=0;
                while ((readCount = r_Stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    stream.Write(buffer, 0, readCount);
                    process = process + readCount;
                }
                stream.Close();
            }
        }

        public static BitmapImage GetImage(byte[] rawImageBytes)
        {
            BitmapImage bitmapImage = null;
            try
            {
                using (var memStream = new MemoryStream(rawImageBytes))
                {
                    memStream.Seek(0, SeekOrigin.Begin);
                    BitmapImage loadedImage = new BitmapImage();
                    loadedImage.SetSource(memStream);
                    bitmapImage = loadedImage;
                }
            }
            catch (Exception)
            {
            }
            return bitmapImage;
        }

        public static byte[] ConvertToBytes(BitmapImage bitmapImage)
        {
            byte[] returnValue = null;
            using (MemoryStream ms = new MemoryStream())
            {
                WriteableBitmap wb = new WriteableBitmap(bitmapImage);
                Extensions.SaveJpeg(wb, ms, wb.PixelWidth, wb.PixelHeight, 0, 100);
                ms.Seek(0, SeekOrigin.Begin);
                returnValue = ms.ToArray();
            }
            return returnValue;

        }



        public static Color AppBarBackgroundColor
        {
            get
            {
                return (Color)Application.Current.Resources["AppBarBackgroundColor"];
            }
        }
    }
}
