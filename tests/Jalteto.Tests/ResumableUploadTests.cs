/*
 * Drives UploadManager's resumable photo upload as alice, recording every state change as a (task,
 * state) pair and every progress value. Until sets the state handler and runs the action in one
 * TestCloud.Call, returning once the wanted state has been reported the given number of times.
 * Start uses it to add the 100,000-byte random photo. Through points CLOUD_API_URL at a
 * CuttingProxy and restores it afterwards, which lets tests cut a PUT after a set number of body
 * bytes or act as a PUT begins. Uploaded looks the photo up in the upload folder under NewPhotos.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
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
        /// <summary>
        /// Shared across tests, so Dispose clears both handlers.
        /// </summary>
        private static readonly UploadManager uploads = UploadManager.CreateInstance();
        /// <summary>
        /// The task comes as an object because the handler hands it over that way. States are
        /// compared by position in the tests.
        /// </summary>
        private readonly List<(object, UploadState)> states = new List<(object, UploadState)>();
        private readonly List<double> progress = new List<double>();
        /// <summary>
        /// A new random photo for each test instance.
        /// </summary>
        private readonly byte[] photo = Photo();

        public ResumableUploadTests()
        {
            UserManagerTests.PageSignIn("alice", TestCloud.Password);
            // Every progress value of every upload is collected, in order.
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

        private static byte[] Photo()
        {
            byte[] data = new byte[100000];
            new Random().NextBytes(data);
            return data;
        }

        /// <summary>
        /// Runs the action on the UI thread and waits until uploads have reported the state that
        /// many times.
        /// </summary>
        private void Until(UploadState state, Action action, int times = 1)
        {
            TestCloud.Call<bool>(reply =>
            {
                // The handler is set before the action runs, so early changes are counted. Every
                // change is recorded, but only the wanted state counts down. For example, with
                // times 2 and Done, the reply comes at the second Done.
                uploads.OnUploadFileStateChanged = (task, changed) =>
                {
                    states.Add((task, changed));
                    if (changed == state && --times == 0)
                    {
                        reply(true);
                    }
                };
                action();
            });
        }

        private object Upload(byte[] data)
        {
            // Every photo has the same original name, so upload names differ only by the time they
            // are made.
            return uploads.UploadPhotoStream(new PhotoResult(TaskResult.OK) { ChosenPhoto = new MemoryStream(data), OriginalFileName = "photo.jpg" });
        }

        private UploadObject Start(UploadState until)
        {
            UploadObject upload = null;
            Until(until, () => upload = (UploadObject)Upload(photo));
            return upload;
        }

        /// <summary>
        /// Runs the test with the app's requests going through a network between it and the server.
        /// </summary>
        private static void Through(Action<CuttingProxy> test)
        {
            string serverUrl = Environment.GetEnvironmentVariable("CLOUD_API_URL");
            // Disposing the proxy stops it and closes the server connections it left waiting.
            using (CuttingProxy network = new CuttingProxy(serverUrl))
            {
                // The app's later requests go through the proxy until the URL is restored.
                Environment.SetEnvironmentVariable("CLOUD_API_URL", network.Url);
                try
                {
                    test(network);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("CLOUD_API_URL", serverUrl);
                }
            }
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

            // Exactly two reports are expected: uploading, then done.
            Assert.Equal(new[] { (upload, UploadState.UploadStateUploading), (upload, UploadState.UploadStateDone) }, states.Select(s => ((UploadObject)s.Item1, s.Item2)));
            // The last progress reported is 0.99, not 1.
            Assert.Equal(0.99, progress.Last());
            Assert.Equal(photo, Uploaded(upload).Data);

            UploadObject saved = null;
            // The reloaded copy is matched by id against the saved list.
            TestCloud.Run(() => saved = uploads.reloadUploadList().Single(u => u.uploadFileId == upload.uploadFileId));
            Assert.Equal((upload.fileName, upload.fileSize, upload.fileDate), (saved.fileName, saved.fileSize, saved.fileDate));

            // A photo added while another uploads waits for it.
            states.Clear();
            object second = null;
            Until(UploadState.UploadStateDone, () =>
            {
                Upload(photo);
                // Apart by a few milliseconds, as photos the user takes are: names come from the time.
                Thread.Sleep(3);
                second = Upload(Photo());
            }, 2);
            // The first photo uploads, the second waits, the first finishes, then the second
            // uploads and finishes.
            Assert.Equal(new[] { UploadState.UploadStateUploading, UploadState.UploadStateWaiting, UploadState.UploadStateDone,
                UploadState.UploadStateUploading, UploadState.UploadStateDone }, states.Select(s => s.Item2));
            // The fourth report is the second photo starting.
            Assert.Equal(second, states[3].Item1);
        }

        [Fact]
        public void AResumedUploadStopsWhenTheServerIsOutOfReachOrItsPhotoIsGone()
        {
            Through(network =>
            {
                // The proxy drops the PUT after 30,000 body bytes, and the upload ends in an
                // error.
                network.CutAfter = 30000;
                UploadObject upload = Start(UploadState.UploadStateError);
                // Set back so later requests pass through whole.
                network.CutAfter = -1;

                TcpListener closed = TestCloud.Silent();
                Environment.SetEnvironmentVariable("CLOUD_API_URL", TestCloud.UrlOf(closed));
                closed.Stop();
                // Resuming against the refusing port ends in an error.
                Until(UploadState.UploadStateError, () => uploads.ResumeUpload(upload));
                Environment.SetEnvironmentVariable("CLOUD_API_URL", network.Url);

                // Reloaded, it reports to the manager, and without its photo it stops.
                UploadObject reloaded = null;
                TestCloud.Run(() => reloaded = uploads.reloadUploadList().Single(u => u.uploadFileId == upload.uploadFileId));

                // Resumed after the reload, the upload has no photo to send and reports an error.
                Until(UploadState.UploadStateError, () => uploads.ResumeUpload(reloaded));
                Assert.Equal(UploadState.UploadStateError, reloaded.state);
            });
        }

        [Fact]
        public void AnUploadRemovedMidTransferDoesNotLand()
        {
            Through(network =>
            {
                // Runs as the PUT passes through the proxy and before it reaches the server. It
                // removes the upload that has just started.
                network.OnPut = () => TestCloud.Run(() => uploads.RemoveUpload(uploads.uploadObjectList.Last()));
                // The stopped transfer reports its error once removed.
                UploadObject upload = Start(UploadState.UploadStateError);

                Assert.DoesNotContain(upload, uploads.uploadObjectList);
                Assert.Null(Uploaded(upload));
            });
        }

        [Fact]
        public void AfterPauseAndResumeTheUploadGoesOnFromTheSizeTheServerHas()
        {
            object finished = null;
            // A first upload is finished before the cut, so the test can check that it is not the
            // one that waits later.
            Until(UploadState.UploadStateDone, () => finished = Upload(Photo()));
            states.Clear();
            const int delivered = 30000;
            Through(network =>
            {
                network.CutAfter = delivered;
                UploadObject upload = Start(UploadState.UploadStateError);
                network.CutAfter = -1;
                progress.Clear();
                // The line went down before the server had taken in all that reached it.
                long size = 0;
                // Polls the server's size, 25 ms apart, for up to 5 seconds until it reaches
                // 30,000.
                for (int i = 0; i < 200 && size != delivered; i++)
                {
                    Thread.Sleep(25);
                    size = TestCloud.Call<CARespUploadFileStatus>(reply =>
                        ((CATaskGetUploadFileStatus)CloudAPI.CreateInstance().getUploadFileStatus(upload.uploadFileId)).OnGetUploadFileStatusResponse += (status, e) => reply(status)).size;
                }

                // Resumed while another runs, the paused upload, not the finished one, waits
                // and starts when the other is done.
                object other = null;
                Until(UploadState.UploadStateDone, () =>
                {
                    other = Upload(Photo());
                    uploads.PauseUpload(upload);
                    // The other upload is added, this one is paused, and then the current task is
                    // resumed, so it waits behind the other.
                    uploads.ResumeCurrrentTask();
                }, 2);

                // The expected order is: this upload starts and fails at the cut, the other
                // starts, this one pauses and then waits, the other finishes, and this one
                // finishes.
                Assert.Equal(new[] { UploadState.UploadStateUploading, UploadState.UploadStateError, UploadState.UploadStateUploading, UploadState.UploadStatePause,
                    UploadState.UploadStateWaiting, UploadState.UploadStateDone, UploadState.UploadStateDone }, states.Select(s => s.Item2));
                Assert.Equal(other, states[5].Item1);
                Assert.Equal(UploadState.UploadStateDone, ((UploadObject)finished).state);
                Assert.Equal((object)upload, states.Last().Item1);
                // The resumed request sent only what the server was missing.
                Assert.Equal((double)(photo.Length - delivered) / photo.Length, progress.Last(), 6);
                Assert.Equal(photo, Uploaded(upload).Data);
            });
        }
    }
}
