/*
 * Carries one recognition result as public fields: plate text and extra info, IDs, colour, a
 * millisecond timestamp, and up to seven images. Each image is a ResultImage with two byte arrays,
 * a length, width, height, type and time. FrameData and SysLog have no members.
 */
using System;

namespace Seltedex.SmartDevice
{
    /// <summary>
    /// 一条识别结果：车牌信息与各张图片
    /// </summary>
    public class ResultData : IDisposable
    {
        public uint dwResultFlag;
        public uint dwResultType;
        public uint dwCarID;
        public uint nColor;
        public int CardNo;
        public string pcPlateNo;
        public string pcAppendInfo;
        public ulong dw64TimeMS;
        public ResultImage pPlate;
        public ResultImage pPlateBin;
        public ResultImage pBestSnapshot;
        public ResultImage pLastSnapshot;
        public ResultImage pBeginCapture;
        public ResultImage pBestCapture;
        public ResultImage pLastCapture;

        /// <summary>
        /// Only drops the references to the seven images; plate text, IDs, colour and time stay
        /// set, and the object can still be read afterwards.
        /// </summary>
        public void Dispose()
        {
            pPlate = null;
            pPlateBin = null;
            pBestSnapshot = null;
            pLastSnapshot = null;
            pBeginCapture = null;
            pBestCapture = null;
            pLastCapture = null;
        }
    }

    /// <summary>
    /// 结果图片数据
    /// </summary>
    public class ResultImage
    {
        public byte[] pbData;
        public byte[] bmpData;
        public uint dwDataLen;
        public ushort wWidth;
        public ushort wHeight;
        public ushort wImgType;
        public ulong dw64TimeMS;
    }

    /// <summary>
    /// 视频帧数据
    /// </summary>
    public class FrameData
    {
    }

    /// <summary>
    /// 设备日志
    /// </summary>
    public class SysLog
    {
    }
}
