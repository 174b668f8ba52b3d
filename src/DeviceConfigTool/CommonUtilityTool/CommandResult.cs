/*
 * Bundles an int return code with two strings; as a struct, a copy made on assignment changes
 * independently.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace DeviceConfigTool.CommonUtilityTool
{
    public struct CommandResult
    {
        public int RetCode;
        public string RetMsg;
        public string RawXml;
    }
}
