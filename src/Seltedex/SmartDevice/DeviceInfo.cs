/*
 * Holds one device's network identity and login credentials. A search fills the address, serial
 * and type fields keyed by the upper-cased MAC, while a manual add fills only the IP and the
 * login.
 */
namespace Seltedex.SmartDevice
{
    /// <summary>
    /// 网络上搜索到的设备，或要添加的设备：地址、序列号、型号与登录用户
    /// </summary>
    public class DeviceInfo
    {
        public string IPAddr { get; set; }
        public string MACAddr { get; set; }
        public string MaskAddr { get; set; }
        public string GatewayAddr { get; set; }
        /// <summary>
        /// 序列号
        /// </summary>
        public string ProductNo { get; set; }
        /// <summary>
        /// 搜索结果不带设备名，未命名时为空串
        /// </summary>
        public string DeviceName { get; set; } = string.Empty;
        /// <summary>
        /// 型号代码
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// Used only when the device is added and logged in; a search never sets them.
        /// </summary>
        public string LoginUser { get; set; }
        public string LoginPasswd { get; set; }
    }
}
