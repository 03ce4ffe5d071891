/*
 * Stand-in for the phone's choosers and launchers (Microsoft.Phone.Tasks) and XNA's library
 * Picture. The camera and the photo chooser are devices: Show hands back, on the UI thread, the
 * photo file that the PHONE_CHOSEN_PHOTO environment variable names, or a cancelled result when it
 * names none. The web browser task prints the address it would open.
 */
using System;
using System.IO;
using System.Windows;

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult
    {
        OK,
        Cancel
    }

    public class TaskEventArgs : EventArgs
    {
        public TaskResult TaskResult { get; set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public PhotoResult(TaskResult taskResult)
        {
            TaskResult = taskResult;
        }

        public Stream ChosenPhoto { get; set; }
        public string OriginalFileName { get; set; }
    }

    public abstract class ChooserBase<TTaskEventArgs> where TTaskEventArgs : TaskEventArgs
    {
        public event EventHandler<TTaskEventArgs> Completed;

        protected void OnCompleted(TTaskEventArgs result)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                EventHandler<TTaskEventArgs> completed = Completed;
                if (completed != null)
                {
                    completed(this, result);
                }
            });
        }
    }

    public abstract class PhotoTask : ChooserBase<PhotoResult>
    {
        public void Show()
        {
            string path = Environment.GetEnvironmentVariable("PHONE_CHOSEN_PHOTO");
            PhotoResult result = new PhotoResult(TaskResult.Cancel);
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                result = new PhotoResult(TaskResult.OK)
                {
                    ChosenPhoto = new MemoryStream(File.ReadAllBytes(path)),
                    OriginalFileName = path
                };
            }
            OnCompleted(result);
        }
    }

    public class CameraCaptureTask : PhotoTask
    {
    }

    public class PhotoChooserTask : PhotoTask
    {
    }

    public class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show()
        {
            Console.WriteLine("Web browser: " + Uri);
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public class Picture
    {
        private readonly string path;

        public Picture(string path)
        {
            this.path = path;
        }

        public string Name
        {
            get { return Path.GetFileName(path); }
        }

        public Stream GetImage()
        {
            return new MemoryStream(File.ReadAllBytes(path));
        }
    }
}
