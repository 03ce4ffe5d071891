/*
 * Exercises background photo uploads to the test drive as alice. Each test writes a 50,000-byte
 * random file, and UploadPhotoStream or UploadPictureStream queue photos on the shared
 * UploadPhotoManager. The finish handler set in the constructor adds each finished photo's name to
 * finished, and WaitFor polls that list or the items' states. Tests that need an unreachable or
 * silent server point CLOUD_API_URL somewhere else for a stretch and then put it back. The
 * constructor and Dispose both clear the upload list, so each test starts with an empty queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using CloudAPI_Task;
using LateStart;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Jalteto.Tests
{
    /// <summary>
    /// Photos uploaded in the background through PickImageUpload and UploadPhotoManager, as the
    /// home page and the file browser start them, against the stand-in server.
    /// </summary>
    public class PhotoUploadTests : IDisposable
    {
        /// <summary>
        /// Shared across tests, so its handlers, requests and list are reset around each test.
        /// </summary>
        private static readonly UploadPhotoManager photos = UploadPhotoManager.CreateInstance();
        /// <summary>
        /// Names of the photos whose finish was reported, in the order they arrived. Failed uploads
        /// are reported here too, as the error test shows.
        /// </summary>
        private readonly List<string> finished = new List<string>();
        /// <summary>
        /// Kept one level above the storage root, outside the app's store, so the store checks
        /// below only see the app's own cached copy.
        /// </summary>
        private readonly string photoFile = Path.Combine(TestEnvironment.StorageRoot, "..", "photo-" + Guid.NewGuid() + ".jpg");

        public PhotoUploadTests()
        {
            UserManagerTests.PageSignIn("alice", TestCloud.Password);
            byte[] photo = new byte[50000];
            new Random().NextBytes(photo);
            File.WriteAllBytes(photoFile, photo);
            TestCloud.Run(() =>
            {
                // Stale entries are cleared before the finish handler goes on, so only this test's
                // photos are counted.
                photos.ClearUploadList();
                photos.OnUploadPhotoFinish = sender => finished.Add(((UploadPhotoObject)sender).fileName);
            });
        }

        public void Dispose()
        {
            TestCloud.Run(() =>
            {
                // The handlers are removed before the transfers and the list are cleared, so a
                // late report cannot reach this test's lists.
                photos.OnUploadPhotoFinish = null;
                photos.OnUploadPhotoProgress = null;
                photos.clearRequest();
                photos.ClearUploadList();
            });
            File.Delete(photoFile);
            // Undoes the chosen photo that the camera test sets.
            Environment.SetEnvironmentVariable("PHONE_CHOSEN_PHOTO", null);
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls up to 400 times, 25 ms apart, for about 10 seconds. The last check runs once
            // more, so a timeout fails with the message.
            for (int i = 0; i < 400 && !condition(); i++)
            {
                Thread.Sleep(25);
            }
            Assert.True(condition(), "the uploads did not settle in time");
        }

        private PhotoResult Photo(int number)
        {
            // Apart by a few milliseconds, as photos the user takes are: names come from the time.
            Thread.Sleep(3);
            // Adds the photo's number as one extra byte, so the photos in a batch differ. For
            // example, photo 0 is 50,001 bytes ending in 0.
            byte[] data = File.ReadAllBytes(photoFile).Append((byte)number).ToArray();
            return new PhotoResult(TaskResult.OK) { ChosenPhoto = new MemoryStream(data), OriginalFileName = photoFile };
        }

        /// <summary>
        /// Adds the photos at once and gives their states and the running transfers just after.
        /// </summary>
        private List<UploadPhotoObject> AddPhotos(int count, out UploadState[] states, out int running)
        {
            // The states and the request count are read in the same call as the adds, so they show
            // the queue just after them.
            List<UploadPhotoObject> added = new List<UploadPhotoObject>();
            (states, running) = TestCloud.Call<(UploadState[], int)>(reply =>
            {
                for (int i = 0; i < count; i++)
                {
                    added.Add((UploadPhotoObject)photos.UploadPhotoStream(Photo(i)));
                }
                reply((added.Select(p => p.state).ToArray(), photos.RequestsCount()));
            });
            return added;
        }

        [Fact]
        public void CameraAndLibraryPhotosAreUploadedToThePhotoFolderInTheBackground()
        {
            // The folder id is filled in later, so the test waits for it to become positive.
            TestCloud.Run(() => photos.createPhotoFolder());
            WaitFor(() => photos.parentFolderId > 0);
            Assert.Equal(photos.parentFolderId, photos.getPhotFolderId());
            CloudServer.Node photoFolder = TestCloud.Drive.Nodes[photos.parentFolderId];
            // The folder sits under NewPhotos and has the name that longliveUploadFolderName
            // gives.
            Assert.Equal(CloudServer.Drive.NewPhotos, photoFolder.ParentId);
            Assert.Equal(FileSystemManager.CreateInstance().longliveUploadFolderName(), photoFolder.Name);

            double progress = 0;
            // Keeps the last progress value reported. After the finish it is expected to be 1.0.
            TestCloud.Run(() => photos.OnUploadPhotoProgress = sender => progress = ((UploadPhotoObject)sender).current);
            // The camera call below takes its photo from the file this variable names, which is
            // why the bytes on the server equal the file's.
            Environment.SetEnvironmentVariable("PHONE_CHOSEN_PHOTO", photoFile);
            long sent = 0;
            TestCloud.Run(() =>
            {
                // The counter is read in the same call that starts the upload, so the difference
                // afterwards is this photo alone: 50,000 bytes.
                sent = APIUtil.uploadDataflow;
                PickImageUpload.CreateInstance().takeMediaFromCamera(0);
            });
            WaitFor(() => finished.Count == 1);
            // The photo's bytes are counted once, however often progress is reported.
            Assert.Equal(sent + new FileInfo(photoFile).Length, TestCloud.Call<long>(reply => reply(APIUtil.uploadDataflow)));

            // Single works because the constructor emptied the list.
            UploadPhotoObject photo = photos.uploadObjectList.Single();
            Assert.Equal(UploadState.UploadStateDone, photo.state);
            Assert.Equal(1.0, progress);
            Assert.Equal(File.ReadAllBytes(photoFile), TestCloud.Drive.Child(photoFolder.Id, photo.fileName).Data);
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // After a successful upload, the cached copy in the app's store is gone.
                Assert.False(store.FileExists(photo.saveFilePath));
            }

            // The file browser's pick from the library: one picture at a time.
            (bool first, bool second) = TestCloud.Call<(bool, bool)>(reply => reply((
                PickImageUpload.CreateInstance().takeMediaFromPhotoLibrary(), PickImageUpload.CreateInstance().takeMediaFromPhotoLibrary())));
            // A second pick while the first is still pending returns false and adds nothing.
            Assert.Equal((true, false), (first, second));
            WaitFor(() => finished.Count == 2);
            // Two nodes carry the file's bytes: the camera photo and the library photo.
            Assert.Equal(2, TestCloud.Drive.Children(photoFolder.Id).Count(n => n.Data.SequenceEqual(File.ReadAllBytes(photoFile))));
        }

        [Fact]
        public void ALibraryPictureIsUploadedTheSameWay()
        {
            UploadPhotoObject photo = null;
            TestCloud.Run(() => photo = (UploadPhotoObject)photos.UploadPictureStream(new Picture(photoFile)));
            WaitFor(() => finished.Count == 1);

            Assert.Equal(UploadState.UploadStateDone, photo.state);
            // fileURL holds only the name of the picture's file, not its path.
            Assert.Equal(Path.GetFileName(photoFile), photo.fileURL);
            Assert.Equal(File.ReadAllBytes(photoFile), TestCloud.Drive.Child(photos.parentFolderId, photo.fileName).Data);
        }

        [Fact]
        public void NoMoreThanFiveRunAtOnceAndWaitingOnesStartWhenOneEnds()
        {
            List<UploadPhotoObject> added = AddPhotos(6, out UploadState[] states, out int running);

            // Only the first five start at once. The sixth waits, and five requests are running.
            Assert.Equal(Enumerable.Repeat(UploadState.UploadStateUploading, 5).Append(UploadState.UploadStateWaiting), states);
            Assert.Equal(5, running);
            WaitFor(() => finished.Count == 6);
            Assert.All(added, p => Assert.Equal(UploadState.UploadStateDone, p.state));
            Assert.All(added, p => Assert.NotNull(TestCloud.Drive.Child(photos.parentFolderId, p.fileName)));

            // With no page listening for the finish, the queue still settles and moves on.
            TestCloud.Run(() => photos.OnUploadPhotoFinish = null);
            // With no handler set, finished stays at 6, so the wait watches the items' states
            // instead.
            added = AddPhotos(6, out states, out running);
            WaitFor(() => added.All(p => p.state == UploadState.UploadStateDone));
        }

        [Fact]
        public void AFailedTransferEndsInErrorAndDropsTheCachedCopy()
        {
            // Stopping the listener after taking its URL leaves a port that refuses connections.
            TcpListener closed = TestCloud.Silent();
            string serverUrl = Environment.GetEnvironmentVariable("CLOUD_API_URL");
            Environment.SetEnvironmentVariable("CLOUD_API_URL", TestCloud.UrlOf(closed));
            closed.Stop();
            try
            {
                UploadPhotoObject photo = AddPhotos(1, out UploadState[] states, out int running).Single();
                // The failed upload still reports its finish, which is what the wait counts.
                WaitFor(() => finished.Count == 1);

                Assert.Equal(UploadState.UploadStateError, photo.state);
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // The cached copy is removed when the upload fails, too.
                    Assert.False(store.FileExists(photo.saveFilePath));
                }
            }
            finally
            {
                // The URL is restored in finally, so later tests reach the server even if this one
                // fails.
                Environment.SetEnvironmentVariable("CLOUD_API_URL", serverUrl);
            }
        }

        [Fact]
        public void AReloadedQueueIsSettledRestartedAndCanLoseAnItem()
        {
            // Uploads that never finish: the server takes them and says nothing.
            TcpListener silent = TestCloud.Silent();
            string serverUrl = Environment.GetEnvironmentVariable("CLOUD_API_URL");
            // The URL points at the silent listener only while the photos are added. Five of them
            // start there, and the sixth waits.
            Environment.SetEnvironmentVariable("CLOUD_API_URL", TestCloud.UrlOf(silent));
            List<UploadPhotoObject> added = AddPhotos(6, out UploadState[] states, out int running);
            Environment.SetEnvironmentVariable("CLOUD_API_URL", serverUrl);

            // A new start of the app: its earlier transfers are gone, one of them having left the
            // server's reply behind.
            TestCloud.Run(() =>
            {
                photos.clearRequest();
                photos.ClearUploadList();
            });
            // Stopped after the clear, once nothing more is expected from it.
            silent.Stop();
            // The reply is stored under the info directory, named by the first photo's md5 with
            // .xml.
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamWriter reply = new StreamWriter(store.OpenFile(UploadPhotoManager.UploadPhotoInfoDirectory() + added[0].fileMD5 + ".xml", FileMode.Create)))
            {
                reply.Write("<file/>");
            }
            List<UploadPhotoObject> reloaded = null;
            TestCloud.Run(() =>
            {
                // ChangeUploadingState settles the states of the reloaded items.
                reloaded = photos.reloadUploadList();
                photos.ChangeUploadingState(reloaded);
            });

            Assert.Equal(added.Select(p => p.uploadFileId), reloaded.Select(p => p.uploadFileId));
            // The first photo is done because its reply was found. The other four that had been
            // uploading become errors, and the one that was waiting stays waiting.
            Assert.Equal(new[] { UploadState.UploadStateDone, UploadState.UploadStateError, UploadState.UploadStateError,
                UploadState.UploadStateError, UploadState.UploadStateError, UploadState.UploadStateWaiting }, reloaded.Select(p => p.state));

            // Only the waiting photo is restarted, so exactly one finish is expected.
            TestCloud.Run(() => photos.ReStartUploadPhoto());
            WaitFor(() => finished.Count == 1);
            Assert.Equal(UploadState.UploadStateDone, reloaded[5].state);
            Assert.NotNull(TestCloud.Drive.Child(photos.parentFolderId, reloaded[5].fileName));

            UploadPhotoObject removed = reloaded[1];
            // Removal by id drops the item from the list and from the saved list, which now
            // reloads with five items.
            TestCloud.Run(() => photos.RemoveUploadObjectById(removed.uploadFileId));
            Assert.DoesNotContain(removed, photos.uploadObjectList);
            Assert.Equal(5, photos.reloadUploadList().Count);
        }
    }
}
