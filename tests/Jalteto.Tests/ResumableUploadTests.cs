using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CloudAPI_Task;
using Microsoft.Phone.Tasks;
using Xunit;

namespace Jalteto.Tests
{
    /// <summary>
    /// Resumable photo upload through UploadManager and UploadObject: photo folder, upload
    /// session, data and commit, with pause and resume.
    /// </summary>
    public class ResumableUploadTests : IDisposable
    {
        private static readonly UploadManager uploads = UploadManager.CreateInstance();
        private readonly List<(object, UploadState)> states = new List<(object, UploadState)>();
        private readonly List<double> progress = new List<double>();
        private readonly byte[] photo = new byte[100000];

        public ResumableUploadTests()
        {
            UserManagerTests.PageSignIn("alice", TestCloud.Password);
            new Random().NextBytes(photo);
            TestCloud.Run(() => uploads.OnUploadProgressChanged = (task, value) => progress.Add(value));
        }

        public void Dispose()
        {
            TestCloud.Run(() =>
            {
                uploads.OnUploadFileStateChanged = null;
                uploads.OnUploadProgressChanged = null;
            });
        }

        /// <summary>
        /// Runs the action on the UI thread and waits until an upload reports the state.
        /// </summary>
        private void Until(UploadState state, Action action)
        {
            TestCloud.Call<bool>(reply =>
            {
                uploads.OnUploadFileStateChanged = (task, changed) =>
                {
                    states.Add((task, changed));
                    if (changed == state)
                    {
                        reply(true);
                    }
                };
                action();
            });
        }

        private UploadObject Start(UploadState until)
        {
            UploadObject upload = null;
            Until(until, () =>
                upload = (UploadObject)uploads.UploadPhotoStream(new PhotoResult(TaskResult.OK) { ChosenPhoto = new MemoryStream(photo), OriginalFileName = "photo.jpg" }));
            return upload;
        }

        private CloudServer.Node Uploaded(UploadObject upload)
        {
            CloudServer.Node folder = TestCloud.Drive.Child(CloudServer.Drive.NewPhotos, FileSystemManager.CreateInstance().longliveUploadFolderName());
            return TestCloud.Drive.Child(folder.Id, upload.fileName);
        }

        [Fact]
        public void APhotoGoesThroughFolderUploadAndCommitAndTheListIsSaved()
        {
            UploadObject upload = Start(UploadState.UploadStateDone);

            Assert.Equal(new[] { (upload, UploadState.UploadStateUploading), (upload, UploadState.UploadStateDone) }, states.Select(s => ((UploadObject)s.Item1, s.Item2)));
            Assert.Equal(0.99, progress.Last());
            Assert.Equal(photo, Uploaded(upload).Data);

            UploadObject saved = uploads.reloadUploadList().Single(u => u.uploadFileId == upload.uploadFileId);
            Assert.Equal((upload.fileName, upload.fileSize, upload.fileDate), (saved.fileName, saved.fileSize, saved.fileDate));
        }

        [Fact]
        public void AfterPauseAndResumeTheUploadGoesOnFromTheSizeTheServerHas()
        {
            const int delivered = 30000;
            string serverUrl = Environment.GetEnvironmentVariable("CLOUD_API_URL");
            using (CuttingProxy network = new CuttingProxy(serverUrl) { CutAfter = delivered })
            {
                Environment.SetEnvironmentVariable("CLOUD_API_URL", network.Url);
                try
                {
                    UploadObject upload = Start(UploadState.UploadStateError);
                    network.CutAfter = -1;
                    progress.Clear();
                    // The line went down before the server had taken in all that reached it.
                    long size = 0;
                    for (int i = 0; i < 200 && size != delivered; i++)
                    {
                        Thread.Sleep(25);
                        size = TestCloud.Call<CARespUploadFileStatus>(reply =>
                            ((CATaskGetUploadFileStatus)CloudAPI.CreateInstance().getUploadFileStatus(upload.uploadFileId)).OnGetUploadFileStatusResponse += (status, e) => reply(status)).size;
                    }

                    Until(UploadState.UploadStateDone, () =>
                    {
                        uploads.PauseUpload(upload);
                        uploads.ResumeUpload(upload);
                    });

                    Assert.Equal(new[] { UploadState.UploadStateUploading, UploadState.UploadStateError, UploadState.UploadStatePause, UploadState.UploadStateDone },
                        states.Select(s => s.Item2));
                    Assert.Equal((object)upload, states.Last().Item1);
                    // The resumed request sent only what the server was missing.
                    Assert.Equal((double)(photo.Length - delivered) / photo.Length, progress.Last(), 6);
                    Assert.Equal(photo, Uploaded(upload).Data);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("CLOUD_API_URL", serverUrl);
                }
            }
        }
    }
}
