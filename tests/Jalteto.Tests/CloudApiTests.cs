using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using CloudAPI_Task;
using CloudServer;
using Xunit;

namespace Jalteto.Tests
{
    /// <summary>
    /// Each library job through CloudAPI, called on the UI thread as the app calls it, against the
    /// stand-in server.
    /// </summary>
    public class CloudApiTests
    {
        /// <summary>
        /// One CloudAPI object serves every test; its session lives in APIUtil's static fields,
        /// which some tests change.
        /// </summary>
        private static readonly CloudAPI api = CloudAPI.CreateInstance();

        /// <summary>
        /// Signing in again before each test undoes what earlier tests did to the session: the
        /// logout test ends it and another empties the session key.
        /// </summary>
        public CloudApiTests()
        {
            TestCloud.SignIn();
        }

        private static byte[] Bytes(int length)
        {
            // Repeatable contents: byte i is i × 7 cut to 8 bits, so index 40 gives 280 − 256 =
            // 24.
            return Enumerable.Range(0, length).Select(i => (byte)(i * 7)).ToArray();
        }

        private static Node NewFile(long parentId, string name, int length = 100)
        {
            byte[] data = Bytes(length);
            // The MD5 is passed as lowercase hex because Convert.ToHexString gives uppercase; the
            // listing test compares this stored value with what the server returns.
            return TestCloud.Drive.NewFile(parentId, name, data, Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant());
        }

        /// <summary>
        /// Makes the call against a server that answers its request with the one reply body given.
        /// </summary>
        private static T Answered<T>(string body, Action<Action<T>> start)
        {
            TcpListener listener = TestCloud.Silent();
            string serverUrl = Environment.GetEnvironmentVariable("CLOUD_API_URL");
            Environment.SetEnvironmentVariable("CLOUD_API_URL", TestCloud.UrlOf(listener));
            // Serves exactly one connection: it reads the request, answers with the fixed body,
            // then closes.
            System.Threading.Tasks.Task.Run(() =>
            {
                using (TcpClient connection = listener.AcceptTcpClient())
                {
                    StreamReader request = new StreamReader(connection.GetStream());
                    // Reads header lines up to the blank line that ends them; ReadLine giving null
                    // at end of stream also stops the loop. Any request body is never read.
                    while (!string.IsNullOrEmpty(request.ReadLine()))
                    {
                    }
                    // Content-Length is the body's UTF-8 byte count, not its character count, so
                    // bodies with non-ASCII text are still framed right.
                    byte[] reply = System.Text.Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nConnection: close\r\nContent-Length: "
                        + System.Text.Encoding.UTF8.GetByteCount(body) + "\r\n\r\n" + body);
                    connection.GetStream().Write(reply, 0, reply.Length);
                }
            });
            // The finally block runs even if Call throws, so a failed assertion here cannot leave
            // later tests talking to a stopped listener.
            try
            {
                return TestCloud.Call(start);
            }
            finally
            {
                Environment.SetEnvironmentVariable("CLOUD_API_URL", serverUrl);
                listener.Stop();
            }
        }

        /// <summary>
        /// Lists the first page, with up to 100 entries, and returns the folder id the response
        /// echoes, the list and the error, which is null on success.
        /// </summary>
        private static (long, CARespListFiles, Exception) ListFiles(long folderId)
        {
            CAReqListFile request = new CAReqListFile() { folderId = folderId, pageNum = 1, pageSize = 100 };
            return TestCloud.Call<(long, CARespListFiles, Exception)>(reply =>
                ((CATaskListFiles)api.listFiles(request)).OnListFilesResponse += (sender, id, listFiles, error) => reply((id, listFiles, error)));
        }

