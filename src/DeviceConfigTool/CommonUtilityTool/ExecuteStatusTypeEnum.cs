/*
 * Two uint statuses: SUCCESS is zero, and FAIL sets all 32 bits, reading -1 when cast unchecked to
 * int.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace DeviceConfigTool.CommonUtilityTool
{
    //执行状态定义
    public enum ExecuteStatusTypeEnum : uint
    {
        SUCCESS = 0x00000000,
        FAIL = 0xFFFFFFFF,
    }
}
