/*
 * Log levels numbered 100 to 500 in steps of 100, so they compare by value, Debug lowest.
 */
using Newtonsoft.Json;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace DeviceConfigTool.CommonUtilityTool
{
    public enum LoggerLevel
    {
        Debug = 100,
        Info = 200,
        Warn = 300,
        Error = 400,
        Fatal = 500
    }
}