        [Fact]
        public void SignInKeepsTheSessionAndItsHeartbeatKeepsItAlive()
        {
            // Sign-in leaves the login name and a session key in APIUtil.
            Assert.Equal(TestCloud.Login, APIUtil.loginName);
            Assert.False(string.IsNullOrEmpty(APIUtil.sessionKey));
            // The client's heartbeat period is three quarters of the server's session lifetime: a
            // lifetime of 40 would give 30, so a beat always arrives before the session expires.
            Assert.Equal(TestCloud.KeepAlive * 3 / 4, APIUtil.keepAlive);

            // Idle for longer than the server keeps a session: only the heartbeat keeps it.
            Thread.Sleep(TimeSpan.FromSeconds(TestCloud.KeepAlive * 2));
            (CARespUserInfo info, Exception error) = TestCloud.Call<(CARespUserInfo, Exception)>(reply =>
                ((CATaskGetUserInfo)api.getUserInfo()).OnGetUserInfoResponse += (userInfo, e) => reply((userInfo, e)));

            // Without the heartbeat the idle session would have expired and this call would come
            // back with an error.
            Assert.Null(error);
            Assert.Equal(TestCloud.Login, info.loginName);
        }

        [Fact]
        public void SignOutEndsTheSessionOnTheServer()
        {
            // The logout task reports only a bool through OnLogoutSuccess.
            bool result = TestCloud.Call<bool>(reply => ((CATaskUserLogout)api.userLogout()).OnLogoutSuccess += r => reply(r));

            Assert.True(result);
            // The old session key, still held by APIUtil, is now refused by the server.
            Assert.Equal("APIErrorInvalidSessionKey", ListFiles(Drive.FilesRoot).Item3.Message);
        }

        [Fact]
        public void SignInIsRefusedForAWrongPasswordOrAnUnknownUser()
        {
            // Each case gives a different server error name: a known login with a wrong password,
            // and a login the server does not know.
            foreach ((string login, string password, string message) in new[]
            {
                (TestCloud.Login, "wrong", "APIErrorInvalidPassword"), ("nobody@mail.example", "x", "APIErrorNoSuchUser")
            })
            {
                (bool result, Exception error) = TestCloud.Call<(bool, Exception)>(reply =>
                    ((CATaskUserLogin)api.userLogin(login, password)).OnLoginSuccess += (r, e) => reply((r, e)));
                // A refused login reports false together with an exception that carries the
                // server's error name.
                Assert.False(result);
                Assert.Equal(message, error.Message);
            }
        }

        [Fact]
        public void RequestsWithoutASessionAreRefusedBeforeSendingAndBadSignaturesByTheServer()
        {
            // The secret is saved so that the next step can restore it. Signing with a wrong
            // secret lets the request go out, and the server rejects the signature.
            string secret = APIUtil.sessionSecret;
            APIUtil.sessionSecret = "not-the-secret";
            Assert.Equal("APIErrorInvalidSignature", ListFiles(Drive.FilesRoot).Item3.Message);

            APIUtil.sessionSecret = secret;
            // An empty session key is left in place; the next test's sign-in sets a new one.
            APIUtil.sessionKey = string.Empty;
            // The client's own description, not the server's: nothing was sent.
            Assert.Equal("InvalidSessionKey", ListFiles(Drive.FilesRoot).Item3.Message);
        }

        [Fact]
        public void ListingAFolderGivesItsFoldersAndFiles()
        {
            // The drive is shared across tests, so a Guid in the name keeps this folder apart from
            // earlier ones.
            Node folder = TestCloud.Drive.NewFolder(Drive.FilesRoot, "List " + Guid.NewGuid());
            Node sub = TestCloud.Drive.NewFolder(folder.Id, "Sub");
            Node file = NewFile(folder.Id, "notes.txt", 42);

            (long folderId, CARespListFiles list, Exception error) = ListFiles(folder.Id);

            Assert.Null(error);
            Assert.Equal(folder.Id, folderId);
            // lastRev matches the drive's latest revision, which has just been moved on by the
            // three nodes made above.
            Assert.Equal(TestCloud.Drive.LastRev, list.lastRev);
            // The folder and the file come back in this order, with the folder first and marked
            // isFile false.
            Assert.Equal(new[] { "Sub", "notes.txt" }, list.fileList.Select(f => f.fileName));
            Assert.False(list.fileList[0].isFile);
            Assert.Equal(sub.Id, list.fileList[0].fileId);
            Assert.True(list.fileList[1].isFile);
            // fileSize is the 42 bytes given to NewFile.
            Assert.Equal(42, list.fileList[1].fileSize);
            Assert.Equal(file.Md5, list.fileList[1].md5);

            // An id that names no node gives the server's not-found error.
            Assert.Equal("APIErrorFileNotFound", ListFiles(987654321).Item3.Message);
        }

