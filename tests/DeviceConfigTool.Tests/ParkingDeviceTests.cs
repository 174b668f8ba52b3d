using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DBAccess;
using DeviceConfigTool.SmartDevice;
using Seltedex.DeviceSDK;
using Seltedex.SmartDevice;
using Stubs;
using Xunit;

namespace DeviceConfigTool.Tests
{
    /// <summary>
    /// 相机替身（TCP 9910、WebSocket 9904）：端口固定，用到它的测试类放在同一个集合里依次运行
    /// </summary>
    public class StandInFixture : IDisposable
    {
        /// <summary>
        /// The only plate the camera is started with; stored rows and text files are compared
        /// against it, and ResultProbe uses it as the plate of injected results.
        /// </summary>
        public const string Plate = "蓝京A12345";
        /// <summary>
        /// Written to the picture file the camera serves; the pushed-result test checks that the
        /// saved best snapshot is byte-for-byte equal to this array.
        /// </summary>
        public readonly byte[] Picture = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4, 0xFF, 0xD9 };
        public readonly CameraStandIn Camera;

        public StandInFixture()
        {
            // 程序启动时的同一步：GB2312 需要注册编码
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // A GUID in the name keeps each fixture run on its own temporary file.
            string picture = Path.Combine(Path.GetTempPath(), "StandInPicture_" + Guid.NewGuid().ToString("N") + ".jpg");
            File.WriteAllBytes(picture, Picture);
            // Started once here rather than per test, so every test in the collection uses one
            // server instance, and parameters saved by one test are held by that same server.
            Camera = CameraStandIn.Start(new[] { Plate }, picture);
        }

