/*
 * Small system helpers: turning Unix milliseconds into local time, reading the free and total
 * space of the drive that holds a path, and drawing a red 2-pixel rectangle onto a JPEG file in
 * place. Each method stands alone.
 */
using System;
using System.Drawing;
using System.IO;

namespace DeviceConfigTool.CommonUtilityTool
{
    /// <summary>
    /// 系统相关工具：时间换算、磁盘空间、在 JPEG 上画框
    /// </summary>
    public static class WindowsApi
    {
        /// <summary>
        /// 1970-01-01 起的毫秒数转为本地时间
        /// </summary>
        public static DateTime ConvertLongToDateTime(long ms)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(ms).LocalDateTime;
        }

        /// <summary>
        /// 路径所在磁盘的可用空间、总空间、剩余空间
        /// </summary>
        public static bool GetDiskFreeSpaceEx(string path, out long freeBytesAvailable, out long totalNumberOfBytes, out long totalNumberOfFreeBytes)
        {
            try
            {
                // Relative paths are first resolved against the current directory and then cut to
                // their root so DriveInfo gets a drive; AvailableFreeSpace can be smaller than
                // TotalFreeSpace when per-user quotas apply.
                DriveInfo drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path)));
                freeBytesAvailable = drive.AvailableFreeSpace;
                totalNumberOfBytes = drive.TotalSize;
                totalNumberOfFreeBytes = drive.TotalFreeSpace;
                return true;
            }
            catch
            {
                // Any failure, such as a bad path or a drive that is not ready, reports all three
                // sizes as 0 and returns false.
                freeBytesAvailable = totalNumberOfBytes = totalNumberOfFreeBytes = 0;
                return false;
            }
        }

        /// <summary>
        /// 在 JPEG 文件上画出车牌框并写回原文件
        /// </summary>
        public static void DrawRectInJpeg(string file, Rectangle rect)
        {
            Bitmap bmp;
            // The image is copied into a new Bitmap and the loaded Image is disposed first,
            // because Image.FromFile keeps the file locked and saving to the same path would
            // otherwise fail.
            using (Image img = Image.FromFile(file))
            {
                bmp = new Bitmap(img);
            }
            using (bmp)
            {
                using (Graphics g = Graphics.FromImage(bmp))
                using (Pen pen = new Pen(Color.Red, 2))
                {
                    g.DrawRectangle(pen, rect);
                }
                bmp.Save(file, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
        }
    }
}