        [Fact]
        public void ListingMediaFilesKeepsTheTypeAskedForAcrossSubFoldersWithIconsServed()
        {
            // The photo lies one level down in "Trip" while the mp3 sits at the top, so only a
            // recursive, image-only listing finds just the photo.
            Node folder = TestCloud.Drive.NewFolder(Drive.FilesRoot, "Media " + Guid.NewGuid());
            Node photo = NewFile(TestCloud.Drive.NewFolder(folder.Id, "Trip").Id, "beach.jpg", 300);
            NewFile(folder.Id, "song.mp3");
            // The icon flags are OR-ed: small and large are asked for, medium is not, which is why
            // iconMediumUrl comes back empty.
            CAReqListFile request = new CAReqListFile()
            {
                folderId = folder.Id, recursive = RecursiveFlag.Recursive_YES, fileType = FileType.FileType_File,
                iconOption = IconOption.IconOption_Small | IconOption.IconOption_Large, mediaType = MediaType.MediaType_Image,
                mediaAttr = GetMediaAttr.GetMediaAttr_YES, pageNum = 1, pageSize = 50
            };

            (CARespListMediaFiles list, Exception error) = TestCloud.Call<(CARespListMediaFiles, Exception)>(reply =>
                ((CATaskListMediaFiles)api.listMediaFiles(request)).OnMediaListFilesResponse += (sender, id, files, e) => reply((files, e)));

            Assert.Null(error);
            CARespFile listed = Assert.Single(list.fileList);
            Assert.Equal(photo.Id, listed.fileId);
            // With mediaAttr asked for, the photo carries a single attribute whose "value" is
            // "JPG".
            Assert.Equal("JPG", listed.mediaAttr.Single()["value"]);
            Assert.Empty(listed.iconMediumUrl);
            using (HttpClient client = new HttpClient())
            {
                Assert.Equal(photo.Data, client.GetByteArrayAsync(listed.iconLargeUrl).Result);
            }
        }

        [Fact]
        public void CreatingAFolderMakesItOnceUnderItsParent()
        {
            // The folder is asked for under the relative path "Outer", so the server makes "Outer"
            // under the root if needed and the new folder inside it.
            string name = "New " + Guid.NewGuid();
            Func<(CARespFile, long, Exception)> create = () => TestCloud.Call<(CARespFile, long, Exception)>(reply =>
                ((CATaskCreateFolder)api.createFolder(Drive.FilesRoot, "Outer", name)).OnCreateFolderResponse +=
                    (sender, relativePath, folder, parentId, error) => reply((folder, parentId, error)));

            (CARespFile created, long parentId, Exception error) = create();

            Assert.Null(error);
            // The reported parent id is the root that was asked for, not "Outer", as the next two
            // asserts show.
            Assert.Equal(Drive.FilesRoot, parentId);
            Node made = TestCloud.Drive.Nodes[created.fileId];
            Assert.Equal(name, made.Name);
            Assert.Equal("Outer", TestCloud.Drive.Nodes[made.ParentId].Name);
            // Asking again with the same name and path returns the existing folder's id instead of
            // making a second one.
            Assert.Equal(created.fileId, create().Item1.fileId);
        }

