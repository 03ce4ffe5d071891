/*
 * Drives the file browser's operations against the test drive, as the page calls them. Each test
 * signs in as alice and works inside a fresh folder under the files root, so its listings hold
 * only what it made. Results arrive through the manager's notification callbacks: TestCloud.Call
 * runs the setup and returns the value handed to reply, and Browse shows the pattern by setting
 * the handler first and then starting loadFolder. The manager is one instance shared by all tests,
 * so Dispose clears every handler a test may have set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CloudAPI_Task;
using CloudServer;
using Xunit;

namespace Jalteto.Tests
{
    /// <summary>
    /// The file browser's jobs through FileSystemManager and its notifications, as the page calls
    /// them.
    /// </summary>
    public class FileSystemManagerTests : IDisposable
    {
        /// <summary>
        /// Shared by every test in the class, so a handler set by one test stays in place until
        /// Dispose clears it.
        /// </summary>
        private static readonly FileSystemManager manager = FileSystemManager.CreateInstance();
        /// <summary>
        /// Made again for each test and named with a new Guid, so tests never see each other's
        /// files.
        /// </summary>
        private readonly Node folder;

        public FileSystemManagerTests()
        {
            UserManagerTests.PageSignIn("alice", TestCloud.Password);
            folder = TestCloud.Drive.NewFolder(Drive.FilesRoot, "Browse " + Guid.NewGuid());
        }

        public void Dispose()
        {
            // Clearing the handlers keeps a late notification from a finished test away from the
            // next test's reply.
            TestCloud.Run(() =>
            {
                manager.OnFolderDidChangeNotification = null;
                manager.OnAddFileNotification = null;
                manager.OnRemoveFileNotification = null;
                manager.OnRenameFileNotification = null;
            });
        }

        private static Node NewFile(long parentId, string name)
        {
            // Every file gets the same three bytes and hash, so only its name and parent tell it
            // apart.
            return TestCloud.Drive.NewFile(parentId, name, new byte[] { 1, 2, 3 }, "5289df737df57326fcdd22597afb1fac");
        }

        /// <summary>
        /// The page's refreshFileList, answered by OnFolderDidChangeNotification.
        /// </summary>
        private static IList<CARespFile> Browse(long folderId)
        {
            (long id, SystemFolderId systemFolderId, IList<CARespFile> files) = TestCloud.Call<(long, SystemFolderId, IList<CARespFile>)>(reply =>
            {
                // The handler is set before loadFolder starts, so a notification raised at once is
                // not missed.
                manager.OnFolderDidChangeNotification = (id, sfid, files) => reply((id, sfid, files));
                manager.loadFolder(folderId, SystemFolderId.SystemFolderId_Files, false);
            });
            // Checks that the reply is for the requested folder in the files system folder, and
            // not for some other load.
            Assert.Equal((folderId, SystemFolderId.SystemFolderId_Files), (id, systemFolderId));
            return files;
        }

        [Fact]
        public void BrowsingAFolderFillsTheViewModelWithIconsByMediaType()
        {
            FileSystemHelper helper = manager._helper;
            // Polls every 10 ms for up to 5 seconds until the helper knows the jpg media type.
            // Running out of time does not fail here; the icon assertion below would show it.
            for (Stopwatch watch = Stopwatch.StartNew(); !helper.isContainsMediaByName("jpg") && watch.ElapsedMilliseconds < 5000;)
            {
                Thread.Sleep(10);
            }
            TestCloud.Drive.NewFolder(folder.Id, "Album");
            // The upper-case extension is expected to get the jpg icon, and data.xyz, with no
            // known type, the generic icon.
            NewFile(folder.Id, "Beach.JPG");
            NewFile(folder.Id, "data.xyz");

            IList<CARespFile> files = Browse(folder.Id);
            FileBrowserViewModel viewModel = new FileBrowserViewModel();
            viewModel.LoadData(files);

            // Rows keep the order of the listing, since files[1] below is the JPG and files[0] is
            // the folder.
            Assert.Equal(new[] { "Album", "Beach.JPG", "data.xyz" }, viewModel.FileBrowserModels.Select(m => m.FileName));
            Assert.Equal(new[] { "../Resource/image/icon/icon_folder.png", "../Resource/image/icon/icon_jpg.png", "../Resource/image/icon/icon_other.png" },
                viewModel.FileBrowserModels.Select(m => m.FileIcon));
            // The shown date is the entry's createDate in its default string form.
            Assert.Equal(files[1].createDate.ToString(), viewModel.FileBrowserModels[1].CreateDate);
            // The viewer gets the images only.
            Assert.Equal(new[] { "Beach.JPG" }, manager.filterFileList(files, MediaType.MediaType_Image).Select(f => f.fileName));

            // Removing by the listing entry drops only that row and keeps the others in order.
            viewModel.Remove(files[0]);
            Assert.Equal(new[] { "Beach.JPG", "data.xyz" }, viewModel.FileBrowserModels.Select(m => m.FileName));
        }

        [Fact]
        public void CreatingRenamingAndDeletingReachTheServerAndTheNotifications()
        {
            (long parentId, CARespFile created) = TestCloud.Call<(long, CARespFile)>(reply =>
            {
                // createFolder's result comes only through this notification: the parent id and
                // the new entry.
                manager.OnAddFileNotification = (id, sfid, file) => reply((id, file));
                manager.createFolder("Made here", folder.Id);
            });
            Assert.Equal(folder.Id, parentId);
            // The notified fileId is looked up on the server's drive, which shows the folder
            // really exists there.
            Assert.Equal("Made here", TestCloud.Drive.Nodes[created.fileId].Name);

            Node file = NewFile(folder.Id, "old.txt");
            CARespFile fileEntry = Browse(folder.Id).Single(f => f.fileId == file.Id);
            (long renamedId, CARespFile renamed) = TestCloud.Call<(long, CARespFile)>(reply =>
            {
                manager.OnRenameFileNotification = (id, newFile, sfid) => reply((id, newFile));
                // renameFile returns true at once, and the renamed entry arrives later through the
                // notification.
                Assert.True(manager.renameFile(fileEntry, "new.txt", folder.Id));
            });
            Assert.Equal((file.Id, "new.txt"), (renamedId, renamed.fileName));
            // file is the server's own node, so its name shows the rename reached the server.
            Assert.Equal("new.txt", file.Name);

            List<long> removed = TestCloud.Call<List<long>>(reply =>
            {
                List<long> ids = new List<long>();
                // One notification is expected for each deleted entry, and the reply waits for the
                // second. The ids are sorted before comparing because the order of the
                // notifications is not part of the check.
                manager.OnRemoveFileNotification = (id, parent, sfid) =>
                {
                    ids.Add(id);
                    if (ids.Count == 2)
                    {
                        reply(ids);
                    }
                };
                manager.deleteFiles(new List<CARespFile> { fileEntry, created });
            });
            Assert.Equal(new[] { created.fileId, file.Id }.OrderBy(id => id), removed.OrderBy(id => id));
            Assert.False(TestCloud.Drive.Nodes.ContainsKey(file.Id) || TestCloud.Drive.Nodes.ContainsKey(created.fileId));
        }

        [Fact]
        public void CutThenPasteMovesTheFilesToTheOtherFolder()
        {
            Node to = TestCloud.Drive.NewFolder(folder.Id, "To");
            Node file = NewFile(folder.Id, "moved.txt");
            CARespFile entry = Browse(folder.Id).Single(f => f.fileId == file.Id);

            List<string> notes = TestCloud.Call<List<string>>(reply =>
            {
                List<string> seen = new List<string>();
                // The removal is only recorded. The reply comes with the add, so the list holds
                // both notes in the order they arrived.
                manager.OnRemoveFileNotification = (id, parent, sfid) => seen.Add("removed " + id);
                manager.OnAddFileNotification = (parent, sfid, added) =>
                {
                    seen.Add("added " + added.fileId + " to " + parent);
                    reply(seen);
                };
                // Cutting records the entries together with the folder they came from.
                Assert.True(manager.cutFiles(new List<CARespFile> { entry }, folder.Id, SystemFolderId.SystemFolderId_Files));
                // Pasting where the files came from is refused.
                Assert.False(manager.canPasteFilesToFolder(folder.Id, SystemFolderId.SystemFolderId_Files));
                // Pasting into To is what sends the move. The notes expected below are the removal
                // from the old folder followed by the add to To.
                Assert.True(manager.pasteFilesToFolder(to.Id, SystemFolderId.SystemFolderId_Files));
            });

            Assert.Equal(new[] { "removed " + file.Id, "added " + file.Id + " to " + to.Id }, notes);
            Assert.Equal(to.Id, file.ParentId);
            // Pasting is still refused after the move.
            Assert.False(manager.canPasteFilesToFolder(folder.Id, SystemFolderId.SystemFolderId_Files));
        }

        [Fact]
        public void SharingAFileReachesTheServer()
        {
            Node file = NewFile(folder.Id, "shared.txt");
            // Single works because the test's folder holds only this file.
            CARespFile entry = Browse(folder.Id).Single();

            // The error passed to the response event is replied. A null error means the share
            // succeeded.
            Exception error = TestCloud.Call<Exception>(reply =>
                ((CATaskShareFile)manager.shareFile(entry, new List<string> { "13800000000" }, new List<string> { "" }))
                    .OnShareFileResponse += (sender, id, e) => reply(e));

            Assert.Null(error);
            // The drive records a share as the file name, an arrow, and the number.
            Assert.Contains("shared.txt -> 13800000000", TestCloud.Drive.Shares);
        }

        [Fact]
        public void TheCanRulesRefuseSystemFoldersFoldersAndEmptySelections()
        {
            // Entries built in place: a negative id, a positive id, and a positive id with an md5.
            CARespFile systemFolder = new CARespFile() { fileId = -12 };
            CARespFile userFolder = new CARespFile() { fileId = 5 };
            CARespFile file = new CARespFile() { fileId = 6, md5 = "x" };

            // An empty selection is refused. A single system folder in the selection refuses the
            // whole delete, while a file together with a user folder is allowed.
            Assert.False(manager.canDeleteFiles(new List<CARespFile>()));
            Assert.False(manager.canDeleteFiles(new List<CARespFile> { file, systemFolder }));
            Assert.True(manager.canDeleteFiles(new List<CARespFile> { file, userFolder }));
            Assert.False(manager.canRenameFile(systemFolder));
            Assert.False(manager.renameFile(systemFolder, "x", folder.Id));
            // A null selection is answered with false.
            Assert.False(manager.canCutFiles(null));
            Assert.False(manager.cutFiles(new List<CARespFile> { systemFolder }, folder.Id, SystemFolderId.SystemFolderId_Files));
            // Sharing is refused as soon as a folder is selected, and copying a folder alone is
            // refused too.
            Assert.False(manager.canShareFiles(new List<CARespFile> { file, userFolder }));
            Assert.True(manager.canShareFiles(new List<CARespFile> { file }));
            Assert.False(manager.canCopyFiles(new List<CARespFile> { userFolder }));
        }
    }
}
