/*
 * Checks IniHelper against Setting.ini in the test's base directory. A missing file gives the
 * default, and written values read back. A key absent from an existing section also gives the
 * default. The file is deleted before and after.
 */
using System;
using System.IO;
using DeviceConfigTool.CommonUtilityTool;
using Xunit;

namespace DeviceConfigTool.Tests
{
    public class IniHelperTests
    {
        [Fact]
        public void ModifyIpPage_preset_is_read_back_and_missing_keys_fall_back()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Setting.ini");
            File.Delete(path);
            Assert.Equal("192.168.1.100", IniHelper.Read("IP", "ALT1_IP", "192.168.1.100"));

            IniHelper.Write("IP", "ALT1_IP", "10.0.0.8");
            IniHelper.Write("Other", "X", "1");
            // Written under "ip" but read below as "IP" with key "alt1_mask", so section and key
            // names must match regardless of case.
            IniHelper.Write("ip", "ALT1_MASK", "255.255.0.0");

            Assert.Equal("10.0.0.8", IniHelper.Read("IP", "ALT1_IP", ""));
            Assert.Equal("255.255.0.0", IniHelper.Read("IP", "alt1_mask", ""));
            Assert.Equal("def", IniHelper.Read("IP", "ALT1_GATE", "def"));
            File.Delete(path);
        }
    }
}
