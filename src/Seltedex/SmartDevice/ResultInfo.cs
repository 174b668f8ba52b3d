/*
 * Pairs a success flag with a message as an operation's outcome. The parameterless constructor
 * leaves Success false and Message null.
 */
namespace Seltedex.SmartDevice
{
    /// <summary>
    /// 操作结果：是否成功与提示信息
    /// </summary>
    public class ResultInfo
    {
        public bool Success { get; set; }
        public string Message { get; set; }

        public ResultInfo()
        {
        }

        public ResultInfo(bool success, string message)
        {
            Success = success;
            Message = message;
        }
    }
}