        [Fact]
        public void ResumableUploadSendsDataFromTheOffsetTheServerHasAndCommits()
        {
            // 20000 bytes lets the upload be split into a first part of 8192 bytes and a second of
            // 11808.
            byte[] data = Bytes(20000);
            CAReqUploadFile request = new CAReqUploadFile()
            {
                parentFolderId = Drive.FilesRoot, fileName = "upload-" + Guid.NewGuid() + ".bin", size = data.Length,
                md5 = Convert.ToHexString(MD5.HashData(data)), lastWrite = DateTime.Now, localPath = "upload.bin"
            };
            // fileDataExists 0 means the server has none of this data yet, so it must be sent.
            CARespUploadFile upload = TestCloud.Call<CARespUploadFile>(reply =>
                ((CATaskCreateUploadFile)api.createUploadFile(request)).OnCreateUploadFileResponse += u => reply(u));
            Assert.Equal(0, upload.fileDataExists);

            // A reply without a commit address: the address is made from the upload address.
            Assert.Equal("http://127.0.0.1:81/commitUploadFile.action", Answered<CARespUploadFile>(
                "<uploadFile><uploadFileId>7</uploadFileId><fileUploadUrl>http://127.0.0.1:81/upload</fileUploadUrl><fileDataExists>0</fileDataExists></uploadFile>",
                reply => ((CATaskCreateUploadFile)api.createUploadFile(request)).OnCreateUploadFileResponse += u => reply(u)).fileCommitUrl);

            // Sends stream from offset on: contentLength is what lies past the offset. The result
            // comes with the last progress size reported.
            Func<Stream, long, (bool, long)> send = (stream, offset) =>
            {
                long progress = 0;
                bool result = TestCloud.Call<bool>(reply =>
                {
                    // For the first send the stream holds 8192 bytes and offset is 0, so
                    // contentLength is 8192; for the second the full 20000-byte stream with offset
                    // 8192 gives 11808.
                    CATaskUploadFileData task = (CATaskUploadFileData)api.uploadFileData(new CAReqUploadFileData()
                    {
                        uploadFileId = upload.uploadFileId, startOffset = offset, contentLength = stream.Length - offset,
                        inputStream = stream, fileUploadUrl = upload.fileUploadUrl
                    });
                    // The caller attaches its handlers late, as UploadObject does, after the data has gone.
                    Thread.Sleep(300);
                    // Both handlers still fire although they are attached after the data has gone.
                    task.OnUploadFileProgressChanged += (sender, size) => progress = size;
                    task.OnUploadFileDataResponse += r => reply(r);
                });
                return (result, progress);
            };
            // Returns the byte count the server holds for this upload, which is where a resumed
            // upload starts.
            Func<long> status = () => TestCloud.Call<CARespUploadFileStatus>(reply =>
                ((CATaskGetUploadFileStatus)api.getUploadFileStatus(upload.uploadFileId)).OnGetUploadFileStatusResponse += (s, e) => reply(s)).size;

            // Progress is the size sent by this call, not a running total.
            Assert.Equal((true, 8192L), send(new MemoryStream(data, 0, 8192), 0));
            Assert.Equal(8192, status());
            // The second call reports 20000 − 8192 = 11808 bytes, and the server then holds all
            // 20000.
            Assert.Equal((true, (long)data.Length - 8192), send(new MemoryStream(data), 8192));
            Assert.Equal(data.Length, status());
            // The commit turns the uploaded data into a file under the requested name.
            CARespFile file = TestCloud.Call<CARespFile>(reply =>
                ((CATaskCommitUploadFile)api.commitUploadFile(upload)).OnCommitUploadFileResponse += f => reply(f));

            Assert.Equal(request.fileName, file.fileName);
            Assert.Equal(data, TestCloud.Drive.Nodes[file.fileId].Data);

            // The same data again is already stored: the server says so and a commit is enough.
            request.fileName = "again-" + request.fileName;
            // Only the name changes: the same size and MD5 let the server recognise data it
            // already stores.
            CARespUploadFile again = TestCloud.Call<CARespUploadFile>(reply =>
                ((CATaskCreateUploadFile)api.createUploadFile(request)).OnCreateUploadFileResponse += u => reply(u));
            // 1 means no data needs sending; the commit below is made without any uploadFileData
            // call.
            Assert.Equal(1, again.fileDataExists);
            Assert.Equal(data, TestCloud.Drive.Nodes[TestCloud.Call<CARespFile>(reply =>
                ((CATaskCommitUploadFile)api.commitUploadFile(again)).OnCommitUploadFileResponse += f => reply(f)).fileId].Data);
        }

