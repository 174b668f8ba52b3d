/*
 * Drives DeviceManage the way the UI does: it builds DeviceCommand objects, submits them and waits
 * for NotifyCMDExcuted. All of this runs against a device answering on 127.0.0.1. One test
 * searches and changes the device's IP by MAC, then restores it. Another adds the device by IP,
 * downloads its INI by MAC and adds it again. A third tries an address where nothing answers.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Seltedex.SmartDevice;
using Xunit;

namespace DeviceConfigTool.Tests
{
    /// <summary>
    /// 设备管理对 SDK 替身（HvDevice）与相机替身：与 ParkingDeviceTests 同一集合，依次运行
    /// </summary>
    [Collection("Stand-ins")]
    public class DeviceManageTests
    {
        private static string NewFolder()
        {
            // Gives a new path that has not been created yet. The Guid in "N" form (32 hex digits,
            // no hyphens) keeps each test's folder apart from every other.
            return Path.Combine(Path.GetTempPath(), "DeviceManageTests_" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// 如界面那样提交命令，等 NotifyCMDExcuted 报告它；事件的结果与 IsSuccess 一致，Parameters 原样
        /// </summary>
        private static bool Run(DeviceManage manager, string key, object parameters)
        {
            DeviceCommand cmd = new DeviceCommand();
            cmd.CommandKey = key;
            cmd.Parameters = parameters;
            bool? reported = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // The handler matches by reference, so reports for any other command on the same
            // manager are ignored.
            DeviceManage.NotifyCMDExcute handler = (c, result) =>
            {
                if (c == cmd)
                {
                    reported = result;
                    done.Set();
                }
            };
            // Subscribed before ExcuteCommand, so a report raised during submission itself is not
            // missed.
            manager.NotifyCMDExcuted += handler;
            manager.ExcuteCommand(cmd);
            // WaitOne returns false after 60 seconds with no report, failing the test instead of
            // hanging it.
            Assert.True(done.WaitOne(60000));
            manager.NotifyCMDExcuted -= handler;
            Assert.Equal(cmd.IsSuccess, reported);
            // Assert.Same requires the very object that was passed in, not an equal copy.
            Assert.Same(parameters, cmd.Parameters);
            return cmd.IsSuccess;
        }

        [Fact]
        public void Search_lists_the_stand_in_device_and_EditIPByMAC_changes_the_IP_it_reports()
        {
            DeviceManage manager = new DeviceManage();
            Assert.True(Run(manager, "SearchDevice", ""));
            DeviceInfo info = Assert.Single(manager.OnlineDevices);
            Assert.Equal("127.0.0.1", info.IPAddr);
            Assert.Equal("00-1A-2B-3C-4D-5E", info.MACAddr);
            Assert.Equal("SN0000000001", info.ProductNo);

            // Saved before the change so the finally block can restore the first mask and gateway
            // along with 127.0.0.1.
            string mask = info.MaskAddr, gateway = info.GatewayAddr;
            DeviceInfo changed = null;
            // Assert.Same below expects the reported object to be the same DeviceInfo found by the
            // first search, updated in place rather than replaced.
            manager.OnlineDeviceInfoChanged += (d) => changed = d;
            try
            {
                Assert.True(Run(manager, "EditIPByMAC", new string[] { info.MACAddr, "127.0.0.9", "255.255.0.0", "127.0.0.254" }));
                Assert.True(Run(manager, "SearchDevice", ""));
                Assert.Same(info, changed);
                DeviceInfo after = Assert.Single(manager.OnlineDevices);
                Assert.Equal("127.0.0.9", after.IPAddr);
                Assert.Equal("255.255.0.0", after.MaskAddr);
                Assert.Equal("127.0.0.254", after.GatewayAddr);
            }
            finally
            {
                // Runs even when an assertion above fails, so later tests again find the device at
                // 127.0.0.1.
                Assert.True(Run(manager, "EditIPByMAC", new string[] { info.MACAddr, "127.0.0.1", mask, gateway }));
            }
        }

        [Fact]
        public void AddIPManually_adds_the_connected_device_and_a_command_by_its_MAC_acts_on_it()
        {
            DeviceManage manager = new DeviceManage();
            // A fresh folder per test. The added device's SavePath is expected to be this folder
            // joined with its IP.
            manager.AllDevicePath = NewFolder();
            Assert.True(Run(manager, "AddIPManually", "127.0.0.1"));
            SeltedexDevice device = Assert.Single(manager.Devices);
            try
            {
                Assert.True(device.Connected);
                Assert.Contains(device.Keys, k => k.Path == "System//TcpipCfg//CommIPAddr" && k.Value == "127.0.0.1");
                Assert.Equal(Path.Combine(manager.AllDevicePath, "127.0.0.1"), device.SavePath);

                // 批量页的下载INI：按 MAC 找到已添加的设备，INI 写进给定的文件夹
                string folder = NewFolder();
                Directory.CreateDirectory(folder);
                // Parameters are the MAC of an already added device and a target folder; exactly
                // one .ini file must appear there.
                Assert.True(Run(manager, "DownloadIniFile", new string[] { device.MAC, folder }));
                string ini = File.ReadAllText(Assert.Single(Directory.GetFiles(folder, "*.ini")));
                // The parameter whose path ends in CommIPAddr is written as that last path part, "
                // = ", its type, a colon and its value.
                Assert.Contains("CommIPAddr = STR:127.0.0.1", ini);

                // 同一台设备再添加不会重复
                Assert.True(Run(manager, "AddDevice4Batch", new DeviceInfo { IPAddr = "127.0.0.1", MACAddr = device.MAC, LoginUser = "admin", LoginPasswd = "admin" }));
                // Adding a device with the same MAC still reports success, yet Devices keeps its
                // single entry.
                Assert.Single(manager.Devices);
            }
            finally
            {
                // In finally so the added device is disposed even when an assertion fails.
                device.Dispose();
            }
        }

        [Fact]
        public void AddIPManually_of_an_address_where_no_device_answers_fails()
        {
            DeviceManage manager = new DeviceManage();
            manager.AllDevicePath = NewFolder();
            Assert.False(Run(manager, "AddIPManually", "127.0.0.2"));
            Assert.Empty(manager.Devices);
        }
    }
}
