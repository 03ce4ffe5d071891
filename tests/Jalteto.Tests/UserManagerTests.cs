/*
 * Signs in, keeps statistics and signs out through one shared UserManager, with every app call run
 * on the UI thread through TestCloud.Call or TestCloud.Run. PageSignIn copies the sign-in page: it
 * starts the login task and waits for OnLoginSuccess. It saves the typed name and password only
 * when the server accepts them. Because the tests share the server's single drive and the stored
 * settings, they rely on running one at a time.
 */
using System;
using System.IO.IsolatedStorage;
using System.Threading;
using CloudAPI_Task;
using Utility.IsolatedHelper;
using Xunit;

namespace Jalteto.Tests
{
    /// <summary>
    /// Sign-in, statistics and sign-out through UserManager, as the sign-in and home pages call it.
    /// </summary>
    public class UserManagerTests
    {
        /// <summary>
        /// A single instance shared by every test here, so each test sees the credentials and
        /// settings the others left behind.
        /// </summary>
        private static readonly UserManager user = UserManager.CreateInstance();

        /// <summary>
        /// The sign-in page's userLogin and OnLoginSuccess: the typed name and password are saved
        /// when the server accepts them.
        /// </summary>
        internal static (bool, Exception) PageSignIn(string loginName, string password)
        {
            // Reading Server starts the cloud server once and registers the client tasks before
            // the first login.
            _ = TestCloud.Server;
            (bool result, Exception error) = TestCloud.Call<(bool, Exception)>(reply =>
            {
                CATaskUserLogin task = (CATaskUserLogin)user.userLogin(loginName, password);
                task.RequestHttp();
                // The handler's result and error go back through reply to the test thread waiting
                // in Call.
                task.OnLoginSuccess += (r, e) => reply((r, e));
            });
            // On a refused sign-in nothing is saved, so the credentials stored before stay as they
            // were.
            if (result)
            {
                TestCloud.Run(() =>
                {
                    user.saveLoginName(loginName);
                    user.savePassword(password);
                });
            }
            return (result, error);
        }

        [Fact]
        public void SignInAddsTheDomainAndKeepsTheCredentialsEncrypted()
        {
            Assert.Equal((true, (Exception)null), PageSignIn("alice", TestCloud.Password));
            // The name was typed without the domain, and the library completed it to the full mail
            // address.
            Assert.Equal(TestCloud.Login, APIUtil.loginName);
            Assert.Equal("alice", user.getLoginName());
            Assert.Equal(TestCloud.Password, user.getPassword());
            // The raw stored value under "password" is not empty and does not contain the plain
            // password, while getPassword above still gives it back.
            string stored = IsoFileHelper.GetIsolateStorageByStr("password");
            Assert.False(string.IsNullOrEmpty(stored));
            Assert.DoesNotContain(TestCloud.Password, stored);

            // A name that has the domain already is sent as it is.
            Assert.Equal((true, (Exception)null), PageSignIn(TestCloud.Login, TestCloud.Password));
            Assert.Equal(TestCloud.Login, user.getLoginName());

            (bool result, Exception error) = PageSignIn("alice", "wrong");
            Assert.False(result);
            Assert.Equal("APIErrorInvalidPassword", error.Message);
        }

        [Fact]
        public void AutoSignInFlagIsKeptInTheSettings()
        {
            // Each new SettingData reads the stored flag, and the flag is kept as the text "True".
            new SettingData().isAutoLogin = true;
            Assert.True(new SettingData().isAutoLogin);
            Assert.Equal("True", IsoFileHelper.GetIsolateStorageByStr("isAutoLogin"));
            new SettingData().isAutoLogin = false;
            Assert.False(new SettingData().isAutoLogin);
        }

        /// <summary>
        /// Waits until the stored counters are the ones given, read on the UI thread that writes them.
        /// </summary>
        private static void WaitForStored(string upload, string download)
        {
            // Both counters are read in one UI-thread call, so they form a pair from the same
            // moment.
            Func<(string, string)> stored = () => TestCloud.Call<(string, string)>(reply => reply((
                IsoFileHelper.GetIsolateStorageByStr("uploadDataflow"), IsoFileHelper.GetIsolateStorageByStr("downloadDataflow"))));
            // Polls up to 200 times, 25 ms apart (about 5 seconds), then asserts, so a timeout
            // shows the last values read.
            for (int i = 0; i < 200 && stored() != (upload, download); i++)
            {
                Thread.Sleep(25);
            }
            Assert.Equal((upload, download), stored());
        }

        [Fact]
        public void DataflowIsStoredEveryPeriodAndReportedAtSignIn()
        {
            PageSignIn("alice", TestCloud.Password);
            APIUtil.uploadDataflow = 4321;
            APIUtil.downloadDataflow = 765;
            TestCloud.Run(() => user.StartReport(0.1));
            WaitForStored("4321", "765");
            // Cancelled so the periodic store no longer writes while the report resets the
            // counters.
            TestCloud.Run(() => user.CancelReport());

            // The server's total is taken before the report; after it the server total has grown
            // by 4321 and the stored counters are "0".
            long reported = TestCloud.Drive.UploadDataflow;
            TestCloud.Run(() => user.UpLoadStatisticsReport());
            WaitForStored("0", "0");

            Assert.Equal(reported + 4321, TestCloud.Drive.UploadDataflow);
        }

        [Fact]
        public void SigningOutClearsTheCacheAndForgetsTheCredentials()
        {
            PageSignIn("alice", TestCloud.Password);
            string photos = UploadPhotoManager.savePhotoDirectory();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.OpenFile(photos + "cached.jpg", System.IO.FileMode.Create).Dispose();
                // A pending upload is added, so the sign-out can be seen to empty the queue.
                TestCloud.Run(() => UploadPhotoManager.CreateInstance().uploadObjectList.Add(new UploadPhotoObject()));

                // The home page's Logout_Click.
                TestCloud.Run(() =>
                {
                    // Same order as Logout_Click: the file cache is cleared first, then the
                    // account is closed.
                    FileSystemManager.CreateInstance().clearAllFileCache();
                    user.CloseAccount();
                });

                Assert.Empty(UploadPhotoManager.CreateInstance().uploadObjectList);
                Assert.Equal(0, UploadPhotoManager.CreateInstance().RequestsCount());
                Assert.False(store.FileExists(photos + "cached.jpg"));
            }
            // After sign-out the getters give empty strings, not null.
            Assert.Equal(string.Empty, user.getLoginName());
            Assert.Equal(string.Empty, user.getPassword());
            CAReqListFile request = new CAReqListFile() { folderId = CloudServer.Drive.FilesRoot, pageNum = 1, pageSize = 10 };
            Exception error = null;
            // Retries listing with the old session until one fails, up to 100 times 25 ms apart,
            // because the first listings may still succeed.
            for (int i = 0; i < 100 && error == null; i++)
            {
                Thread.Sleep(25);
                error = TestCloud.Call<Exception>(reply =>
                    ((CATaskListFiles)CloudAPI.CreateInstance().listFiles(request)).OnListFilesResponse += (sender, id, files, e) => reply(e));
            }
            Assert.Equal("APIErrorInvalidSessionKey", error.Message);
        }
    }
}
