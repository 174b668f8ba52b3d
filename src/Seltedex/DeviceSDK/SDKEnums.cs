namespace Seltedex.DeviceSDK
{
    /// <summary>
    /// 连接状态，取自 ISDKDevice 的 CONN_STATUS_* 常量
    /// </summary>
    public enum CONNECTSTATUS : uint
    {
        STATUS_UNKNOWN = ISDKDevice.CONN_STATUS_UNKNOWN,
        STATUS_NORMAL = ISDKDevice.CONN_STATUS_NORMAL,
        STATUS_DISCONN = ISDKDevice.CONN_STATUS_DISCONN,
        STATUS_RECONN = ISDKDevice.CONN_STATUS_RECONN,
        STATUS_RECVDONE = ISDKDevice.CONN_STATUS_RECVDONE
    }

    /// <summary>
    /// 连接类型，取自 CONN_TYPE_* 常量：H264 视频走视频连接，JPEG 流走抓图连接
    /// </summary>
    public enum CONNECTTYPE : uint
    {
        TYPE_H264VIDEO = ISDKDevice.CONN_TYPE_VIDEO,
        TYPE_JPEGSTREAM = ISDKDevice.CONN_TYPE_IMAGE
    }

    /// <summary>
    /// 识别结果类型，取自 RECORD_TYPE_* 常量（事件以字符串记录送出）
    /// </summary>
    public enum RESULTTYPE : uint
    {
        TYPE_NORMAL_PLATE = ISDKDevice.RECORD_TYPE_NORMAL,
        TYPE_HISTORY_PLATE = ISDKDevice.RECORD_TYPE_HISTORY,
        TYPE_EVENT = ISDKDevice.RECORD_TYPE_STRING,
        TYPE_INLEFT = ISDKDevice.RECORD_TYPE_INLEFT
    }

    /// <summary>
    /// 图片类型，取自 IMAGE_TYPE_* 常量
    /// </summary>
    public enum IMAGETYPE : uint
    {
        TYPE_JPEG_NORMAL = ISDKDevice.IMAGE_TYPE_JPEG_NORMAL,
        TYPE_JPEG_LPR = ISDKDevice.IMAGE_TYPE_JPEG_LPR
    }

    /// <summary>
    /// 视频类型，值为 VIDEO_TYPE_* 常量；代码未用到具体成员
    /// </summary>
    public enum VIDEOTYPE : uint
    {
    }

    /// <summary>
    /// 协议版本，值为 PROTOCOL_VERSION_* 常量；代码未用到具体成员
    /// </summary>
    public enum PROTOCOLVERSION
    {
    }
}
