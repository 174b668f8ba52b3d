/*
 * Reads NUL-terminated byte strings from unmanaged pointers and decodes them as UTF-8 or GB2312.
 * DetectXmlEncoding chooses between the two by inspecting the XML declaration.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DeviceConfigTool.CommonUtilityTool
{
    /// <summary>
    /// 字符集工具：SDK 返回的以 NUL 结尾的字符串按 UTF-8 或 GB2312 解码
    /// </summary>
    public static class CharsetUtil
    {
        /// <summary>
        /// XML 声明写明 UTF-8 时返回 Encoding.UTF8，否则返回 GB2312
        /// </summary>
        public static Encoding DetectXmlEncoding(IntPtr ptr)
        {
            byte[] bytes = ReadBytes(ptr);
            // Only the first 100 bytes are checked. Example: <?xml version="1.0"
            // encoding="UTF-8"?> has ?> after position 0 and contains utf-8, giving UTF8; text
            // without ?> gives GB2312.
            string head = Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 100));
            int end = head.IndexOf("?>");
            if (end > 0 && head.Substring(0, end).IndexOf("utf-8", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return Encoding.UTF8;
            }
            // GetEncoding("GB2312") needs the code-pages provider that App.OnStartup registers.
            return Encoding.GetEncoding("GB2312");
        }

        public static string Utf8PtrToString(IntPtr ptr)
        {
            return Encoding.UTF8.GetString(ReadBytes(ptr));
        }

        public static string IntPtrToGb2312String(IntPtr ptr)
        {
            return Encoding.GetEncoding("GB2312").GetString(ReadBytes(ptr));
        }

        /// <summary>
        /// Scans one byte at a time up to the first zero, which is not copied. A zero pointer gives
        /// an empty array and hence an empty string.
        /// </summary>
        private static byte[] ReadBytes(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
            {
                return new byte[0];
            }
            int len = 0;
            while (Marshal.ReadByte(ptr, len) != 0)
            {
                len++;
            }
            byte[] bytes = new byte[len];
            Marshal.Copy(ptr, bytes, 0, len);
            return bytes;
        }
    }
}
