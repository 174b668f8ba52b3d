namespace MJPEGFile
{
    /// <summary>
    /// MJPEG 录像文件管理：保存目录与每个文件的时长
    /// </summary>
    public class MJPEGFrameManage
    {
        public string FilePath { get; set; }
        public int Interval { get; set; }
    }
}
