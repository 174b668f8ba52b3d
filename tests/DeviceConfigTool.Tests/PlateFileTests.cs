/*
 * Checks PlateFile's layout on disk with the device's default name templates. One record produces
 * an .inf info file, a plate .txt file, a line in the PlateNO.txt record file and the image, all
 * in an hour folder under FilePath. A result two hours later, with Interval set to 1, must open a
 * new hour folder. Attach text that is not XML makes SavePlateInfo return false and write no plate
 * file.
 */
using System;
using System.IO;
using PlateResultFile;
using Seltedex.DeviceSDK;
using Xunit;

namespace DeviceConfigTool.Tests
{
    public class PlateFileTests
    {
        private static PlateFile NewPlateFile(string dir)
        {
            // 与设备（SeltedexDevice）默认的文件名模板相同
            return new PlateFile
            {
                FilePath = dir,
                Interval = 1,
                BigImgFile = "${Year}${Month}${Day}${Hour}${Minute}${Second}_${CardID}_${ImageNo}",
                AttachFile = "${Year}${Month}${Day}${Hour}${Minute}${Second}_${CardID}",
                PlateFileName = "${Year}${Month}${Day}${Hour}${Minute}${Second}_${CardID}",
                RecodeFile = "PlateNO"
            };
        }

        [Fact]
        public void A_plate_record_is_written_as_info_plate_record_and_image_files()
        {
            string dir = Path.Combine(Path.GetTempPath(), "PlateFileTests_" + Guid.NewGuid().ToString("N"));
            var file = NewPlateFile(dir);
            var time = new DateTime(2026, 5, 6, 7, 8, 9);
            string append = "<HvcResultDoc><ResultSet><Result><PlateName value=\"京A12345\" chnname=\"车牌号码\"/>" +
                            "<FrameName value=\"F001\" chnname=\"视频帧名\"/></Result></ResultSet></HvcResultDoc>";
            byte[] jpeg = { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };

            Assert.True(file.SavePlateInfo(42, "京A12345", append, time, "蓝", 0, "127.0.0.1", "dev", "", "实时", ""));
            string image = file.SaveBigImage(42, jpeg, jpeg.Length, time, BIGIMAGEKIND.BIGIMG_BEST_SNAPSHOT, "蓝", "京A12345", 0, "127.0.0.1", "dev", "", "");
            Assert.True(file.EndPlateRecord(time));

            // The hour folder is named from the record time's year, month, day and hour; file
            // names add minute and second, then the ID padded to eight digits (42 gives 00000042),
            // and for images the image number.
            string hourDir = Path.Combine(dir, "2026050607");
            Assert.Equal(Path.Combine(hourDir, "20260506070809_00000042_0.jpg"), image);
            Assert.Equal(jpeg, File.ReadAllBytes(image));
            // The info file lists each Result child as its chnname, a full-width colon and its
            // value, followed by the result type line.
            Assert.Equal(new[] { "车牌号码：京A12345", "视频帧名：F001", "结果类型:实时" }, File.ReadAllLines(Path.Combine(hourDir, "20260506070809_00000042.inf")));
            Assert.Equal("京A12345", File.ReadAllText(Path.Combine(hourDir, "20260506070809_00000042.txt")).Trim());
            // RecodeFile "PlateNO" names the record file PlateNO.txt, which holds one
            // tab-separated line of plate and frame name per record.
            Assert.Equal("京A12345\tF001", File.ReadAllText(Path.Combine(hourDir, "PlateNO.txt")).Trim());

            // 超过 Interval 小时的结果写入新的小时目录
            Assert.True(file.SavePlateInfo(43, "粤B23456", append, time.AddHours(2), "蓝", 0, "127.0.0.1", "dev", "", "实时", ""));
            Assert.True(File.Exists(Path.Combine(dir, "2026050609", "20260506090809_00000043.txt")));

            // 附加信息不是 XML：记录不写，返回 false
            Assert.False(file.SavePlateInfo(44, "京C34567", "not xml", time.AddHours(2), "蓝", 0, "127.0.0.1", "dev", "", "实时", ""));
            Assert.False(File.Exists(Path.Combine(dir, "2026050609", "20260506090809_00000044.txt")));
            Directory.Delete(dir, true);
        }
    }
}
