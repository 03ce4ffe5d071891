/*
 * Checks the app's start in two ways. It runs the BrowseFiles example as its own dotnet process
 * against the test cloud server and reads its exit code and printed listing, once with the right
 * password and once with a wrong one. It also saves, loads and deletes records through
 * App.Database. The test process and the example each get their own storage folder, handed over
 * through environment variables.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using CloudAPI_Task;
using StrerlingSerializerStore;
using Xunit;

namespace Jalteto.Tests
{
    /// <summary>
    /// The app's start: the example doing the phone's part, and App's Sterling store.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// Gives the example's exit code with everything it printed; the login name and password go
        /// to BrowseFiles.dll as command-line arguments.
        /// </summary>
        private static (int, string) RunExample(string loginName, string password)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet")
            {
                ArgumentList = { Path.Combine(AppContext.BaseDirectory, "BrowseFiles.dll"), loginName, password },
                RedirectStandardOutput = true
            };
            start.Environment["CLOUD_API_URL"] = TestCloud.Server.Url;
            // A subfolder of the run's storage root, so the example's stored files stay apart from
            // those of the test process.
            start.Environment["PHONE_ISOLATED_STORAGE"] = Path.Combine(TestEnvironment.StorageRoot, "example");
            using (Process example = Process.Start(start))
            {
                // Output is read to its end before waiting, so the example cannot stall on a full
                // output pipe while the test waits for it to exit.
                string output = example.StandardOutput.ReadToEnd();
                // Waits at most 60 seconds, so a hung example fails the test instead of blocking
                // the run.
                Assert.True(example.WaitForExit(60000));
                return (example.ExitCode, output);
            }
        }

        [Fact]
        public void TheExampleSignsInAndListsTheFilesRoot()
        {
            // The Guid makes the name unique, so the listing can only match the folder made here.
            string name = "Made before " + Guid.NewGuid();
            TestCloud.Drive.NewFolder(CloudServer.Drive.FilesRoot, name);
            TestCloud.Drive.NewFile(CloudServer.Drive.FilesRoot, "readme.txt", new byte[] { 65 }, "7fc56270e7a70fa81a5935b72eacbe29");

            (int exitCode, string output) = RunExample("alice", TestCloud.Password);

            // Only "alice" is passed, without the mail domain, and the sign-in still succeeds with
            // exit code 0.
            Assert.Equal(0, exitCode);
            Assert.Contains("folder " + name, output);
            // This test does not make "New Photos", yet the root listing is expected to show it.
            Assert.Contains("folder New Photos", output);
            Assert.Contains("file   readme.txt", output);

            (exitCode, output) = RunExample("alice", "wrong");
            // A refused password gives exit code 1, and the error's name is printed.
            Assert.Equal(1, exitCode);
            Assert.Contains("APIErrorInvalidPassword", output);
        }

        [Fact]
        public void AppDatabaseKeepsFileRecordsByFileIdAndTypesWithTheirSerializer()
        {
            // A nested file list and media attributes check that nested data survives saving and
            // loading.
            CARespFile folder = new CARespFile()
            {
                fileId = 4242, fileName = "Album", createDate = new DateTime(2026, 12, 18, 9, 30, 0), rev = 3,
                fileList = new List<CARespFile> { new CARespFile() { fileId = 4243, fileName = "a.jpg", md5 = "abc", iconLargeUrl = "http://icons/a" } },
                mediaAttr = new List<Dictionary<string, string>> { new Dictionary<string, string> { { "name", "Format" } } }
            };

            App.Database.Save(folder);
            CARespFile loaded = App.Database.Load<CARespFile>(4242L);

            // Each load builds a new object rather than handing back the saved instance.
            Assert.NotSame(folder, loaded);
            Assert.Equal((folder.fileName, folder.createDate, folder.rev), (loaded.fileName, loaded.createDate, loaded.rev));
            Assert.Equal("http://icons/a", loaded.fileList[0].iconLargeUrl);
            // isFile is not set in the test data, yet the loaded child reports true.
            Assert.True(loaded.fileList[0].isFile);
            Assert.Equal("Format", loaded.mediaAttr[0]["name"]);
            // What a reader changes in its copy stays out of the store.
            loaded.fileName = "Changed";
            Assert.Equal("Album", App.Database.Load<CARespFile>(4242L).fileName);

            // Tombstones are keyed by the view model's Type, and TryGet falls back to its second
            // argument (here 0) when the key is missing.
            App.Database.Save(new TombstoneModel() { SyncType = typeof(FileBrowserViewModel), State = { { "index", 2 } } });
            TombstoneModel tombstone = App.Database.Load<TombstoneModel>(typeof(FileBrowserViewModel));
            Assert.Equal(2, tombstone.TryGet("index", 0));

            // Delete takes the record itself, and after it a load by that fileId gives null.
            App.Database.Delete(folder);
            Assert.Null(App.Database.Load<CARespFile>(4242L));
        }
    }
}
