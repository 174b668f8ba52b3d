/*
 * Round-trip tests for two database wrappers. DeviceResultDB keeps plate and video results in a
 * DeviceResult.db inside a given folder, and DeviceManageDB stores device rows and named options.
 * Each DeviceResultDB test creates its own temp folder and deletes it in finally. The
 * DeviceManageDB tests open it without a folder argument.
 */
using System;
using System.IO;
using System.Linq;
using DBAccess;
using Xunit;

namespace DeviceConfigTool.Tests
{
    public class ResultStoreTests
    {
        private static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ResultStoreTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void Committed_plates_come_back_from_QueryPlateResult_filtered_by_date()
        {
            string dir = NewFolder();
            try
            {
                using (DeviceResultDB db = new DeviceResultDB(dir))
                {
                    DeviceManageDataSet.PlateResultDataTable table = new DeviceManageDataSet.PlateResultDataTable();
                    DeviceManageDataSet.PlateResultRow newer = table.NewPlateResultRow();
                    // Rows are added to the table before their fields are set. The older row
                    // leaves LastSnapshot and the other optional fields unset, so they come back
                    // null.
                    table.AddPlateResultRow(newer);
                    newer.DeviceID = 3;
                    newer.AddDate = new DateTime(2024, 5, 17, 10, 20, 30);
                    newer.PlateName = "蓝A12345";
                    newer.Attach = "<HvcResultDoc/>";
                    newer.Color = 1;
                    newer.Confidence = 0.875;
                    newer.LastSnapshot = "/data/last.jpg";
                    DeviceManageDataSet.PlateResultRow older = table.NewPlateResultRow();
                    table.AddPlateResultRow(older);
                    older.AddDate = new DateTime(2024, 5, 10, 8, 0, 0);
                    older.PlateName = "黄B54321";

                    // Into a new database, the first commit gets DeviceResultID 1.
                    Assert.True(db.CommitNewPlate(ref newer));
                    Assert.True(db.CommitNewPlate(ref older));

                    DeviceManageDataSet.PlateResultDataTable all = db.QueryPlateResult("", "", "", "", "", "", null, null);
                    // The older AddDate comes back first even though that row was committed
                    // second.
                    Assert.Equal(new[] { "黄B54321", "蓝A12345" }, all.Select(r => r.PlateName).ToArray());
                    Assert.Null(all[0].LastSnapshot);

                    // A start date that falls between the two AddDates keeps only the newer row.
                    DeviceManageDataSet.PlateResultDataTable found = db.QueryPlateResult("", "", "", "", "", "", new DateTime(2024, 5, 15), null);
                    DeviceManageDataSet.PlateResultRow row = Assert.Single(found);
                    Assert.Equal(1, row.DeviceResultID);
                    Assert.Equal(3, row.DeviceID);
                    Assert.Equal(new DateTime(2024, 5, 17, 10, 20, 30), row.AddDate);
                    Assert.Equal("蓝A12345", row.PlateName);
                    Assert.Equal("<HvcResultDoc/>", row.Attach);
                    Assert.Equal(1, row.Color);
                    Assert.Equal(0.875, row.Confidence);
                    Assert.Equal("/data/last.jpg", row.LastSnapshot);
                    // ResultStatus reads 原始 although the test never set it, and PeccancyReason
                    // stays null.
                    Assert.Equal("原始", row.ResultStatus);
                    Assert.True(row.IsPeccancyReasonNull());
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Device_and_option_are_stored_in_DeviceManageDB()
        {
            using (DeviceManageDB db = new DeviceManageDB())
            {
                DeviceManageDataSet.DeviceRow device = new DeviceManageDataSet.DeviceDataTable().NewDeviceRow();
                device.DeviceName = "入口";
                device.IPAddress = "192.0.2.10";
                device.MACAddress = "00-11-22-33-44-55";
                device.AutoConnect = true;
                device.SavePath = "/data/dev";
                device.H264VideoLength = 10;
                device.MJPEGVideoLength = 20;
                device.ResultLength = 30;
                device.ComposeImage = false;
                string error = null;

                // AddNewDevice assigns DeviceID into the passed row, and the lookups below use it.
                Assert.True(db.AddNewDevice(device, ref error), error);
                DeviceManageDataSet.DeviceRow stored = Assert.Single(db.GetDBDevice((int)device.DeviceID));
                Assert.Equal("入口", stored.DeviceName);
                Assert.Equal("192.0.2.10", stored.IPAddress);
                Assert.Equal("00-11-22-33-44-55", stored.MACAddress);
                Assert.True(stored.AutoConnect);
                Assert.Equal(30, stored.ResultLength);
                // PlateFile was never set and reads back as null.
                Assert.Null(stored.PlateFile);

                device.DeviceName = "出口";
                Assert.True(db.UpdateDevice(device, ref error), error);
                Assert.Equal("出口", Assert.Single(db.GetDBDevice((int)device.DeviceID)).DeviceName);

                Assert.True(db.RemoveDevice(device.DeviceID, ref error), error);
                Assert.Empty(db.GetDBDevice((int)device.DeviceID));

                string value = Guid.NewGuid().ToString();
                Assert.True(db.UpdateOption("ResultStoreTests", value, ref error), error);
                Assert.Equal(value, db.GetOption("ResultStoreTests"));
                // An option name that was never stored yields null rather than an empty string.
                Assert.Null(db.GetOption("ResultStoreTests_none"));
            }
        }

        [Fact]
        public void Folder_switch_that_failed_is_retried_when_the_same_folder_is_set_again()
        {
            string dir = NewFolder();
            try
            {
                using (DeviceResultDB db = new DeviceResultDB(dir))
                {
                    string next = Path.Combine(dir, "next");
                    // Pointing MDBFilePath at a folder that does not exist throws an IOException.
                    // Once the folder exists, setting the same path again must still switch, even
                    // though it is the path of the failed attempt.
                    Assert.ThrowsAny<IOException>(() => db.MDBFilePath = next);
                    Directory.CreateDirectory(next);
                    db.MDBFilePath = next;

                    // The getter returns the database file inside the folder, not the folder
                    // itself.
                    Assert.Equal(Path.Combine(next, "DeviceResult.db"), db.MDBFilePath);
                    DeviceManageDataSet.PlateResultRow row = new DeviceManageDataSet.PlateResultDataTable().NewPlateResultRow();
                    row.Table.Rows.Add(row);
                    row.AddDate = DateTime.Now;
                    // A commit after the switch shows the new database is usable.
                    Assert.True(db.CommitNewPlate(ref row));
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Video_record_round_trip()
        {
            string dir = NewFolder();
            try
            {
                using (DeviceResultDB db = new DeviceResultDB(dir))
                {
                    DeviceManageDataSet.VideoResultDataTable table = new DeviceManageDataSet.VideoResultDataTable();
                    DeviceManageDataSet.VideoResultRow video = table.NewVideoResultRow();
                    video.DeviceID = 7;
                    video.VideoFile = "a.h264";
                    table.AddVideoResultRow(video);

                    // CommitNewVideo fills HistoryVideoID, which the file-name update below needs.
                    Assert.True(db.CommitNewVideo(video));
                    Assert.Equal("a.h264", db.QueryVideoResult(7).VideoFile);
                    Assert.True(db.CommitUpdateVideoFile((int)video.HistoryVideoID, "b.h264"));
                    Assert.Equal("b.h264", db.QueryVideoResult(7).VideoFile);
                    // A device ID with no stored video yields null.
                    Assert.Null(db.QueryVideoResult(8));
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Missing_device_is_reported()
        {
            using (DeviceManageDB db = new DeviceManageDB())
            {
                string error = null;
                // Removing an unknown ID still returns true but fills error; UpdateDevice on the
                // same ID returns false with the same message.
                Assert.True(db.RemoveDevice(-5, ref error));
                Assert.Equal("ID:-5的设备在数据库未能找到..", error);

                DeviceManageDataSet.DeviceRow device = new DeviceManageDataSet.DeviceDataTable().NewDeviceRow();
                device.DeviceID = -5;
                Assert.False(db.UpdateDevice(device, ref error));
                Assert.Equal("ID:-5的设备在数据库未能找到..", error);
            }
        }
    }
}
