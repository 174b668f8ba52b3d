/*
 * Runs a single background loop that alternates between executing queued management commands and
 * periodically broadcasting a device search. Callers enqueue with ExcuteCommand; the loop takes
 * each command, dispatches it by CommandKey in ProcessCommand, records IsSuccess and raises
 * NotifyCMDExcuted. Commands aimed at an added device find it by MAC in Devices, and some are
 * forwarded to that device's own queue and awaited through SendAndWait. The search list and the
 * added-device list are each guarded by their own lock.
 */
using DeviceConfigTool.CommonUtilityTool;
using DeviceConfigTool.SmartDevice;
using Seltedex.DeviceSDK;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Seltedex.SmartDevice
{
    /// <summary>
    /// 设备管理：搜索网络上的设备，添加设备，执行管理命令。
    /// 命令按提交顺序在一个后台线程上执行（批量页先排添加设备，再排对同一设备的操作），
    /// 空闲时每 BroadcastInterval 秒搜索一次设备。
    /// </summary>
    public class DeviceManage
    {
        /// <summary>
        /// 在命令线程上触发，界面处理需自行切回UI线程
        /// </summary>
        public delegate void NotifyCMDExcute(DeviceCommand cmd, bool result);
        /// <summary>
        /// Raised after every dequeued command, whether it succeeded or failed, with the same value
        /// that was stored in cmd.IsSuccess.
        /// </summary>
        public event NotifyCMDExcute NotifyCMDExcuted;
        public delegate void OnlineDeviceInfoChange(DeviceInfo deviceInfo);
        /// <summary>
        /// Raised only for a device already in the list whose address, serial or type changed; a
        /// newly found device does not raise it.
        /// </summary>
        public event OnlineDeviceInfoChange OnlineDeviceInfoChanged;

        private const string LOGFILE = "SmartDevice";
        private readonly List<DeviceInfo> m_OnlineDevices = new List<DeviceInfo>();
        private readonly List<SeltedexDevice> m_Devices = new List<SeltedexDevice>();
        /// <summary>
        /// Unbounded, so Add never blocks; the worker takes items with a 100 ms timeout so that it
        /// can fall through to searching.
        /// </summary>
        private readonly BlockingCollection<DeviceCommand> m_Commands = new BlockingCollection<DeviceCommand>();

        /// <summary>
        /// 最近一次搜索到的设备（副本；其中的DeviceInfo对象跨搜索保留）
        /// </summary>
        public List<DeviceInfo> OnlineDevices
        {
            // Items in the returned list can still change under the caller without any lock,
            // because a search rewrites their fields in place.
            get { lock (m_OnlineDevices) return m_OnlineDevices.ToList(); }
        }
        /// <summary>
        /// 已添加的设备
        /// </summary>
        public IEnumerable<SeltedexDevice> Devices
        {
            get { lock (m_Devices) return m_Devices.ToArray(); }
        }
        /// <summary>
        /// 自动搜索间隔（秒）
        /// </summary>
        public int BroadcastInterval { get; set; } = 15;
        /// <summary>
        /// 各设备存储目录的根目录，默认在程序目录下
        /// </summary>
        public string AllDevicePath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Device");
        public string NotifyResultString { get; set; }

        public DeviceManage()
        {
            // The loop has no exit condition; marking the thread as background keeps it from
            // holding the process open.
            Thread worker = new Thread(ManageWorker);
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// 命令排队后立即返回，执行完成后触发NotifyCMDExcuted
        /// </summary>
        public void ExcuteCommand(DeviceCommand cmd)
        {
            m_Commands.Add(cmd);
        }

        /// <summary>
        /// 添加设备：已添加的同一设备（MAC或IP相同）不再新建，未连接时重新连接。
        /// 连接、登录或读取参数失败的新设备不加入Devices。
        /// </summary>
        public ResultInfo AddNewDevice(DeviceInfo info, out SeltedexDevice device)
        {
            // An existing device matches by equal IP, or by MAC ignoring case when info carries a
            // MAC, so a device whose IP changed is still found through its MAC.
            device = Devices.FirstOrDefault(r => r.IP == info.IPAddr || (!string.IsNullOrEmpty(info.MACAddr) && string.Equals(r.MAC, info.MACAddr, StringComparison.OrdinalIgnoreCase)));
            bool isNew = device == null;
            // A connected match returns without logging in again; a disconnected match is reused
            // and goes through connect, login and info loading below.
            if (!isNew && device.Connected)
            {
                return new ResultInfo(true, "设备已添加");
            }
            if (isNew)
            {
                // New devices are always created as ParkingDevice, with a storage folder named
                // after the IP under AllDevicePath.
                device = new ParkingDevice(info.IPAddr);
                device.SavePath = Path.Combine(AllDevicePath, info.IPAddr);
            }
            // Each step runs only if the previous one succeeded, so result ends up holding either
            // the first failure or the last step's success.
            ResultInfo result = device.ConnectDevice();
            if (result.Success)
            {
                result = device.Login(info.LoginUser, info.LoginPasswd);
            }
            if (result.Success)
            {
                result = device.InitDeviceInfo(false);
            }
            // A reused device stays in Devices even when reconnecting fails; only a brand-new
            // device is disposed and device set to null on failure.
            if (isNew)
            {
                if (result.Success)
                {
                    lock (m_Devices) m_Devices.Add(device);
                }
                else
                {
                    device.Dispose();
                    device = null;
                }
            }
            return result;
        }

        private void ManageWorker()
        {
            // MinValue makes the first idle pass search at once.
            DateTime lastSearch = DateTime.MinValue;
            DeviceCommand cmd;
            while (true)
            {
                // Commands always take priority: a search runs only after a 100 ms wait finds the
                // queue empty, so a steady stream of commands delays it.
                if (m_Commands.TryTake(out cmd, 100))
                {
                    cmd.IsSuccess = ProcessCommand(cmd);
                    NotifyCMDExcuted?.Invoke(cmd, cmd.IsSuccess);
                }
                else if ((DateTime.Now - lastSearch).TotalSeconds >= BroadcastInterval)
                {
                    SearchOnlineDevices();
                    // BroadcastInterval is reread on every pass, and the timestamp is taken after
                    // the search finishes, so the interval counts from the end of one search.
                    lastSearch = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// 执行一条管理命令。按MAC操作的命令，Parameters为string[]，[0]为已添加设备的MAC；
        /// 找不到设备、参数不符等异常都按失败处理。
        /// </summary>
        private bool ProcessCommand(DeviceCommand cmd)
        {
            try
            {
                // Only string[] parameters yield a target device; for any other type, param and
                // device stay null, and commands that read them fail through the catch.
                string[] param = cmd.Parameters as string[];
                SeltedexDevice device = param == null ? null : Devices.FirstOrDefault(r => string.Equals(r.MAC, param[0], StringComparison.OrdinalIgnoreCase));
                switch (cmd.CommandKey)
                {
                    case "SearchDevice":
                        return SearchOnlineDevices();
                    case "AddIPManually":
                        DeviceInfo info = new DeviceInfo();
                        // Manual adds expect Parameters to be a plain IP string and log in with
                        // fixed default credentials.
                        info.IPAddr = (string)cmd.Parameters;
                        info.LoginUser = "admin";
                        info.LoginPasswd = "admin";
                        return AddNewDevice(info, out device).Success;
                    case "AddDevice4Batch":
                        // Batch adds pass a prepared DeviceInfo that carries its own login
                        // credentials.
                        return AddNewDevice((DeviceInfo)cmd.Parameters, out device).Success;
                    case "EditIPByMAC":
                        // The four parameters go straight to the SDK, which addresses the device
                        // by MAC, so this command also works on devices that were never added.
                        return ISDKDevice.SetIPByMacAddrEx(param[0], param[1], param[2], param[3]);
                    case "UploadWhiteList":
                        return device.UpLoadWhiteNameList(param[1]).Success;
                    case "UploadIniFile":
                        // UpLoadIniFile只改本地参数，再保存到设备
                        return device.UpLoadIniFile(param[1], 3).Success && SendAndWait(device, SeltedexDevice.CMD_SAVEPARAMETER, 0);
                    case "DownloadIniFile":
                        // The file is written into the folder given in param[1], named as the
                        // device IP, an underscore, and the local time to the second.
                        return device.DownLoadIniFile(Path.Combine(param[1], string.Format("{0}_{1}.ini", device.IP, DateTime.Now.ToString("yyyyMMddHHmmss"))), 3).Success;
                    case "Restore2Default":
                        return device.RestoreToDefault().Success;
                    case "Restore2Facotry":
                        return device.RestoreToFactory().Success;
                    case "RestartDevice":
                        return device.RestartDevice(2).Success;
                    case "SaveParameterEx":
                        // 参数0：只保存，不复位设备
                        return SendAndWait(device, SeltedexDevice.CMD_SAVEPARAMETER, 0);
                    case SeltedexDevice.CMD_SETTIME:
                        // 参数null：下发本机当前时间
                        return SendAndWait(device, SeltedexDevice.CMD_SETTIME, null);
                }
            }
            catch (Exception err)
            {
                // A missing device, a short parameter array or a wrong parameter type all end up
                // here as a logged failure; an unknown key falls through the switch and returns
                // false without logging.
                LogToolsEx.Error2File(LOGFILE, "DeviceManage {0} Exception={1}", cmd.CommandKey, err);
            }
            return false;
        }

        /// <summary>
        /// 通过设备自己的命令队列执行一条命令，等待其执行完成
        /// </summary>
        private bool SendAndWait(SeltedexDevice device, string key, object parameters)
        {
            // A fresh command object lets the handler recognise its own completion by reference,
            // even while the device's queue is running other commands.
            DeviceCommand devCmd = new DeviceCommand();
            devCmd.CommandKey = key;
            devCmd.Parameters = parameters;
            ManualResetEvent done = new ManualResetEvent(false);
            SeltedexDevice.NotifyCMDExcute handler = (sender, c, result) =>
            {
                if (c == devCmd)
                {
                    done.Set();
                }
            };
            // Subscribing before SendCommand ensures that a completion firing immediately is not
            // missed.
            device.NotifyCMDExcuted += handler;
            // Evaluation stops early: a rejected send skips the wait, a 60-second timeout yields
            // false, and only a completed command reports its own IsSuccess.
            bool isOK = device.SendCommand(devCmd).Success && done.WaitOne(60000) && devCmd.IsSuccess;
            // Removed after the wait so that repeated calls do not pile up handlers on the device.
            device.NotifyCMDExcuted -= handler;
            return isOK;
        }

        /// <summary>
        /// 搜索设备，更新OnlineDevices：按MAC保留原有对象，新设备加入，未应答的移除；
        /// 已有设备的信息变化时触发OnlineDeviceInfoChanged
        /// </summary>
        private bool SearchOnlineDevices()
        {
            // A null result leaves the list untouched, while an empty array clears it.
            CDevBasicInfo[] found = ISDKDevice.SearchDeviceEx();
            if (found == null)
            {
                return false;
            }
            List<DeviceInfo> changed = new List<DeviceInfo>();
            lock (m_OnlineDevices)
            {
                // MACs are stored upper-cased, so each reported MAC is upper-cased before
                // comparing; entries missing from this search are dropped first.
                m_OnlineDevices.RemoveAll(r => !found.Any(f => f.szMac.ToUpper() == r.MACAddr));
                foreach (CDevBasicInfo dev in found)
                {
                    DeviceInfo info = m_OnlineDevices.Find(r => r.MACAddr == dev.szMac.ToUpper());
                    if (info == null)
                    {
                        info = new DeviceInfo();
                        info.MACAddr = dev.szMac.ToUpper();
                        m_OnlineDevices.Add(info);
                    }
                    else if (info.IPAddr == dev.szIP && info.MaskAddr == dev.szMask && info.GatewayAddr == dev.szGateway && info.ProductNo == dev.szSN && info.DeviceType == dev.szDevType)
                    {
                        // An unchanged entry skips both the field update and the notification.
                        continue;
                    }
                    else
                    {
                        // A changed entry falls through to the field update below, the same way a
                        // new entry does.
                        changed.Add(info);
                    }
                    info.IPAddr = dev.szIP;
                    info.MaskAddr = dev.szMask;
                    info.GatewayAddr = dev.szGateway;
                    info.ProductNo = dev.szSN;
                    info.DeviceType = dev.szDevType;
                }
            }
            // Events are raised after the lock is released, so slow handlers do not hold up
            // readers of OnlineDevices.
            foreach (DeviceInfo info in changed)
            {
                OnlineDeviceInfoChanged?.Invoke(info);
            }
            return true;
        }
    }
}
