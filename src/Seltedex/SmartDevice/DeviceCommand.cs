/*
 * Carries one command between caller and executor: the caller fills CommandKey and Parameters, and
 * the executor sets IsSuccess after running it.
 */
namespace Seltedex.SmartDevice
{
    /// <summary>
    /// 设备命令：命令名、参数与执行后的提示
    /// </summary>
    public class DeviceCommand
    {
        public string CommandKey { get; set; }
        public object Parameters { get; set; }
        public string SuccessMessage { get; set; }
        public string FailMessage { get; set; }
        public bool IsSuccess { get; set; }
        public bool isKeyParameter { get; set; }
        public bool IsUpDateUI { get; set; }
    }
}
