namespace Seltedex.SmartDevice
{
    /// <summary>
    /// 设备连接状态
    /// </summary>
    public enum DeviceStatus
    {
        连接,
        未连接,
        断开,
        连接中,
        重连,
        停止
    }

    /// <summary>
    /// 后台线程状态
    /// </summary>
    public enum ThreadStatus
    {
        Running,
        Stop,
        Exit
    }

    /// <summary>
    /// 用户权限级别
    /// </summary>
    public enum SECURERANK
    {
        用户级
    }
}
