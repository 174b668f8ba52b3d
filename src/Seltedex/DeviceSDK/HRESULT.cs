using System.Runtime.InteropServices;

namespace Seltedex.DeviceSDK
{
    /// <summary>
    /// SDK 函数的返回值，4 字节：S_OK(0) 为成功，其余值都是失败。
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HRESULT
    {
        public const int S_OK = 0;

        public int Value;

        public bool Succeeded
        {
            get { return Value == S_OK; }
        }
    }
}
