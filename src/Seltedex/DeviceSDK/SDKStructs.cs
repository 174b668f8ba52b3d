/*
 * Mirrors the native SDK's structures for P/Invoke. A struct lays out its fields in declaration
 * order, which is the C# default and is written out explicitly where ANSI strings are involved.
 * Reordering, resizing or retyping any field therefore shifts every later offset and corrupts what
 * the native code reads or writes. Strings are marshalled as fixed character buffers stored inside
 * the struct, not as pointers.
 */
using System;
using System.Runtime.InteropServices;

namespace Seltedex.DeviceSDK
{
    /// <summary>
    /// 设备基本信息。15 个定长 ANSI 字符串（各 64 字节），按引用和按数组（搜索设备）传给原生代码，
    /// 字段顺序和长度即内存布局。
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct CDevBasicInfo
    {
        /// <summary>
        /// Each 64-byte buffer holds the text plus its terminating null, so the struct is 15 × 64 =
        /// 960 bytes, with szModelVersion at offset 0 and szNetPackageVersion at 14 × 64 = 896.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szModelVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szDevType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szWorkMode;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szDevVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szMac;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szIP;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szMask;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szGateway;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szSN;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szBackupVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szFPGAVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szKernelVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szUbootVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szFirmwareVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szNetPackageVersion;
    }

    /// <summary>
    /// 视频状态，7 个 int
    /// </summary>
    public struct CVideoState
    {
        /// <summary>
        /// There is no StructLayout attribute, but structs are sequential by default, so this is
        /// seven consecutive 4-byte ints, 28 bytes in all.
        /// </summary>
        public int nCVBSDisplayMode;
        public int fAutoJpegCompressEnable;
        public int nJpegFileSize;
        public int nJpegCompressMaxRate;
        public int nJpegCompressMinRate;
        public int nJpegCompressRate;
        public int nH264BitRate;
    }

    /// <summary>
    /// 一路码流的字符叠加信息，8 个 int 后接 256 字节的叠加文字
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct COSDInfo
    {
        /// <summary>
        /// The eight ints take 32 bytes, so szText starts at offset 32 and the whole struct is 288
        /// bytes.
        /// </summary>
        public int fEnable;
        public int fTimeStampEnable;
        public int nFontSize;
        public int nPosX;
        public int nPosY;
        public int nFontColorR;
        public int nFontColorG;
        public int nFontColorB;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szText;
    }

    /// <summary>
    /// Two ints, X then Y, 8 bytes; the field order is the layout the native side expects.
    /// </summary>
    public struct CHvPoint
    {
        public int nX;
        public int nY;
    }

    /// <summary>
    /// 结果回调按值传入的一张图片：fHasData 为 1 时 pbData 指向 dwDataLen 字节
    /// </summary>
    public struct CImageInfo
    {
        /// <summary>
        /// With natural alignment, the three ushorts sit at offsets 4, 6 and 8, dwDataLen is padded
        /// to offset 12 and dw64TimeMS to offset 16; inserting or widening a field moves all of
        /// these.
        /// </summary>
        public int fHasData;
        public ushort wImgType;
        public ushort wWidth;
        public ushort wHeight;
        public uint dwDataLen;
        public ulong dw64TimeMS;
        /// <summary>
        /// The struct holds only the address, not the image, so the bytes must be copied out, for
        /// example with Marshal.Copy into a byte array of length dwDataLen.
        /// </summary>
        public IntPtr pbData;
    }

    /// <summary>
    /// 只为 HVAPI_GetDevState 的声明而存在，代码未读其字段
    /// </summary>
    public struct CDevState
    {
    }

    /// <summary>
    /// 只为 HVAPI_GetUsersList 的声明而存在，代码未读其字段
    /// </summary>
    public struct CUserInfo
    {
    }

    /// <summary>
    /// 只为 HVAPI_GetNetWorkIPInfo 的声明而存在，代码未读其字段
    /// </summary>
    public struct CNetWorkInfo
    {
    }
}
