/*
 * Uint callback codes, all with the 0xFFFF high half. Declared order differs from numeric order,
 * with TYPE_TFD_EVENT at 0x0011 listed before 0x0008, so match by name or value, never by
 * position.
 */
using System.Drawing.Imaging;

namespace Seltedex.DeviceSDK
{
    public enum CALLBACKTYPE : uint
    {
        TYPE_PLATE = 0xFFFF0001,
        TYPE_BIGIMAGE = 0xFFFF0002,
        TYPE_SMALLIMAGE = 0xFFFF0003,
        TYPE_BINARYIMAGE = 0xFFFF0004,
        TYPE_INFOBEGIN = 0xFFFF0005,
        TYPE_INFOEND = 0xFFFF0006,
        TYPE_EVENT = 0xFFFF0007,
        TYPE_TFD_EVENT = 0xFFFF0011,
        TYPE_JPEG_VIDEO = 0xFFFF0008,
        TYPE_H264_VIDEO = 0xFFFF0009,
        TYPE_STORE_VIDEO = 0xFFFF0010,
        TYPE_ILLEGAL_VIDEO = 0xFFFF0018,
        TYPE_RECORD_EX = 0xFFFF0015,
        TYPE_JPEG_VIDEO_EX = 0xFFFF0014,
        TYPE_H264_VIDEO_EX = 0xFFFF0012,
        TYPE_H264_HISTORY_VIDEO_EX = 0xFFFF0013
    }
}