        [Fact]
        public void DeletingRemovesAFileOrAFolderWithWhatItHolds()
        {
            Node file = NewFile(Drive.FilesRoot, "delete-" + Guid.NewGuid() + ".txt");
            Node folder = TestCloud.Drive.NewFolder(Drive.FilesRoot, "Delete " + Guid.NewGuid());
            Node inside = NewFile(folder.Id, "inside.txt");

            (long fileId, Exception fileError) = TestCloud.Call<(long, Exception)>(reply =>
                ((CATaskDeleteFile)api.deleteFile(file.Id)).OnDeleteFileResponse += (sender, id, error) => reply((id, error)));
            (long folderId, Exception folderError) = TestCloud.Call<(long, Exception)>(reply =>
                ((CATaskDeleteFolder)api.deleteFolder(folder.Id)).OnDeleteFolderResponse += (sender, id, error) => reply((id, error)));

            // Each delete echoes the id it was given and reports no error.
            Assert.Equal((file.Id, (Exception)null), (fileId, fileError));
            Assert.Equal((folder.Id, (Exception)null), (folderId, folderError));
            // Deleting the folder also removed the file inside it.
            Assert.False(TestCloud.Drive.Nodes.ContainsKey(file.Id) || TestCloud.Drive.Nodes.ContainsKey(inside.Id));
            // Deleting the root folder is refused, and the server reports it as not found.
            Assert.Equal("APIErrorFileNotFound", TestCloud.Call<Exception>(reply =>
                ((CATaskDeleteFolder)api.deleteFolder(Drive.FilesRoot)).OnDeleteFolderResponse += (sender, id, error) => reply(error)).Message);
        }

        [Fact]
        public void RenamingChangesTheNameUnlessItIsTaken()
        {
            Node folder = TestCloud.Drive.NewFolder(Drive.FilesRoot, "Rename " + Guid.NewGuid());
            Node file = NewFile(folder.Id, "a.txt");
            NewFile(folder.Id, "taken.txt");
            Node sub = TestCloud.Drive.NewFolder(folder.Id, "Old");

            (CARespFile renamed, Exception error) = TestCloud.Call<(CARespFile, Exception)>(reply =>
                ((CATaskRenameFile)api.renameFile(file.Id, "b.txt")).OnRenameFileResponse += (sender, f, id, e) => reply((f, e)));
            (CARespFile renamedFolder, long folderId) = TestCloud.Call<(CARespFile, long)>(reply =>
                ((CATaskRenameFolder)api.renameFolder(sub.Id, "New")).OnRenameFolderResponse += (sender, f, id, e) => reply((f, id)));
            // This runs after a.txt has become b.txt, and asks for the name of the other file in
            // the same folder.
            Exception taken = TestCloud.Call<Exception>(reply =>
                ((CATaskRenameFile)api.renameFile(file.Id, "taken.txt")).OnRenameFileResponse += (sender, f, id, e) => reply(e));

            Assert.Null(error);
            // A rename keeps the content, so the MD5 is unchanged.
            Assert.Equal(("b.txt", file.Md5), (renamed.fileName, renamed.md5));
            Assert.Equal(("New", sub.Id), (renamedFolder.fileName, folderId));
            Assert.Equal("APIErrorFileAlreadyExists", taken.Message);
            // The Node held by the test is the drive's live object, so it shows the server's
            // rename directly; the refused rename left it unchanged.
            Assert.Equal("b.txt", file.Name);
        }