        public void Dispose()
        {
            Camera.Dispose();
        }
    }

    [CollectionDefinition("Stand-ins")]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
    }

    [Collection("Stand-ins")]
    public class ParkingDeviceTests
    {
        /// <summary>
        /// Injected by xUnit from the collection fixture; only its Picture bytes are read through
        /// it, because Plate is a constant.
        /// </summary>
        private readonly StandInFixture m_Fixture;

        public ParkingDeviceTests(StandInFixture fixture)
        {
            m_Fixture = fixture;
        }

        /// <summary>
        /// 如 DeviceManage 添加设备：新建、设存储目录、连接、登录、读参数
        /// </summary>
        private static ParkingDevice AddDevice()
        {
            ParkingDevice device = new ParkingDevice("127.0.0.1");
            // Each device gets its own folder under the temp directory, so result databases and
            // files written by one test never appear in another test's queries.
            device.SavePath = Path.Combine(Path.GetTempPath(), "ParkingDeviceTests_" + Guid.NewGuid().ToString("N"));
            // Each step's ResultInfo is asserted separately, so a failure shows whether connect,
            // login or the parameter read broke.
            Assert.True(device.ConnectDevice().Success);
            Assert.True(device.Login("admin", "admin").Success);
            Assert.True(device.InitDeviceInfo(false).Success);
            return device;
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // The deadline is 20 seconds from the first call. The condition is re-checked every
            // 100 ms, and false is returned instead of throwing, so the caller's Assert reports
            // the timeout.
            DateTime until = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                if (DateTime.Now > until)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>
        /// 经命令队列执行，等 NotifyCMDExcuted 报告结果
        /// </summary>
        private static bool Execute(ParkingDevice device, DeviceCommand cmd)
        {
            // Nullable so that "not reported yet" stays distinct from a reported failure (false).
            bool? result = null;
            SeltedexDevice.NotifyCMDExcute handler = (sender, done, isSuccess) =>
            {
                // Reference comparison: completions reported for any other command object are
                // ignored.
                if (done == cmd)
                {
                    result = isSuccess;
                }
            };
            // Subscribed before SendCommand, so a completion raised right after the command is
            // queued is not missed.
            device.NotifyCMDExcuted += handler;
            try
            {
                Assert.True(device.SendCommand(cmd).Success);
                // If no completion for this command arrives before the WaitFor deadline, this
                // assertion fails instead of the method returning.
                Assert.True(WaitFor(() => result != null));
                return result.Value;
            }
            finally
            {
                // Removed in finally, so a failed assertion does not leave the handler attached to
                // the device.
                device.NotifyCMDExcuted -= handler;
            }
        }

        /// <summary>
        /// 不经相机：把一条结果放进结果队列，由结果处理直接处理
        /// </summary>
        private class ResultProbe : ParkingDevice
        {
            /// <summary>
            /// The base is constructed but never connected; results come only from Process.
            /// </summary>
            public ResultProbe() : base("127.0.0.1")
            {
                SavePath = Path.Combine(Path.GetTempPath(), "ParkingDeviceTests_" + Guid.NewGuid().ToString("N"));
                // Points the plate file writer at ResultSavePath, so text and image files land
                // beside the result database that the test opens.
                PlateDataFile.FilePath = ResultSavePath;
            }

            public void Process(string appendInfo, byte[] picture)
            {
                // Queues a result shaped like one read from the camera, with the current time in
                // Unix milliseconds and the given bytes as its last snapshot.
                ResultDataQueque.Add(new ResultData() { pcPlateNo = StandInFixture.Plate, pcAppendInfo = appendInfo,
                    dw64TimeMS = (ulong)DateTimeOffset.Now.ToUnixTimeMilliseconds(), pLastSnapshot = new ResultImage() { pbData = picture } });
                // Called synchronously on this instance, so the result is stored before Process
                // returns and the test can query the database right away.
                ProcessResultData(this);
            }
        }

        [Fact]
        public void Connected_device_reaches_status_connected_with_its_parameters_read()
        {
            using (ParkingDevice device = AddDevice())
            {
                // Status is polled until it reads 连接 instead of being read once, with a 20-second
                // limit.
                Assert.True(WaitFor(() => device.Status == DeviceStatus.连接));
                Assert.True(device.Connected);
                ParameterKey ip = device.Keys.Single(r => r.Path == "System//TcpipCfg//CommIPAddr");
                Assert.Equal("127.0.0.1", ip.Value);
                Assert.Contains(device.Keys, r => r.Path == "HvDsp//FilterRule//Leach");
                // A freshly read parameter set has no pending changes.
                Assert.DoesNotContain(device.Keys, r => r.IsChanged);
            }
        }

        [Fact]
        public void Changed_key_saved_with_SaveParameterEx_is_read_back_from_the_device()
        {
            using (ParkingDevice device = AddDevice())
            {
                ParameterKey key = device.Keys.Single(r => r.Path == "HvDsp//Identify//StreetName");
                key.Value = "东门入口";
                Assert.True(key.IsChanged);
                // 过滤规则在页面上一行一条，上传时是设备的 "$A$B$" 形式
                ParameterKey leach = device.Keys.Single(r => r.Path == "HvDsp//FilterRule//Leach");
                // Rules are joined with Environment.NewLine, the one-per-line form; the re-read
                // below checks that exactly this form comes back after the upload.
                string rules = "黄*=1" + Environment.NewLine + "黑*=1";
                leach.Value = rules;

                // CMD_SAVEPARAMETER with Parameters = 0 uploads the changed keys; a successful
                // save then clears IsChanged.
                DeviceCommand save = new DeviceCommand() { CommandKey = SeltedexDevice.CMD_SAVEPARAMETER, Parameters = 0 };
                Assert.True(Execute(device, save));
                Assert.False(key.IsChanged);

                // 本地改乱后从设备重读：读回的是保存到设备的值
                key.Value = "未保存";
                Assert.True(device.InitDeviceInfo(true).Success);
                Assert.Equal("东门入口", key.Value);
                Assert.False(key.IsChanged);
                Assert.Equal(rules, leach.Value);
                Assert.False(leach.IsChanged);
            }
        }

        [Fact]
        public void Settings_uploaded_with_the_parameters_stay_on_re_read_and_on_another_connection()
        {
            using (ParkingDevice device = AddDevice())
            {
                ParameterKey agc = device.Keys.Single(r => r.Path == "CamApp//AGCTh");
                ParameterKey size = device.Keys.Single(r => r.Path == "Overlay//JPEG//Size");
                agc.Value = "120";
                size.Value = "48";

                Assert.True(Execute(device, new DeviceCommand() { CommandKey = SeltedexDevice.CMD_SAVEPARAMETER, Parameters = 0 }));
                Assert.True(device.InitDeviceInfo(true).Success);
                Assert.Equal("120", agc.Value);
                Assert.Equal("48", size.Value);
                // A second connection reads its parameters fresh from the camera, so the value
                // must be held by the device and not only by the first ParkingDevice object.
                using (ParkingDevice other = AddDevice())
                {
                    Assert.Equal("120", other.Keys.Single(r => r.Path == "CamApp//AGCTh").Value);
                }
            }
        }

        [Fact]
        public void Name_set_with_SetName_is_read_back_from_the_device()
        {
            using (ParkingDevice device = AddDevice())
            {
                Assert.False(string.IsNullOrEmpty(device.DeviceName));
                Assert.True(Execute(device, new DeviceCommand() { CommandKey = SeltedexDevice.CMD_SETNAME, Parameters = "西门出口" }));

                // Clearing the local name shows that the value after the re-read comes from the
                // device.
                device.DeviceName = "";
                Assert.True(device.InitDeviceInfo(true).Success);
                Assert.Equal("西门出口", device.DeviceName);
            }
        }

        [Fact]
        public void Single_key_command_is_applied_and_reported_by_NotifyCMDExcuted()
        {
            using (ParkingDevice device = AddDevice())
            {
                ParameterKey key = device.Keys.Single(r => r.Path == "CamApp//AGCScene");
                key.Value = "3";

                // The ParameterKey itself is passed as Parameters to apply just that key; the
                // result is then checked through the raw SDK getter on DeviceHandle, bypassing
                // Keys.
                Assert.True(Execute(device, new DeviceCommand() { CommandKey = SeltedexDevice.CMD_AGCSCENE, Parameters = key }));
                Assert.False(key.IsChanged);
                int scene = -1;
                Assert.True(ISDKDevice.GetAEScene(device.DeviceHandle, ref scene));
                Assert.Equal(3, scene);
            }
        }

        [Fact]
        public void Jpeg_compress_param_with_a_null_slot_is_reported_accepted()
        {
            using (ParkingDevice device = AddDevice())
            {
                // Parameters is a three-slot array; slots 1 and 2 carry these keys and slot 0 is
                // left null, and the command must still report success.
                ParameterKey low = device.Keys.Single(r => r.Path == "CamApp//JpegCompressRateLow");
                ParameterKey size = device.Keys.Single(r => r.Path == "CamApp//JpegExpectSize");
                // 槽位 0 为空：最大压缩率用默认的 80
                Assert.True(Execute(device, new DeviceCommand() { CommandKey = SeltedexDevice.CMD_JPEGCOMPRESSPARAM, Parameters = new[] { null, low, size } }));
            }
        }

        [Fact]
        public void Address_saved_without_the_IP_change_flag_leaves_the_device_IP_unchanged()
        {
            using (ParkingDevice device = AddDevice())
            {
                // The address key is changed locally and saved with Parameters = 0; the device
                // object's IP must keep the address it connected with.
                device.Keys.Single(r => r.Path == "System//TcpipCfg//CommIPAddr").Value = "127.0.0.2";
                Assert.True(Execute(device, new DeviceCommand() { CommandKey = SeltedexDevice.CMD_SAVEPARAMETER, Parameters = 0 }));
                Assert.Equal("127.0.0.1", device.IP);
            }
        }

        [Fact]
        public void Restart_and_restore_default_start_the_reboot_wait_and_restore_brings_back_the_defaults()
        {
            using (ParkingDevice device = AddDevice())
            {
                // RestartDevice returns once the reboot wait has started: RebootWaitReason names
                // the cause and Status already reads 重连.
                ResultInfo restart = device.RestartDevice(2);
                Assert.True(restart.Success, restart.Message);
                Assert.Equal("复位设备", device.RebootWaitReason);
                Assert.Equal(DeviceStatus.重连, device.Status);

                ParameterKey scene = device.Keys.Single(r => r.Path == "CamApp//AGCScene");
                scene.Value = "3";
                // The scene is moved away from its default so the restore can be seen resetting
                // it; "0" is the expected default below.
                Assert.True(Execute(device, new DeviceCommand() { CommandKey = SeltedexDevice.CMD_AGCSCENE, Parameters = scene }));

                ResultInfo restore = device.RestoreToDefault();
                Assert.True(restore.Success, restore.Message);
                Assert.Equal("恢复默认参数", device.RebootWaitReason);
                Assert.Equal(DeviceStatus.重连, device.Status);
                // Re-reading after RestoreToDefault must show the default scene, which proves the
                // restore reached the device.
                Assert.True(device.InitDeviceInfo(true).Success);
                Assert.Equal("0", scene.Value);
            }
        }

        [Fact]
        public void Result_pushed_by_the_camera_lands_as_files_and_as_a_row_under_ResultSavePath()
        {
            using (ParkingDevice device = AddDevice())
            {
                DeviceManageDataSet.PlateResultRow row = null;
                // The camera pushes its result on its own after the connection, so the test polls
                // until DeviceResult.db exists and holds a row; the database is opened and
                // disposed on each poll.
                Assert.True(WaitFor(() =>
                {
                    if (!File.Exists(Path.Combine(device.ResultSavePath, "DeviceResult.db")))
                    {
                        return false;
                    }
                    using (DeviceResultDB db = new DeviceResultDB(device.ResultSavePath))
                    {
                        // Empty text filters and null dates return every row.
                        row = db.QueryPlateResult("", "", "", "", "", "", null, null).FirstOrDefault();
                    }
                    return row != null;
                }));
                Assert.Equal(StandInFixture.Plate, row.PlateName);
                Assert.Contains(device.QueryPlateResult("", "", "", "", "", "", null, null), r => r.PlateName == StandInFixture.Plate);
                // The best snapshot file holds exactly the fixture bytes, so the picture is stored
                // unaltered.
                Assert.Equal(m_Fixture.Picture, File.ReadAllBytes(row.BestSnapshot));
                Assert.StartsWith(device.ResultSavePath, row.BestSnapshot);
                // 结果页双击行打开的是 LastSnapshot
                Assert.True(File.Exists(row.LastSnapshot));
                Assert.StartsWith(device.ResultSavePath, row.LastSnapshot);
                // The plate text file holds the plate without its first character unless
                // isOverseas is set.
                string plateNo = device.isOverseas ? StandInFixture.Plate : StandInFixture.Plate.Substring(1);
                Assert.Contains(Directory.GetFiles(device.ResultSavePath, "*.txt", SearchOption.AllDirectories),
                    file => File.ReadAllText(file).Trim() == plateNo);
            }
        }

        [Fact]
        public void Result_with_malformed_text_or_no_plate_name_node_is_saved_with_its_plate_number()
        {
            // Two attach texts: one that is not well-formed XML, and one that is well-formed but
            // has no PlateName node; in both cases the row takes its plate from pcPlateNo.
            foreach (string attach in new[] { "<HvcResultDoc>", "<HvcResultDoc><ResultSet><Result/></ResultSet></HvcResultDoc>" })
            {
                // A fresh probe for each case gives each case its own ResultSavePath, so Single()
                // sees only that case's row.
                using (ResultProbe device = new ResultProbe())
                {
                    device.Process(attach, m_Fixture.Picture);
                    using (DeviceResultDB db = new DeviceResultDB(device.ResultSavePath))
                    {
                        DeviceManageDataSet.PlateResultRow row = db.QueryPlateResult("", "", "", "", "", "", null, null).Single();
                        Assert.Equal(StandInFixture.Plate, row.PlateName);
                        Assert.True(File.Exists(row.LastSnapshot));
                    }
                }
            }
        }

        [Fact]
        public void Valid_period_set_over_TCP_comes_back_from_its_getter()
        {
            using (ParkingDevice device = AddDevice())
            {
                // Settings go in as JSON with days; the getter reports the period as
                // total_seconds, so 30 days gives 30 × 86400 = 2592000.
                Assert.True(device.SetValidPeriodConfig("{\"enabled\":true,\"days\":30,\"password\":\"123456\"}").Success);
                string config = "";
                Assert.True(device.GetValidPeriodConfig(ref config).Success);
                Newtonsoft.Json.Linq.JObject json = Newtonsoft.Json.Linq.JObject.Parse(config);
                Assert.True((bool)json["enabled"]);
                Assert.Equal(30 * 86400, (long)json["total_seconds"]);
            }
        }

        [Fact]
        public void Command_on_a_device_not_connected_fails_with_not_connected()
        {
            // Constructed but never connected: the call must return a failed ResultInfo with 未连接设备
            // rather than throw.
            using (ParkingDevice device = new ParkingDevice("127.0.0.1"))
            {
                ResultInfo result = device.SetValidPeriodConfig("{\"enabled\":false,\"days\":0}");
                Assert.False(result.Success);
                Assert.Equal("未连接设备", result.Message);
            }
        }
    }
}
