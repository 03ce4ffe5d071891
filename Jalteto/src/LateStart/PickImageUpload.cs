using System;
using Microsoft.Phone.Tasks;
using Jalteto;

namespace LateStart
{
    /// <summary>
    /// Takes a photo with the camera or picks one from the photo library, and hands it to
    /// UploadPhotoManager to upload in the background.
    /// </summary>
    public class PickImageUpload
    {
        private static volatile PickImageUpload _instance = null;
        private static readonly object lockHelper = new object();

        private CameraCaptureTask cameraCaptureTask;
        private PhotoChooserTask photoChooserTask;
        private bool isChoosing = false;

        private PickImageUpload()
        {
            cameraCaptureTask = new CameraCaptureTask();
            cameraCaptureTask.Completed += new EventHandler<PhotoResult>(OnPhotoTaskCompleted);
            photoChooserTask = new PhotoChooserTask();
            photoChooserTask.Completed += new EventHandler<PhotoResult>(OnPhotoTaskCompleted);
        }

        public static PickImageUpload CreateInstance()
        {
            if (_instance == null)
            {
                lock (lockHelper)
                {
                    if (_instance == null)
                    {
                        _instance = new PickImageUpload();
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        /// Name of an uploaded photo, from the time it was taken: 20121218093055123.jpg
        /// </summary>
        public static string uploadFileNameFromDate(DateTime date, string extension)
        {
            return string.Format("{0:yyyyMMddHHmmssfff}.{1}", date, extension);
        }

        /// <param name="mediaType">0: a photo, the only media taken for now.</param>
        public void takeMediaFromCamera(int mediaType)
        {
            cameraCaptureTask.Show();
        }

        /// <summary>
        /// False while an earlier pick is still open: one picture is chosen at a time.
        /// </summary>
        public bool takeMediaFromPhotoLibrary()
        {
            if (isChoosing)
            {
                return false;
            }
            isChoosing = true;
            photoChooserTask.Show();
            return true;
        }

        private void OnPhotoTaskCompleted(object sender, PhotoResult e)
        {
            isChoosing = false;
            if (e.TaskResult == TaskResult.OK)
            {
                UploadPhotoManager.CreateInstance().UploadPhotoStream(e);
            }
        }
    }
}
