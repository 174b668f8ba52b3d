/*
 * Binds the native camera SDK for the partial class ISDKDevice: public uint and int codes for
 * callbacks, connections, records, stream flags, images, videos, device kinds and protocols, then
 * P/Invoke declarations into HvDevice.dll and HvUpgradeLib.dll. A device session starts with
 * HVAPI_OpenEx, whose IntPtr result is the hHandle that most declarations take, and ends with
 * HVAPI_CloseEx; the search, MAC-address and parsing helpers take no handle. Streamed data comes
 * back through native callbacks registered by function pointer with HVAPI_SetCallBackEx or a
 * StartRecv call and ended by the matching StopRecv call. Every binding hands back the native
 * HRESULT unchanged, so checking it is left to the caller, and most bindings are private,
 * reachable only from members of this class. The DEV_TYPE_ values are distinct single bits below
 * 0x10000, and DEV_TYPE_ALL (0x0000FFFF) includes every one of them.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Seltedex.DeviceSDK
{
	/// <summary>
	/// 设备速通封装类
	/// <remarks>此类用于对SDK的调用</remarks>
	/// </summary>
	public partial class ISDKDevice
	{
		#region 常量定义
		/// <summary>
		/// As public const, this string and every constant below is copied into each assembly that
		/// reads it, so changing a value means rebuilding those callers. Most uint codes put 0xFFFF
		/// in the high word and a group in the low word's upper byte: 0x00 callback types, 0x01
		/// image types, 0x02 video types, 0x03 record types, 0x04 connection status, 0x05 and 0x06
		/// result flags, 0x07 and 0x08 H.264 flags, 0x09 and 0x0A MJPEG flags. Groups collide:
		/// CONN_TYPE_IMAGE and CALLBACK_TYPE_RECORD_PLATE are both 0xFFFF0001, so a value only has
		/// meaning for the parameter it is passed to.
		/// </summary>
		public const string HVAPI_API_VERSION = "2.0";
		/// <summary>回调类型：结构化车辆信息数据回调函数回调类型</summary>
		public const uint CALLBACK_TYPE_RECORD_PLATE = 0xFFFF0001;
		/// <summary>回调类型：车辆照片结构化数据回调函数回调类型</summary>
		public const uint CALLBACK_TYPE_RECORD_BIGIMAGE = 0xFFFF0002;
		/// <summary>回调类型：车辆图片缩略图数据结构化数据回调函数回调类型</summary>
		public const uint CALLBACK_TYPE_RECORD_SMALLIMAGE = 0xFFFF0003;
		/// <summary>回调类型：结构化车辆二进制数据回调函数回调类型</summary>
		public const uint CALLBACK_TYPE_RECORD_BINARYIMAGE = 0xFFFF0004;
		/// <summary>回调类型：车辆信息接收开始通知回调类型</summary>
		public const uint CALLBACK_TYPE_RECORD_INFOBEGIN = 0xFFFF0005;
		/// <summary>回调类型：车辆信息接收完成回调类型</summary>
		public const uint CALLBACK_TYPE_RECORD_INFOEND = 0xFFFF0006;
		/// <summary>回调类型：状态信息回调类型</summary>
		public const uint CALLBACK_TYPE_STRING = 0xFFFF0007;
		/// <summary>回调类型：抓图数据回调类型</summary>
		public const uint CALLBACK_TYPE_JPEG_FRAME = 0xFFFF0008;
		/// <summary>回调类型：H.264视频数据回调类型</summary>
		public const uint CALLBACK_TYPE_H264_VIDEO = 0xFFFF0009;
		/// <summary>回调类型：视频应答回调类型</summary>
		public const uint CALLBACK_TYPE_HISTORY_VIDEO = 0xFFFF0010;
		/// <summary>回调类型：线圈状态信息类型</summary>
		public const uint CALLBACK_TYPE_TFD_STRING = 0xFFFF0011;
		/// <summary>回调类型：新视频接收回调类型</summary>
		public const uint CALLBACK_TYPE_ADV_VIDEO = 0xFFFF0012;
		/// <summary>回调类型：历史视频下载应答回调类型</summary>
		public const uint CALLBACK_TYPE_ADV_HISTORY_VIDEO = 0xFFFF0013;
		/// <summary>回调类型：MJPEG视频回调类型</summary>
		public const uint CALLBACK_TYPE_ADV_MJPEG = 0xFFFF0014;
		/// <summary>回调类型：JSON结果数据回调类型</summary>
		public const uint CALLBACK_TYPE_ADV_RECORD_RESULT = 0xFFFF0015;
		/// <summary>回调类型：JSON车辆历史数据回调类型</summary>
		public const uint CALLBACK_TYPE_ADV_HISTORY_RECORD_RESULT = 0xFFFF0016;
		/// <summary>回调类型：一键设置提示信息回调类型（不能在异常线圈数据类型回调函数里处理该回调类型消息）</summary>
		public const uint CALLBACK_TYPE_RECORD_ILLEGALVIDEO = 0xFFFF0018;
		/// <summary>大图数据标记：最佳证据大图</summary>
		public const int RECORD_BIGIMG_BEST_SNAPSHOT = 0x01;
		/// <summary>大图数据标记：最终证据大图</summary>
		public const int RECORD_BIGIMG_LAST_SNAPSHOT = 0x02;
		/// <summary>大图数据标记：预检测到车大图</summary>
		public const int RECORD_BIGIMG_BEGIN_CAPTURE = 0x03;
		/// <summary>大图数据标记：预检测最佳大图</summary>
		public const int RECORD_BIGIMG_BEST_CAPTURE = 0x04;
		/// <summary>大图数据标记：预检预检测最终大图</summary>
		public const int RECORD_BIGIMG_LAST_CAPTURE = 0x05;
		/// <summary>连接类型：无效连接</summary>
		public const uint CONN_TYPE_UNKNOWN = 0xFFFF0000;
		/// <summary>连接类型：抓图连接</summary>
		public const uint CONN_TYPE_IMAGE = 0xFFFF0001;
		/// <summary>连接类型：视频连接</summary>
		public const uint CONN_TYPE_VIDEO = 0xFFFF0002;
		/// <summary>连接类型：记录连接</summary>
		public const uint CONN_TYPE_RECORD = 0xFFFF0003;
		/// <summary>连接状态：未知状态</summary>
		public const uint CONN_STATUS_UNKNOWN = 0xFFFF0400;
		/// <summary>连接状态：正常状态</summary>
		public const uint CONN_STATUS_NORMAL = 0xFFFF0401;
		/// <summary>连接状态：断开状态</summary>
		public const uint CONN_STATUS_DISCONN = 0xFFFF0402;
		/// <summary>连接状态：重连状态</summary>
		public const uint CONN_STATUS_RECONN = 0xFFFF0403;
		/// <summary>连接状态：数据接收完成状态</summary>
		public const uint CONN_STATUS_RECVDONE = 0xFFFF0404;
		/// <summary>连接状态：初始连接成功过</summary>
		public const uint CONN_STATUS_CONNFIRST = 0xFFFF0405;
		/// <summary>记录类型：未知记录类型</summary>
		public const uint RECORD_TYPE_UNKNOWN = 0xFFFF0300;
		/// <summary>记录类型：普通结果记录</summary>
		public const uint RECORD_TYPE_NORMAL = 0xFFFF0301;
		/// <summary>记录类型：历史记录类型</summary>
		public const uint RECORD_TYPE_HISTORY = 0xFFFF0302;
		/// <summary>记录类型：字符串记录类型</summary>
		public const uint RECORD_TYPE_STRING = 0xFFFF0303;
		/// <summary>记录类型：双向场常规记录</summary>
		public const uint RECORD_TYPE_INLEFT = 0xFFFF0304;
		/// <summary>结果接收标志：结果实时接收标志</summary>
		public const uint RESULT_RECV_FLAG_REALTIME = 0xFFFF0500;
		/// <summary>结果接收标志：结果历史下载标志</summary>
		public const uint RESULT_RECV_FLAG_HISTORY = 0xFFFF0501;
		/// <summary>结果接收标志：历史下载，仅下载违章，无效非干扰</summary>
		public const uint RESULT_RECV_FLAG_HISTROY_ONLY_PECCANCY = 0xFFFF0502;
		/// <summary>结果接收标志：无效通知</summary>
		public const uint RESULT_FLAG_INVAIL = 0xFFFF0600;
		/// <summary>结果接收标志：有效通知</summary>
		public const uint RESULT_FLAG_VAIL = 0xFFFF0601;
		/// <summary>结果接收标志：结果历史下载完成通知</summary>
		public const uint RESULT_FLAG_HISTROY_END = 0xFFFF0602;
		/// <summary>H.264视频标志：H.264实时接收标志</summary>
		public const uint H264_RECV_FLAG_REALTIME = 0xFFFF0700;
		/// <summary>H.264视频标志：H.264视频历史下载标志</summary>
		public const uint H264_RECV_FLAG_HISTORY = 0xFFFF0701;
		/// <summary>H.264视频标志：无效通知</summary>
		public const uint H264_FLAG_INVAIL = 0xFFFF0800;
		/// <summary>H.264视频标志：有效通知</summary>
		public const uint H264_FLAG_VAIL = 0xFFFF0801;
		/// <summary>H.264视频标志：H.264视频下载完成通知</summary>
		public const uint H264_FLAG_HISTROY_END = 0xFFFF0802;
		/// <summary>MJPEG视频标志：MJPEG视频调试通知</summary>
		public const uint MJPEG_RECV_FLAG_DEBUG = 0xFFFF0900;
		/// <summary>MJPEG视频标志：MJPEG视频实时通知</summary>
		public const uint MJPEG_RECV_FLAG_REALTIME = 0xFFFF0901;
		/// <summary>MJPEG视频标志：无效通知</summary>
		public const uint MJPEG_FLAG_INVAIL = 0xFFFF0A00;
		/// <summary>MJPEG视频标志：有效通知</summary>
		public const uint MJPEG_FLAG_VAIL = 0xFFFF0A01;
		/// <summary>视频类型：未知视频类型</summary>
		public const uint VIDEO_TYPE_UNKNOWN = 0xFFFF0200;
		/// <summary>视频类型：H264数据I帧表示</summary>
		public const uint VIDEO_TYPE_H264_NORMAL_I = 0xFFFF0201;
		/// <summary>视频类型：H264数据P帧表示</summary>
		public const uint VIDEO_TYPE_H264_NORMAL_P = 0xFFFF0202;
		/// <summary>视频类型：H264数据历史数据I帧表示</summary>
		public const uint VIDEO_TYPE_H264_HISTORY_I = 0xFFFF0203;
		/// <summary>视频类型：JPEG历史视频类型表示</summary>
		public const uint VIDEO_TYPE_JPEG_HISTORY = 0xFFFF0204;
		/// <summary>视频类型：H264数据历史数据P帧表示</summary>
		public const uint VIDEO_TYPE_H264_HISTORY_P = 0xFFFF0205;
		/// <summary>图片类型：未知图片类型</summary>
		public const uint IMAGE_TYPE_UNKNOWN = 0xFFFF0100;
		/// <summary>图片类型：正常的JPEG实时视频流类型</summary>
		public const uint IMAGE_TYPE_JPEG_NORMAL = 0xFFFF0101;
		/// <summary>图片类型：命令抓图JPEG图片类型</summary>
		public const uint IMAGE_TYPE_JPEG_CAPTURE = 0xFFFF0102;
		/// <summary>图片类型：线圈抓图JPEG图片类型</summary>
		public const uint IMAGE_TYPE_JPEG_LPR = 0xFFFF0103;

		/// <summary>设备类型：无效设备类型</summary>
		public const uint DEV_TYPE_UNKNOWN = 0x00000000;
		/// <summary>设备类型：2MB一次性设备</summary>
		public const uint DEV_TYPE_HVCAM_200W = 0x00000001;
		/// <summary>设备类型：5MB一次性设备</summary>
		public const uint DEV_TYPE_HVCAM_500W = 0x00000002;
		/// <summary>设备类型：单相机设备</summary>
		public const uint DEV_TYPE_HVSIGLE = 0x00000004;
		/// <summary>设备类型：2MB相机设备</summary>
		public const uint DEV_TYPE_HVCAM_SINGLE = 0x00000008;
		/// <summary>设备类型：2MB相机设备</summary>
		public const uint DEV_TYPE_HVCAMERA = 0x00000010;
		/// <summary>设备类型：水星设备</summary>
		public const uint DEV_TYPE_HVMERCURY = 0x00000020;
		/// <summary>设备类型：地球机</summary>
		public const uint DEV_TYPE_HVEARTH = 0x00000040;
		/// <summary>设备类型：金星机</summary>
		public const uint DEV_TYPE_HVVENNUS = 0x00000080;
		/// <summary>设备类型：木星机</summary>
		public const uint DEV_TYPE_HVJUPITER = 0x00000100;
		/// <summary>设备类型：雷达机</summary>
		public const uint DEV_TYPE_HVITTS = 0x00000200;
		/// <summary>设备类型：土星机</summary>
		public const uint DEV_TYPE_HVSATURN = 0x00000400;
		/// <summary>设备类型：人脸/行人设备</summary>
		public const uint DEV_TYPE_HVVFR = 0x00000800;
		/// <summary>设备类型：土星二</summary>
		public const uint DEV_TYPE_HVSATURN2 = 0x00001000;
		/// <summary>设备类型：设备类型全集</summary>
		public const uint DEV_TYPE_ALL = 0x0000FFFF;

		/// <summary>协议类型0</summary>
		public const int PROTOCOL_VERSION_1 = 0;
		/// <summary>协议类型1</summary>
		public const int PROTOCOL_VERSION_2 = 1;
		/// <summary>协议类型MERCURY</summary>
		public const int PROTOCOL_VERSION_MERCURY = 2;
		/// <summary>协议类型EARTH</summary>
		public const int PROTOCOL_VERSION_EARTH = 3;
		#endregion

		/// <summary>
		/// Private and const, so only members of ISDKDevice, in any of its partial declarations,
		/// can use it, and the compiler substitutes the literal at each use.
		/// </summary>
		private const string DEVICESDKLOG = "DeviceSDK";

		#region SDK
		/// <summary>
		/// Each binding resolves HvDevice.dll and its named export on first call, not when the
		/// class loads; a missing library raises DllNotFoundException and a missing export
		/// EntryPointNotFoundException at that call. Cdecl must match the export's convention or
		/// the stack is left unbalanced. nStreamId selects which stream the frame rate applies to,
		/// and nFps goes through as given with no range check here.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetStreamFps(IntPtr hHandle, int nStreamId, int nFps);

		/// <summary>
		/// The H.264 settings for the first stream (rate-control type, bit rate, I-frame interval)
		/// each have a Second counterpart further down with the same argument shape, so the two
		/// streams are configured by separate calls.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetH264BitRateControl(IntPtr hHandle, int nType);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetH264BitRate(IntPtr hHandle, int nBitRate);

		/// <summary>
		/// Setting and reading the interval are separate exports; the Get form that follows takes a
		/// ref int that native code writes into.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetH264IFrameInterval(IntPtr hHandle, int nValue);

		/// <summary>
		/// nValue is passed by reference, so native code gets a pointer to the caller's int and
		/// overwrites it; the C# variable must be assigned before the call, and if nothing is
		/// written it keeps its old value.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetH264IFrameInterval(IntPtr hHandle, ref int nValue);

		/// <summary>
		/// The second stream's bit rate, interval and rate control mirror the first-stream calls
		/// above, one export per setting and direction.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetH264SecondBitRate(IntPtr hHandle, int nBitRate);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetH264SecondBitRate(IntPtr hHandle, ref int nBitRate);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetH264SecondIFrameInterval(IntPtr hHandle, int nValue);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetH264SecondIFrameInterval(IntPtr hHandle, ref int nValue);

		/// <summary>
		/// Sets a fixed JPEG compression rate; the automatic compression switch and its max rate,
		/// min rate and target image size are separate calls further down.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetJpegCompressRate(IntPtr hHandle, int nJpegCompressRate);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetH264SecondRateControl(IntPtr hHandle, int nType);

		/// <summary>
		/// All OSD calls are keyed by nStreamId, so each stream keeps its own overlay settings.
		/// Flags such as fOSDEnable are plain ints, so whatever integer the caller passes reaches
		/// native code unchanged, with no bool conversion.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetOSDEnable(IntPtr hHandle, int nStreamId, int fOSDEnable);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetOSDTimeEnable(IntPtr hHandle, int nStreamId, int Enable);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetOSDPlateEnable(IntPtr hHandle, int nStreamId, int Enable);

		/// <summary>
		/// The position is two separate ints; no bounds against the image size are checked on this
		/// side.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetOSDPos(IntPtr hHandle, int nStreamId, int nPosX, int nPosY);

		/// <summary>
		/// Colour travels as three separate int channels plus a font size, and nothing here clamps
		/// them, so out-of-range numbers reach the native side as given.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetOSDFont(IntPtr hHandle, int nStreamId, int nFontSize, int nColorR, int nColorG, int nColorB);

		/// <summary>
		/// szText is a byte[], to which CharSet.Ansi does not apply: the bytes reach native code
		/// exactly as the caller encoded them, pinned in place for the call, and no length is
		/// passed with them.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetOSDText(IntPtr hHandle, int nStreamId, byte[] szText);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetCVBDisPlayMode(IntPtr hHandle, int nMode);

		/// <summary>
		/// Manual shutter and gain are single ints; the AGC calls below set the automatic ranges
		/// (shutter and gain minimum and maximum) and a light baseline, while the AGC switch is its
		/// own call.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetManualShutter(IntPtr hHandle, int nShutter);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetManualGain(IntPtr hHandle, int nGain);

		/// <summary>
		/// The white-balance switch and the manual R, G, B gains are separate exports, so sending
		/// gains does not by itself change the switch.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetAWBEnable(IntPtr hHandle, int nEnable);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetManualRGB(IntPtr hHandle, int nGainR, int nGainG, int nGainB);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetAGCEnable(IntPtr hHandle, int nEnable);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetAGCLightBaseLine(IntPtr hHandle, int nLightBaseLine);

		/// <summary>
		/// Zone is a blittable int[] passed as a pointer to its first element with no length
		/// argument, so for both this setter and HVAPI_GetAGCZone the array must already hold as
		/// many elements as the native code reads or writes; the getter's results land directly in
		/// the pinned array.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetAGCZone(IntPtr hHandle, int[] Zone);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetAGCZone(IntPtr hHandle, int[] Zone);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetAGCParam(IntPtr hHandle, int nShutterMin, int nShutterMax, int nGainMin, int nGainMax);

		/// <summary>
		/// Unlike HVAPI_GetLUT, this array has no [In, Out], so it is marshaled toward native code
		/// only; nTableLen tells the native side how many CHvPoint entries to read and should not
		/// exceed the array's length.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetLUT(IntPtr hHandle, CHvPoint[] rgLUTTable, int nTableLen);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetBrightness(IntPtr hHandle, int nBrightness);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetContrast(IntPtr hHandle, int nContrast);

		/// <summary>
		/// Edge enhancement, sharpness, saturation and the rest of this run are one int per call;
		/// where a feature has both a switch and a strength, they are separate exports that must
		/// each be called.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetEdgeEnhance(IntPtr hHandle, int fEnable);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetSharpnessEnable(IntPtr hHandle, int fEnable);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetSharpness(IntPtr hHandle, int Sharpness);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetSaturation(IntPtr hHandle, int nSaturation);

		/// <summary>
		/// WDR, denoise, gamma and 2D denoise each split into an enable call and a level, mode or
		/// strength call; setting a level does not send an enable.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetWDREnable(IntPtr hHandle, int fEnable);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetWDRLevel(IntPtr hHandle, int nLevel);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetDeNoiseTNFEnable(IntPtr hHandle, int fEnable);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetDeNoiseSNFEnable(IntPtr hHandle, int fEnable);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetDeNoiseMode(IntPtr hHandle, int nMode);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetDeNoiseLevel(IntPtr hHandle, int nLevel);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetFilterMode(IntPtr hHandle, int nMode);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetCtrlCplEnable(IntPtr hHandle, int fEnable);

		/// <summary>
		/// DC-IRIS is switched here; the zoom and shrink exports that follow take only the handle,
		/// so each call is one step with no amount argument.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetDCIRIS(IntPtr hHandle, int fEnable);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_ZoomDCIRIS(IntPtr hHandle);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_ShrinkDCIRIS(IntPtr hHandle);

        /// <summary>
        /// Every string is explicitly LPStr, the same null-terminated ANSI conversion CharSet.Ansi
        /// would apply; the address text is passed as the caller wrote it, with no parsing or
        /// validation in managed code.
        /// </summary>
        [DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern HRESULT HVAPI_SetIPInfo(IntPtr hHandle, [MarshalAs(UnmanagedType.LPStr)]string szIP, [MarshalAs(UnmanagedType.LPStr)]string szMask,
            [MarshalAs(UnmanagedType.LPStr)]string szGateWay, [MarshalAs(UnmanagedType.LPStr)]string szDNS);

		/// <summary>
		/// The multicast switch is an int flag like the other enable parameters.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetRTSPMulticastEnable(IntPtr hHandle, int fEnable);

		/// <summary>
		/// Time is sent as seven separate ints down to milliseconds, so a DateTime must be split
		/// into fields first; nothing here converts time zones, and HVAPI_SetTimeZone takes the
		/// zone as its own int.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetTime(IntPtr hHandle, int nYear, int nMon, int nDay, int nHour, int nMin, int nSec, int mSec);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetTimeZone(IntPtr hHandle, int nZoneNum);

		/// <summary>
		/// The NTP server is an ANSI string, while the update interval further down is an unsigned
		/// millisecond count: one hour is 3600000, and casting a negative C# int into it would
		/// wrap, -1 becoming 4294967295.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetNTPServerIP(IntPtr hHandle, string ServerName);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetNTPEnable(IntPtr hHandle, int fEnable);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetNTPServerUpdateInterval(IntPtr hHandle, uint dw32UpdateIntervalMS);

		/// <summary>
		/// HVAPI_SetOCGate, HVAPI_SetColor and the following denoise and gamma switches all take
		/// one int after the handle.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetOCGate(IntPtr hHandle, int fEnable);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetColor(IntPtr hHandle, int nValue);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_Set2DDeNoiseEnable(IntPtr hHandle, int fEnable);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_Set2DDeNoiseStrength(IntPtr hHandle, int nValue);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetGammaEnable(IntPtr hHandle, int fEnable);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetGammaStrength(IntPtr hHandle, int nValue);

		/// <summary>
		/// HVAPI_ResetDevice takes a mode int; the two restore calls after it take only the handle,
		/// so which parameters they restore is decided entirely on the device.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_ResetDevice(IntPtr hHandle, int nRetsetMode);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_RestoreDefaultParam(IntPtr hHandle);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_RestoreFactoryParam(IntPtr hHandle);

		/// <summary>
		/// The struct is passed by reference, so its fields are marshaled in and back out;
		/// CDevBasicInfo's layout must match the native structure exactly or fields land in the
		/// wrong places. The same applies to the state, video, camera and OSD structs read below.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetDevBasicInfo(IntPtr Handle, ref CDevBasicInfo pbasicInfo);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetRunMode(IntPtr hHandle, ref int nRunMode);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetDevState(IntPtr hHandle, ref CDevState pState);

		/// <summary>
		/// HVAPI_GetResetCount returns its number through a ref int, which the caller must
		/// initialise before the call as C# requires.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetResetCount(IntPtr Handle, ref int pnResetCount);

		/// <summary>
		/// The report and log readers share one shape: a caller-allocated byte[] and a ref int
		/// length. The byte array is pinned, so native writes land in it directly; the ref int
		/// carries the caller's number in and whatever native code writes back out. Turning the
		/// bytes into text is left to the caller.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetResetReport(IntPtr Handle, byte[] ReportBuf, ref int pnBufLen);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetLog(IntPtr hHandle, byte[] Logs, ref int nLen);

		/// <summary>
		/// The Ex form adds a Level int after the length; otherwise it is called the same way as
		/// HVAPI_GetLog.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetLogEx(IntPtr hHandle, byte[] Logs, ref int nLen, int Level);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetVideoState(IntPtr Handle, ref CVideoState pVideoState);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetCameraState(IntPtr hHandle, ref CCameraState pCameraState);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetCameraBasicInfo(IntPtr hHandle, ref CCameraBasicInfo pCameraBasicInfo);

		/// <summary>
		/// Besides the buffer and its ref length, a second ref int receives a check result, so both
		/// must be initialised variables.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetHddCheckReport(IntPtr hHandle, byte[] szReport, ref int piReportLen, ref int piCheckRet);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetOSDInfo(IntPtr Handle, int nStreamId, ref COSDInfo pOSDInfo);

		/// <summary>
		/// [In, Out] makes the marshaler copy CHvPoint elements back after the call even when the
		/// type is not blittable; nTableLen goes in and comes back by reference, so read it
		/// afterwards rather than assuming every element was filled.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetLUT(IntPtr Handle, [In, Out]CHvPoint[] rgLUTTable, ref int nTableLen);

		/// <summary>
		/// User names and passwords are converted to ANSI in the system code page, so characters
		/// that page cannot represent are replaced before the device sees them.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_Login(IntPtr hHandle, string szUserName, string szPassword);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_AddUser(IntPtr hHandle, string szUserName, string szPassword, int nAuthority);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_DelUser(IntPtr hHandle, string szUserName);

		/// <summary>
		/// [In, Out] lets CUserInfo entries written by native code come back into the managed
		/// array; nUserCount is passed both ways, so its value after the call is the count the
		/// native side reports.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetUsersList(IntPtr hHandle, [In, Out]CUserInfo[] rgUserInfo, ref int nUserCount);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_ModUser(IntPtr hHandle, string szUserName, string szOldPassword, string szNewPassword);

		/// <summary>
		/// The caller allocates pCapImage; pnImageSize is passed both ways, so its value after the
		/// call, not the array's length, is what the native side reports.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_TriggerImage(IntPtr hHandle, [In, Out]byte[] pCapImage, ref int pnImageSize);

		/// <summary>
		/// Takes only the handle and returns only an HRESULT, so no image comes back through this
		/// call.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SoftTriggerCapture(IntPtr hHandle);

		/// <summary>
		/// nCom picks the port and fEnable switches the check, both as plain ints.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_StartCOMCheck(IntPtr hHandle, int nCom, int fEnable);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetGrayImageEnable(IntPtr hHandle, int fEnable);

		/// <summary>
		/// The delay is an unsigned millisecond count, so a C# int must be cast and a negative one
		/// would wrap to a very large delay.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetACSync(IntPtr hHandle, int nLevel, uint dw32DelayMS);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetTraceRank(IntPtr hHandle, int nLevel);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_StartCameraTest(IntPtr hHandle);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetDebugJpegStatus(IntPtr hHandle, int fEnable);

		/// <summary>
		/// The automatic JPEG compression switch is separate from its parameters: the next call
		/// sets maximum rate, minimum rate and image size, and neither call implies the other.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetAutoJpegCompressEnable(IntPtr hHandle, int fEnable);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetAutoJpegCompressParam(IntPtr hHandle, int nMaxCompressRate, int nMinCompressRate, int nImageSize);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetImageEnhancementEnable(IntPtr hHandle, int fEnable);

		/// <summary>
		/// These status readers pair a byte[] with a ref int named fEnable; that int is passed by
		/// reference and may be rewritten by native code, and the array is pinned so its text lands
		/// in place.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetRunStatusString(IntPtr hHandle, byte[] szRunStatusString, ref int fEnable);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetHDDStatus(IntPtr hHandle, byte[] szStatus, ref int fEnable);

		/// <summary>
		/// TG, F1, EXP and ALM each have a Set/Get pair; F1, EXP and ALM carry polarity and type as
		/// two ints, and their getters return both through ref ints, so passing the variables read
		/// by Get straight to Set writes back the same values.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetTGIO(IntPtr hHandle, int nValue);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetTGIO(IntPtr hHandle, ref int nValue);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetF1IO(IntPtr hHandle, int nPolarity, int nType);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetF1IO(IntPtr hHandle, ref int nPolarity, ref int nType);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetEXPIO(IntPtr hHandle, int nPolarity, int nType);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetEXPIO(IntPtr hHandle, ref int nPolarity, ref int nType);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetALMIO(IntPtr hHandle, int nPolarity, int nType);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetALMIO(IntPtr hHandle, ref int nPolarity, ref int nType);

		/// <summary>
		/// Both corners are CHvPoint passed by value, so the marshaler copies each struct onto the
		/// native call with nothing written back.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetMJPEGRect(IntPtr hHandle, CHvPoint TopLeft, CHvPoint BottomRight);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetColorGradation(IntPtr hHandle, int nValue);

		/// <summary>
		/// Here the IP is a packed uint rather than text, unlike HVAPI_SetIPInfo, and the port is a
		/// plain int.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetVedioRequestControl(IntPtr hHandle, int enable, uint dwIP, int nPort);

		/// <summary>
		/// The AE scene mode has a Set/Get pair; the getter writes through a ref int.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetAEScene(IntPtr hHandle, int mode);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetAEScene(IntPtr hHandle, ref int mode);

		/// <summary>
		/// The name is read into a caller-allocated byte[] with a ref int length, but written from
		/// a string, which CharSet.Ansi converts to the system code page.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetCustomizedDevName(IntPtr hHandle, byte[] DevName, ref int DevNameLen);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetCustomizedDevName(IntPtr hHandle, string DevName);

		/// <summary>
		/// These capture-image settings each take nEnable plus a value, so one call both switches
		/// the manual setting and supplies its number; HVAPI_SetCaptureAutoParamEnable is the
		/// separate automatic switch, read back by its Get counterpart.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetManualCaptureRGB(IntPtr hHandle, int nEnable, int nGainR, int nGainG, int nGainB);

        [DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern HRESULT HVAPI_SetCaptureAutoParamEnable(IntPtr hHandle, int nEnable);

        [DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern HRESULT HVAPI_GetCaptureAutoParamEnable(IntPtr hHandle, ref int nEnable);

        [DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern HRESULT HVAPI_SetManualCaptureShutter(IntPtr hHandle, int nEnable, int nShutter);

        [DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern HRESULT HVAPI_SetManualCaptureGain(IntPtr hHandle, int nEnable, int nGain);

        [DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern HRESULT HVAPI_SetManualCaptureSharpen(IntPtr hHandle, int nEnable,int nSharpen);

		/// <summary>
		/// HVAPI_SetExpPluseWidth takes one int after the handle.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetExpPluseWidth(IntPtr hHandle, int nValue);

		/// <summary>
		/// The face data goes as a pinned byte[] with an explicit unsigned length and a count nNum;
		/// dwDataLen should not exceed the array's length, since native code reads that many bytes
		/// from the pointer.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetFaceDataAdv(IntPtr hHandle, int nNum, byte[] szUploadDate, uint dwDataLen);

		/// <summary>
		/// AWB work mode, automatic camera control and H.264 resolution each have a setter here and
		/// a ref int getter just below.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetAWBWorkMode(IntPtr hHandle, int nEnable);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetAutoControlCammeraEnable(IntPtr hHandle, int nEnable);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetH264Resolution(IntPtr hHandle, int nEnable);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetAWBWorkMode(IntPtr hHandle, ref int nEnable);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetAutoControlCammeraEnable(IntPtr hHandle, ref int nEnable);

        [DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern HRESULT HVAPI_GetH264Resolution(IntPtr hHandle, ref int nEnable);
 
        /// <summary>
        /// The MJPEG overlay switch is an int like the other enable flags.
        /// </summary>
        [DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetMJPEGOverlay(IntPtr hHandle, int nEnable);

		/// <summary>
		/// nFinish is written by native code through a ref int; only the value after the call
		/// carries the status.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetAutoFocusStatus(IntPtr hHandle, ref int nFinish);

		/// <summary>
		/// Trigger output settings travel as five ints (enable, coupling, output type, polarity,
		/// pulse width), and the Get form and the alarm pair below return the same five through ref
		/// ints.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetF1TriggerOut(IntPtr hHandle, int nEnable, int nCoupling, int nOutputType, int nPolarity, int nPulseWidth);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetF1TriggerOut(IntPtr hHandle, ref int nEnable, ref int nCoupling, ref int nOutputType, ref int nPolarity, ref int nPulseWidth);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetAlarmTriggerOut(IntPtr hHandle, int nEnable, int nCoupling, int nOutputType, int nPolarity, int nPulseWidth);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetAlarmTriggerOut(IntPtr hHandle, ref int nEnable, ref int nCoupling, ref int nOutputType, ref int nPolarity, ref int nPulseWidth);

		/// <summary>
		/// The trigger call gives back only an HRESULT; the installation status comes from the
		/// separate status call through its ref int.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_TriggerAssistantInstallation(IntPtr hHandle);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetAssistantInstallationStatus(IntPtr hHandle, ref int nStatus);

		/// <summary>
		/// Plate mode and scene mode each have a setter taking an int and a getter writing through
		/// a ref int.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetPlateMode(IntPtr hHandle, ref int piValue);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetPlateMode(IntPtr hHandle, int iValue);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_SetSceneMode(IntPtr hHandle, int iValue);

		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetSceneMode(IntPtr hHandle, ref int piValue);

		/// <summary>
		/// Only the pinned array is passed, with no length, so it must already be as large as
		/// native code writes.
		/// </summary>
		[DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern HRESULT HVAPI_GetCurPlatePos(IntPtr hHandle, byte[] pbValue);

        /// <summary>
        /// EntryPoint binds this C# name to the export spelled HVAPI_InportNameList, so changing
        /// that string breaks the binding at first call. The lists are IntPtr, so the marshaler
        /// copies nothing: the caller supplies unmanaged memory, for example from
        /// Marshal.AllocHGlobal, and frees it afterwards.
        /// </summary>
        [DllImport("HvDevice.dll", EntryPoint = "HVAPI_InportNameList", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern HRESULT HVAPI_ImportNameList(IntPtr hHandle, IntPtr szWhiteList, int uWhiteListSize, IntPtr szBlackList, int uBlackListSize);

        /// <summary>
        /// Here even the sizes are IntPtr, so they are addresses the caller supplies in unmanaged
        /// memory, not plain counts; values written by native code must be read back from those
        /// addresses with Marshal.
        /// </summary>
        [DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern HRESULT HVAPI_GetNameList(IntPtr hHandle, IntPtr szWhiteList, IntPtr iWhiteListSize, IntPtr szBlackList, IntPtr iBlackListSize);

        /// <summary>
        /// Unlike the import and get calls, adding and deleting take a managed byte[] with an int
        /// size, pinned for the call.
        /// </summary>
        [DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern HRESULT HVAPI_AddNameList(IntPtr hHandle, byte[] szWhiteList, int uWhiteListSize);

        [DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern HRESULT HVAPI_DelNameList(IntPtr hHandle, byte[] szWhiteList, int uWhiteListSize);

        /// <summary>
        /// The plate goes in as a byte[] with its size, while the result goes to the IntPtr buffer,
        /// which the caller allocates with the size given in uAvailablePeriodSize.
        /// </summary>
        [DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern HRESULT HVAPI_GetNameListAvailablePeriod(IntPtr hHandle, byte[] szPlate, int uPlateSize, IntPtr ptrAvailablePeriod, int uAvailablePeriodSize);

        /// <summary>
        /// A bool parameter without MarshalAs is marshaled as a four-byte Win32 BOOL, so true
        /// arrives as 1 and false as 0.
        /// </summary>
        [DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern HRESULT HVAPI_DisplayTestType(IntPtr hHandle, int nLeyType, bool fSaveConfig);

        [DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern HRESULT HVAPI_AudioTest(IntPtr hHandle);

        [DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern HRESULT HVAPI_SetLedTest(IntPtr hHandle, int nOnOff);

        [DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern HRESULT HVAPI_TriggerSignal(IntPtr hHandle, int iVideoID); //侦测模拟触发

        [DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern HRESULT HVAPI_TriggerDropSignal(IntPtr hHandle);  //模拟扔包触发

        /// <summary>
        /// The DNS address is read into caller-provided unmanaged memory given by IntPtr and
        /// length, but written from a managed byte[] with its length.
        /// </summary>
        [DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern HRESULT HVAPI_GetDNSIP(IntPtr hHandle, IntPtr szDnsIp, int iIPLen);

        [DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern HRESULT HVAPI_SetDNSIP(IntPtr hHandle, byte[] szDnsIp, int iIPLen);

        /// <summary>
        /// StartPing and StopPing are separate exports, so a started ping is ended only by the stop
        /// call.
        /// </summary>
        [DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern HRESULT HVAPI_StartPing(IntPtr hHandle, byte[] szDomainOrIP, int iDomainOrIP);

        [DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern HRESULT HVAPI_StopPing(IntPtr hHandle);

        [DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern HRESULT HVAPI_StartTestNet(IntPtr hHandle);

        /// <summary>
        /// Both lookups are paged by iPage and write into unmanaged buffers the caller allocates
        /// and sizes by the length argument.
        /// </summary>
        [DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern HRESULT HVAPI_GetCarInfo(IntPtr hHandle, int iPage, byte[] Plate,int iPlateLen, IntPtr szCarInfo, int iCarInfoLen);

        [DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern HRESULT HVAPI_GetPassRuler(IntPtr hHandle,int iPage, IntPtr szPassRuler, int iPassRulerLen);

        /// <summary>
        /// The plate is passed as raw bytes with an explicit length, so the caller picks its text
        /// encoding.
        /// </summary>
        [DllImport("HvDevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern HRESULT HVAPI_SoftTriggerCaptureByPlate(IntPtr hHandle, byte[] Plate,int iPlateLen);


        /// <summary>
        /// SuppressUnmanagedCodeSecurity removes the per-call stack walk for unmanaged code
        /// permission under code access security. The count comes back through an out uint, so no
        /// initial value is needed, and no handle is passed.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPI_SearchDeviceCount(out uint pdwDeviceCount);

        /// <summary>
        /// 获取设备的地址信息.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPI_GetDeviceAddr(uint dwIndex, ref ulong dw64MacAddr, ref uint dwIP, ref uint dwMask, ref uint dwGateWay);

        /// <summary>
        /// [In, Out] copies the CDevBasicInfo entries written by native code back into the array;
        /// pnDevCount goes in and comes back by reference, so only its value after the call shows
        /// how many entries were reported.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern HRESULT HVAPI_SearchDeviceEx([In, Out]CDevBasicInfo[] rgDevInfo, ref int pnDevCount);

        /// <summary>
        /// The MAC is a 64-bit unsigned value and the addresses are uints, all by value; no handle
        /// is passed, so the target device is named by MAC alone. The Ex variant below has the same
        /// signature.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        //根后网卡MAC获取对应IP
        private static extern HRESULT HVAPI_SetIPByMacAddr(ulong dw64MacAddr, uint dwIP, uint dwMask, uint dwGateway);

		[DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		[SuppressUnmanagedCodeSecurity]
		private static extern HRESULT HVAPI_SetIPByMacAddrEx(ulong dw64MacAddr, uint dwIP, uint dwMask, uint dwGateway);

		/// <summary>
		/// Takes an int index and a caller-sized Byte[] rather than a handle, so native code can
		/// fill the pinned array directly up to iBufLen.
		/// </summary>
		[DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		[SuppressUnmanagedCodeSecurity]
		private static extern HRESULT HVAPI_GetDeviceInfoEx(int iIndex, Byte[] lpExtInfo, int iBufLen);

		/// <summary>
		/// The IP is an LPStr string and the type comes back through a ref uint, the same type as
		/// the DEV_TYPE_ constants.
		/// </summary>
		[DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		[SuppressUnmanagedCodeSecurity]
		private static extern HRESULT HVAPI_GetDevTypeEx([MarshalAs(UnmanagedType.LPStr)]string pcIP, ref uint iDeviceType);

        /// <summary>
        /// EntryPoint binds this name to the export HVAPI_OpenChannel. The returned IntPtr is the
        /// hHandle the other bindings take; being a raw IntPtr with no SafeHandle, nothing releases
        /// it automatically, so HVAPI_CloseEx must be called and the handle not used afterwards.
        /// </summary>
        [DllImport("HvDevice.dll", EntryPoint = "HVAPI_OpenChannel", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern IntPtr HVAPI_OpenEx(string szIp, string szApiVer, int nAddedPortNum);

        /// <summary>
        /// Releases a handle from HVAPI_OpenEx; the handle value is passed as is, so the caller
        /// must not reuse it after this call.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPI_CloseEx(IntPtr hHandle);

        /// <summary>
        /// HVAPI_GetProtocolVersionEx below names the same export through EntryPoint, so both C#
        /// methods reach one native function with one signature.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPI_GetXmlVersionEx(IntPtr hHandle, out PROTOCOLVERSION Protol);

		[DllImport("HvDevice.dll", EntryPoint = "HVAPI_GetXmlVersionEx", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		[SuppressUnmanagedCodeSecurity]
		private static extern HRESULT HVAPI_GetProtocolVersionEx(IntPtr hHandle, out PROTOCOLVERSION Protol);

        /// <summary>
        /// nStreamType and pdwConnStatus are uints like the CONN_TYPE_ and CONN_STATUS_ constants;
        /// the status comes back through out, so it needs no initial value.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPI_GetConnStatusEx(IntPtr hHandle, uint nStreamType, out uint pdwConnStatus);

        /// <summary>
        /// fIsReset is marshaled as a four-byte BOOL and controls whether the native count is reset
        /// during the read.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPI_GetReConnectTimesEx(IntPtr hHandle, uint nStreamType, out uint pdwReConnectTimes, bool fIsReset);

        /// <summary>
        /// The command is raw bytes chosen by the caller; the reply goes into szRetBuf up to
        /// nBufLen, and pnRetLen, an out value, reports how much native code wrote.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPI_ExecCmdEx(IntPtr hHandle , byte[] szCmd, byte[] szRetBuf, int nBufLen, out int pnRetLen);

        /// <summary>
        /// [In, Out] on a byte[] keeps it pinned and shared with native code; nBufLen is the
        /// capacity and nRetLen, written by native code, is the length to read back.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPI_GetParamEx(IntPtr hHandle, [In,Out] byte[] XMLDoc, int nBufLen, out int nRetLen);

        /// <summary>
        /// Only the array pointer is passed, with no length argument.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPI_SetParamEx(IntPtr hHandle, byte[] XMLDoc);

        /// <summary>
        /// dwFileSize is an unsigned byte count and should not exceed the array's length, since
        /// native code reads that many bytes from the pinned buffer.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPI_SendControllPannelUpdateFileEx(IntPtr hHandle, byte[] pUpdateFileBuffer, uint dwFileSize);

        /// <summary>
        /// pFunc is a raw function pointer, typically from Marshal.GetFunctionPointerForDelegate;
        /// the delegate behind it must stay referenced for as long as native code may call it, or
        /// the garbage collector can free it. iCallBackType is a uint like the CALLBACK_TYPE_
        /// constants, and szConnCmd goes as ANSI.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPI_SetCallBackEx(IntPtr hHandle, IntPtr pFunc, IntPtr pUserData, int iVideoID, uint iCallBackType, string szConnCmd);

        /// <summary>
        /// The same delegate lifetime rule applies to pFunc. The time window is two 64-bit
        /// millisecond values and dwRecvFlag is a uint like the H264_RECV_FLAG_ constants;
        /// reception continues until HVAPI_StopRecvH264Video.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPI_StartRecvH264Video(IntPtr hHandle, IntPtr pFunc, IntPtr pUserData, int iVideoID,
            ulong dw64BeginTimeMS, ulong dw64EndTimeMS, uint dwRecvFlag);

        /// <summary>
        /// Stops H.264 reception for the handle; only after this can a delegate passed to the start
        /// call be released.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPI_StopRecvH264Video(IntPtr hHandle);

        /// <summary>
        /// Same callback and flag pattern as H.264 but with no time window; the matching stop
        /// follows.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPI_StartRecvMJPEG(IntPtr hHandle, IntPtr pFunc, IntPtr pUserData, int iVideoID, uint dwRecvFlag);

        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPI_StopRecvMJPEG(IntPtr hHandle);

        /// <summary>
        /// Result reception adds dwStartIndex to the time window and flag, and HVAPI_StopRecvResult
        /// ends it.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPI_StartRecvResult(IntPtr hHandle, IntPtr pFunc, IntPtr pUserData, int iVideoID, ulong dw64BeginTimeMS,
            ulong dw64EndTimeMS, uint dwStartIndex, uint dwRecvFlag);

        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPI_StopRecvResult(IntPtr hHandle);

        /// <summary>
        /// Message and radar reception follow the same start/stop pairing; the radar start takes no
        /// video id or flag.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPI_StartRecvMsg(IntPtr hHandle, IntPtr pFunc, IntPtr pUserData, int iVideoID, uint dwRecvFlag);

        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPI_StopRecvMsg(IntPtr hHandle);

        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPI_StartRecvRadarData(IntPtr hHandle, IntPtr pFunc, IntPtr pUserData);

        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPI_StopRecvRadarData(IntPtr hHandle);

        /// <summary>
        /// No handle is passed, so nothing in the arguments ties this setting to any one opened
        /// device.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPI_SetDownloadRecordExtParam([MarshalAs(UnmanagedType.LPStr)]string ExtParam);

        /// <summary>
        /// DataLength is an unsigned byte count for the pinned array; the [In, Out] attributes keep
        /// it shared with native code during the call.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPI_SetRadarInfo(IntPtr hHandle, [In, Out]byte[] DataToSend, uint DataLength);

        /// <summary>
        /// The text goes as an ANSI string with position, data type, size and three colour ints,
        /// all by value.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPIUTILS_SetCharacterValue(IntPtr hHandle, string szCharacterDataBuff, int nTopLeftX, int nTopLeftY,
            int nDateType, int nSize, int nR, int nG, int nB);

        /// <summary>
        /// The live-video and history-video calls below share one argument shape: an unsigned style
        /// flag plus brightness, threshold and compression ints.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPI_SetEnhanceRedLightFlagEx(IntPtr hHandle, uint dwEnhanceStyle, int iBrightness, int iHubThreshold, int iCompressRate);

        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern HRESULT HVAPI_SetHistoryVideoEnhanceRedLightFlagEx(IntPtr hHandle, uint dwEnhanceStyle, int iBrightness,int iHubThreshold, int iCompressRate);

        /// <summary>
        /// pRetData is unmanaged memory the caller supplies; iBufLen goes in as its size and may
        /// come back changed, so read it after the call.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern HRESULT HVAPI_GetExtensionInfoEx(IntPtr hHandle, uint dwType, IntPtr pRetData, ref int iBufLen);

        /// <summary>
        /// Needs no handle: it reads the named item out of the appended string and writes it into
        /// the caller's byte[], whose length is passed so native code can stay within it.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern HRESULT HVAPIUTILS_GetRecordInfoFromAppenedStringEx(string szAppened, string szInfoName, byte[] szRetInfo, int iRetInfoBufLen);

        /// <summary>
        /// The XML comes in as an IntPtr, so it can be passed straight from native memory without
        /// copying into a managed string.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern HRESULT HVAPIUTILS_ParsePlateXmlStringEx(IntPtr pszXmlPlateInfo, byte[] pszPlateInfoBuf, int iPlateInfoBufLen);

        /// <summary>
        /// The small image comes in by pointer with its width and height; the bitmap goes into a
        /// caller-allocated byte[], and pnBitmapDataLen carries its size in and the written length
        /// back out.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern HRESULT HVAPIUTILS_SmallImageToBitmapEx(IntPtr pbSmallImageData, int nSmallImageWidth, int nSmallImageHeight, byte[] pbBitmapData, ref int pnBitmapDataLen);

        /// <summary>
        /// Same output pattern as the small-image conversion, but the input pointer is the only
        /// description of the source image.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern HRESULT HVAPIUTILS_BinImageToBitmapEx(IntPtr pbBinImageData, byte[] pbBitmapData, ref int pnBitmapDataLen);

        /// <summary>
        /// fIsNewXmlProtocol is marshaled as a four-byte BOOL; pszInfoValue is passed with no
        /// length, so it must already be large enough for the value native code writes.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern HRESULT HVAPIUTILS_GetExeCmdRetInfoEx(bool fIsNewXmlProtocol, string pszRetXmlStr, string pszCmdName, string pszInfoName, byte[] pszInfoValue);

        /// <summary>
        /// All six lens values come back through ref ints, so each variable must be initialised
        /// before the call.
        /// </summary>
        [DllImport("HvDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern HRESULT HVAPI_GetLensConfig(IntPtr hHandle, ref int LensID, ref int nErrorControl, ref int nLowZoom, ref int nHiZoom, ref int nFocus, ref int nIris);//获取镜头参数(金星独有接口)
        #endregion

        #region UPgradeDLL
        #region PocDLL
        /// <summary>
        /// These public bindings load HvUpgradeLib.dll, a library separate from HvDevice.dll, so
        /// either can be missing independently and fails only at its first call.
        /// </summary>
        [DllImport("HvUpgradeLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern HRESULT HVAPI_SendBroadcast();

        [DllImport("HvUpgradeLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern HRESULT HVAPI_SendMulticast(string szIP);

        /// <summary>
        /// The listeners take an ANSI IP string; listener start and the broadcast or multicast
        /// sends are separate calls.
        /// </summary>
        [DllImport("HvUpgradeLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern HRESULT HVAPI_StartBroadcastLister(string szIP);

        [DllImport("HvUpgradeLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern HRESULT HVAPI_StartMulticastLister(string szIP);

        /// <summary>
        /// As with the HvDevice.dll callbacks, the function behind pDeviceFoundCallBack must stay
        /// alive until HVAPI_StopDeviceFoundCallBack returns; pUserData is passed through as given.
        /// </summary>
        [DllImport("HvUpgradeLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern HRESULT HVAPI_StartDeviceFoundCallBack(IntPtr pDeviceFoundCallBack, IntPtr pUserData);

        [DllImport("HvUpgradeLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern HRESULT HVAPI_StopDeviceFoundCallBack();

        /// <summary>
        /// rgNetWorkInfo is marshaled as a pointer to one CNetWorkInfo, so managed code receives
        /// that one struct, while pnNetWorkCount reports the count through its own out parameter.
        /// </summary>
        [DllImport("HvUpgradeLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern HRESULT HVAPI_GetNetWorkIPInfo(out CNetWorkInfo rgNetWorkInfo, out int pnNetWorkCount);

        #endregion
        #endregion
    }
}
