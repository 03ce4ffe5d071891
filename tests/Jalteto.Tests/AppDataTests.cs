/*
 * Checks three kinds of app data that are kept apart from the cloud calls. The first is the
 * transfer list model, which formats byte counts and updates each upload's state by file id. The
 * second is per-login settings, where the name passed to UserManager.saveLoginName decides which
 * settings UserSettings writes and reads back. The third is the exception log, whose entries are
 * appended to an XML file and read back here through CollectionSerializer.
 */
using System;
using System.Linq;
using Utility.SerializationHelper;
using Xunit;

namespace Jalteto.Tests
{
    /// <summary>
    /// The transfer list, the per-user settings and the exception log.
    /// </summary>
    public class AppDataTests
    {
        [Fact]
        public void TheTransferListShowsSizesAndFollowsEachUploadsState()
        {
            TransferMangerViewModel transfers = new TransferMangerViewModel();
            // CreateDate is compared with this value's ToString below, so the check holds whatever
            // the current culture's date format is.
            DateTime taken = new DateTime(2026, 12, 18, 9, 30, 0);

            // The home page's AddUploadFile and UploadStateChanged.
            transfers.AddData(7, "a.jpg", taken, 1536, "等待上传");
            // 3 * 1024 * 1024 is 3145728 bytes, which fits in int and formats as "3.00 MB".
            transfers.AddData(8, "b.jpg", taken, 3 * 1024 * 1024, "正在上传");
            // Finds the entry by file id 8; entry 7 keeps its "等待上传" state, as the next asserts
            // show.
            transfers.ChangeUploadStated(8, "上传完成");

            // 1536 bytes is 1.5 × 1024, shown with two decimals as "1.50 KB".
            Assert.Equal(new[] { "1.50 KB", "3.00 MB" }, transfers.TransferMangerModels.Select(m => m.FileSize));
            Assert.Equal(new[] { "等待上传", "上传完成" }, transfers.TransferMangerModels.Select(m => m.UploadState));
            Assert.Equal(taken.ToString(), transfers.TransferMangerModels[0].CreateDate);
            // Removes by model object; only the entry with file id 8 is left.
            transfers.Remove(transfers.TransferMangerModels[0]);
            Assert.Equal(8, transfers.TransferMangerModels.Single().fileId);

            // Zero is "Empty", anything under 1024 is shown in plain bytes, and the GB case needs
            // the 2L because 2 × 1024³ = 2147483648 overflows int.
            Assert.Equal("Empty", Util.formatFileSize(0));
            Assert.Equal("1023 bytes", Util.formatFileSize(1023));
            Assert.Equal("2.00 GB", Util.formatFileSize(2L * 1024 * 1024 * 1024));
        }

        [Fact]
        public void EachLoginKeepsItsOwnSettings()
        {
            UserManager user = UserManager.CreateInstance();
            user.saveLoginName("alice");
            UserSettings.SerializeCredentials(new UserSettings() { UploadDataflow = 10, DownloadDataflow = 20 });
            user.saveLoginName("bob");
            // bob has no saved settings yet, so the read gives defaults with 0 for upload.
            Assert.Equal(0, UserSettings.DeserializeCredentials().UploadDataflow);
            UserSettings.SerializeCredentials(new UserSettings() { UploadDataflow = 30, DownloadDataflow = 40 });

            user.saveLoginName("alice");
            UserSettings alice = UserSettings.DeserializeCredentials();
            // alice's 10 and 20 survive bob's later save of 30 and 40, so each login name keeps
            // its own stored settings.
            Assert.Equal((10, 20), (alice.UploadDataflow, alice.DownloadDataflow));
            user.saveLoginName("bob");
            Assert.Equal(40, UserSettings.DeserializeCredentials().DownloadDataflow);
        }

        [Fact]
        public void TheExceptionLogKeepsEveryEntry()
        {
            // The log file outlives test runs and keeps earlier entries, so the Guids make these
            // two entries recognisable as the last two.
            string first = "first " + Guid.NewGuid();
            string second = "second " + Guid.NewGuid();

            ExceptionLog.CreateInstance().setExceptionLog(first);
            ExceptionLog.CreateInstance().setExceptionLog(second);

            // The two separately created instances write to the same file: the last two entries
            // are first and second, in call order.
            var entries = CollectionSerializer<string>.LoadXML("/ExceptionLog.xml").ObjectList;
            Assert.EndsWith(first, entries[entries.Count - 2]);
            Assert.EndsWith(second, entries[entries.Count - 1]);
        }
    }
}