        [Fact]
        public void MovingPutsAFileOrFolderInAnotherFolder()
        {
            Node from = TestCloud.Drive.NewFolder(Drive.FilesRoot, "From " + Guid.NewGuid());
            Node to = TestCloud.Drive.NewFolder(Drive.FilesRoot, "To " + Guid.NewGuid());
            Node file = NewFile(from.Id, "moved.txt");
            Node folder = TestCloud.Drive.NewFolder(from.Id, "Moved");

            (CARespFile moved, long destination) = TestCloud.Call<(CARespFile, long)>(reply =>
                ((CATaskMoveFile)api.moveFile(file.Id, to.Id, string.Empty)).OnMoveFileResponse += (sender, f, id, dest, e) => reply((f, dest)));
            // A null error means the folder move succeeded.
            Exception movedFolder = TestCloud.Call<Exception>(reply =>
                ((CATaskMoveFolder)api.moveFolder(folder.Id, to.Id, string.Empty)).OnMoveFolderResponse += (sender, f, id, dest, e) => reply(e));
            // By now folder sits inside to, so this asks to put to under its own child, which the
            // server refuses.
            Exception intoItself = TestCloud.Call<Exception>(reply =>
                ((CATaskMoveFolder)api.moveFolder(to.Id, folder.Id, string.Empty)).OnMoveFolderResponse += (sender, f, id, dest, e) => reply(e));
            // The destination is the file itself, which is not a folder.
            Exception intoAFile = TestCloud.Call<Exception>(reply =>
                ((CATaskMoveFile)api.moveFile(file.Id, file.Id, string.Empty)).OnMoveFileResponse += (sender, f, id, dest, e) => reply(e));

            Assert.Equal(("moved.txt", file.Md5, to.Id), (moved.fileName, moved.md5, destination));
            Assert.Null(movedFolder);
            // Both moves show on the drive's live nodes.
            Assert.Equal(to.Id, file.ParentId);
            Assert.Equal(to.Id, folder.ParentId);
            Assert.Equal("APIErrorInvalidArgument", intoItself.Message);
            Assert.Equal("APIErrorParentNotFolder", intoAFile.Message);
        }

        [Fact]
        public void CopyingAFileLeavesTheOriginal()
        {
            Node file = NewFile(Drive.FilesRoot, "copy-" + Guid.NewGuid() + ".txt");
            Node to = TestCloud.Drive.NewFolder(Drive.FilesRoot, "Copies " + Guid.NewGuid());

            (CARespFile copied, long fileId, long destination) = TestCloud.Call<(CARespFile, long, long)>(reply =>
                ((CATaskCopyFile)api.copyFile(file.Id, to.Id, string.Empty)).OnCopyFileResponse += (f, id, dest) => reply((f, id, dest)));
            // The same copy again is handed a null file, because the name is already taken in the
            // destination folder.
            CARespFile again = TestCloud.Call<CARespFile>(reply =>
                ((CATaskCopyFile)api.copyFile(file.Id, to.Id, string.Empty)).OnCopyFileResponse += (f, id, dest) => reply(f));

            Assert.Equal((file.Id, to.Id), (fileId, destination));
            // The copy is a new node with the original's bytes.
            Assert.NotEqual(file.Id, copied.fileId);
            Assert.Equal(file.Data, TestCloud.Drive.Nodes[copied.fileId].Data);
            Assert.Equal(Drive.FilesRoot, file.ParentId);
            // A second copy would take a name already in the folder.
            Assert.Null(again);
        }

        [Fact]
        public void SharingAFileReachesEveryMobileAndEmail()
        {
            Node file = NewFile(Drive.FilesRoot, "share-" + Guid.NewGuid() + ".txt");

            (long fileId, Exception error) = TestCloud.Call<(long, Exception)>(reply =>
                ((CATaskShareFile)api.shareFile(file.Id, new List<string> { "13800000000", "13900000000" }, new List<string> { "b@mail.example" }))
                    .OnShareFileResponse += (sender, id, e) => reply((id, e)));
            // Sharing with no mobiles and no emails is refused.
            Exception nobody = TestCloud.Call<Exception>(reply =>
                ((CATaskShareFile)api.shareFile(file.Id, null, null)).OnShareFileResponse += (sender, id, e) => reply(e));

            Assert.Equal((file.Id, (Exception)null), (fileId, error));
            // The drive records one share per recipient, as "name -> recipient", with the mobiles
            // in the order given and then the email.
            Assert.Equal(new[] { "13800000000", "13900000000", "b@mail.example" }.Select(r => file.Name + " -> " + r),
                TestCloud.Drive.Shares.Where(s => s.StartsWith(file.Name)));
            Assert.Equal("APIErrorInvalidArgument", nobody.Message);
        }

        [Fact]
        public void UserInfoGivesTheSpaceLeft()
        {
            // A 1000-byte file makes sure the stored byte count is above zero, so available is
            // below capacity.
            NewFile(Drive.FilesRoot, "space-" + Guid.NewGuid() + ".txt", 1000);

            CARespUserInfo info = TestCloud.Call<CARespUserInfo>(reply =>
                ((CATaskGetUserInfo)api.getUserInfo()).OnGetUserInfoResponse += (userInfo, e) => reply(userInfo));

            Assert.Equal(CloudApiServer.Capacity, info.capacity);
            // Available space is the capacity minus every byte the drive currently stores.
            Assert.Equal(CloudApiServer.Capacity - TestCloud.Drive.StoredBytes, info.available);
            Assert.Equal(CloudApiServer.MaxFilesize, info.maxFilesize);

            // A reply that is not XML is handed on as the error.
            Assert.IsAssignableFrom<System.Xml.XmlException>(Answered<Exception>("<userInfo><capacity>",
                reply => ((CATaskGetUserInfo)api.getUserInfo()).OnGetUserInfoResponse += (userInfo, e) => reply(e)));
        }

        [Fact]
        public void DataflowIsReportedOnDemandAndByTheTimer()
        {
            // The drive's counters build up across tests, so only the increase is checked.
            long uploaded = TestCloud.Drive.UploadDataflow;
            (bool result, Exception error) = TestCloud.Call<(bool, Exception)>(reply =>
                ((CATaskDataflowReport)api.dataflowReport(0, 0, 1234, 56)).OnDataflowReport += (r, e) => reply((r, e)));
            Assert.Equal((true, (Exception)null), (result, error));
            // The third argument, 1234, is what gets added to the server's upload dataflow.
            Assert.Equal(uploaded + 1234, TestCloud.Drive.UploadDataflow);

            // The timer report is checked only by a change in the download counter; 56 from the
            // report above is already counted in this starting value.
            long downloaded = TestCloud.Drive.DownloadDataflow;
            // The report timer is started and cancelled on the UI thread, as the app does.
            TestCloud.Run(() => api.StartReport(0.2));
            // Polls every 25 ms for up to 200 rounds, about 5 s, and stops as soon as the timer
            // has reported.
            for (int i = 0; i < 200 && TestCloud.Drive.DownloadDataflow == downloaded; i++)
            {
                Thread.Sleep(25);
            }
            TestCloud.Run(() => api.CancelReport());
            Assert.True(TestCloud.Drive.DownloadDataflow > downloaded);
        }

        [Fact]
        public void ACancelledTaskNeverAnswers()
        {
            // The listener accepts the request but answers only when the test decides, which
            // leaves a window in which to cancel.
            TcpListener silent = TestCloud.Silent();
            string serverUrl = Environment.GetEnvironmentVariable("CLOUD_API_URL");
            Environment.SetEnvironmentVariable("CLOUD_API_URL", TestCloud.UrlOf(silent));
            try
            {
                bool answered = false;
                // The task is created in one UI-thread action and its handler attached in another,
                // so the task object is kept outside both.
                object task = null;
                TestCloud.Run(() => task = api.getUserInfo());
                TestCloud.Run(() => ((CATaskGetUserInfo)task).OnGetUserInfoResponse += (info, e) => answered = true);
                // Once the connection is accepted, the request has been sent, so the cancel below
                // hits a job that is already in flight.
                using (TcpClient connection = silent.AcceptTcpClient())
                {
                    TestCloud.Run(() => api.cancelTask(task));
                    // The answer comes after the cancel, and no one takes it.
                    byte[] reply = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nContent-Length: 33\r\n\r\n<userInfo><capacity/></userInfo>\n");
                    // The client may already have closed the connection on cancel, in which case
                    // the write throws IOException; no answer should arrive either way.
                    try
                    {
                        connection.GetStream().Write(reply, 0, reply.Length);
                    }
                    catch (IOException)
                    {
                    }
                    // Gives the client time to read the reply and queue a handler call, if it were
                    // going to.
                    Thread.Sleep(500);
                }
                // An empty action queued on the UI thread; the dispatcher runs delegates in order,
                // so a handler call queued by the reply would already have run.
                TestCloud.Run(() => { });
                Assert.False(answered);
            }
            finally
            {
                Environment.SetEnvironmentVariable("CLOUD_API_URL", serverUrl);
                silent.Stop();
            }
        }
    }
}
