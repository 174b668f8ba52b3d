/*
 * Drives a WPF batch-configuration grid of network devices by turning user actions into
 * DeviceCommand objects for the shared DeviceManage taken from App, and mapping the manager's
 * events back onto grid rows. Searches fill Devices from the manager's OnlineDevices. Batch
 * actions then take the rows whose IsSelected is set. For each such row they queue AddDevice4Batch
 * when it is not connected, followed by the action's own command keyed by MAC. Results arrive
 * through NotifyCMDExcuted and are posted to the UI dispatcher, where the row with the matching
 * MAC gets its CmdResMsg. OnLoaded and OnUnloaded must be paired so the event handlers and the
 * broadcast interval are attached and restored together.
 */
using DeviceConfigTool.CommonUtilityTool;
using DeviceConfigTool.UI.Dialogs;
using DeviceConfigTool.UI.Pages;
using Microsoft.Win32;
using MiniExcelLibs;
using Seltedex.DeviceSDK;
using Seltedex.SmartDevice;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace DeviceConfigTool.UI.ViewModel
{
    /// <summary>
    /// Holds the grid's rows and the login credentials used for batch commands. Every result
    /// handler finds its row by comparing DevConStatus.MACAddr with the MAC carried in the command.
    /// </summary>
    class BatchDeviceViewModel
    {
        /// <summary>
        /// The shared manager from the running App instance. Commands, online-device lists and
        /// connected device objects all come from it.
        /// </summary>
        private DeviceManage m_Manager;
        /// <summary>
        /// The rows bound to the grid. Search methods clear and rebuild this collection, so a
        /// result that arrives after a rebuild can miss its row. The handlers then skip the write.
        /// </summary>
        public ObservableCollection<DevConStatus> Devices { get; set; }
        public ObservableCollection<DevConStatus> SelectedDevices { get; }
        public string Username { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Username starts as "admin" and Password starts as null. Both are copied into every
        /// DeviceInfo that an AddDevice4Batch command or GetOrConnectTargetDevice sends, so they
        /// should be set before any batch action runs.
        /// </summary>
        public BatchDeviceViewModel()
        {
            Devices = new ObservableCollection<DevConStatus>();
            SelectedDevices = new ObservableCollection<DevConStatus>();
            Username = "admin";
            m_Manager = (Application.Current as App).m_Manager;
        }
        /// <summary>
        /// Subscribes to the manager's two events and sets BroadcastInterval to 2. A second call
        /// without OnUnloaded in between adds the handlers again, and each result would then be
        /// handled twice.
        /// </summary>
        public void OnLoaded()
        {
            m_Manager.NotifyCMDExcuted += Manager_NotifyCMDExcuted;
            m_Manager.OnlineDeviceInfoChanged += Manager_OnlineDeviceInfoChanged;
            m_Manager.BroadcastInterval = 2;
        }
        /// <summary>
        /// Undoes OnLoaded: it removes both handlers and sets BroadcastInterval back to 15.
        /// </summary>
        public void OnUnloaded()
        {
            m_Manager.NotifyCMDExcuted -= Manager_NotifyCMDExcuted;
            m_Manager.OnlineDeviceInfoChanged -= Manager_OnlineDeviceInfoChanged;
            m_Manager.BroadcastInterval = 15;
        }
        /// <summary>
        /// Copies refreshed network details from the manager onto the grid row whose MAC matches.
        /// MACs are compared ordinal and case-insensitive here, so "AA-BB" and "aa-bb" find the
        /// same row. A null notification, or one with no matching row, changes nothing.
        /// </summary>
        private void Manager_OnlineDeviceInfoChanged(DeviceInfo deviceInfo)
        {
            if (deviceInfo == null)
            {
                return;
            }
            // The row update is posted to the application dispatcher, so the bound DevConStatus
            // properties change only on the UI thread and the caller does not wait.
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                DevConStatus dev = Devices.FirstOrDefault(r => string.Equals(r.MACAddr, deviceInfo.MACAddr, StringComparison.OrdinalIgnoreCase));
                if (dev == null)
                    return;
                dev.IPAddress = deviceInfo.IPAddr;
                dev.SubnetMask = deviceInfo.MaskAddr;
                dev.Gateway = deviceInfo.GatewayAddr;
                dev.DeviceSN = deviceInfo.ProductNo;
            }), DispatcherPriority.Normal);
        }
        /// <summary>
        /// Routes command results by CommandKey. Each branch posts work to the dispatcher and
        /// passes the command as the delegate argument, then finds the target row through
        /// Parameters[0], which every sender here fills with the MAC. AddDevice4Batch and any other
        /// key have no branch, so their messages never reach a row. The result flag argument is not
        /// read; the branches use command.IsSuccess instead.
        /// </summary>
        private void Manager_NotifyCMDExcuted(DeviceCommand cmd, bool result)
        {
            if (cmd.CommandKey == "EditIPByMAC")
            {
                // For EditIPByMAC, Parameters are {mac, newIp, mask, gateway} as built in
                // ModifyIP. The row lookup uses plain ==, so unlike the online-info handler it is
                // case-sensitive.
                Application.Current.Dispatcher.BeginInvoke(new ParameterizedThreadStart((res) =>
                {
                    DeviceCommand command = (DeviceCommand)res;
                    string mssg = command.IsSuccess ? command.SuccessMessage : command.FailMessage;
                    string[] parm = (string[])command.Parameters;
                    DevConStatus dev = Devices.FirstOrDefault(r => r.MACAddr == parm[0]);
                    if (dev != null)
                    {
                        dev.CmdResMsg = mssg;
                        if (command.IsSuccess)
                        {
                            // The row's IP changes only on success. A failed edit keeps the old
                            // address, and only the fail message is shown.
                            dev.IPAddress = parm[1];
                        }
                        Console.WriteLine(dev.IPAddress + " " + dev.DeviceSN + " " + dev.MACAddr + " : " + mssg);
                    };
                }), DispatcherPriority.Normal, cmd);
            }
            else if (cmd.CommandKey == "UploadWhiteList")
            {
                // UploadWhiteList results come from importCSVFile or importExcelData, where
                // Parameters[1] holds the whole whitelist string. Only the MAC in Parameters[0] is
                // used here.
                Application.Current.Dispatcher.BeginInvoke(new ParameterizedThreadStart((res) =>
                {
                    DeviceCommand command = (DeviceCommand)res;
                    string mssg = command.IsSuccess ? command.SuccessMessage : command.FailMessage;
                    Console.WriteLine(mssg);
                    string[] parm = (string[])command.Parameters;
                    DevConStatus dev = Devices.FirstOrDefault(r => r.MACAddr == parm[0]);
                    // 结果到达前列表可能已重建，找不到行时不写
                    if (dev != null)
                        dev.CmdResMsg = mssg;
                }), DispatcherPriority.Normal, cmd);
            }
            else if (cmd.CommandKey == "UploadIniFile" || cmd.CommandKey == "DownloadIniFile" || cmd.CommandKey == "Restore2Default" || cmd.CommandKey == "Restore2Facotry" || cmd.CommandKey == "RestartDevice"||cmd.CommandKey == "SaveParameterEx" || cmd.CommandKey == "SetTime")
            {
                // Shared branch for commands whose only row effect is the result message. Each of
                // these commands carries the MAC first in Parameters: {mac, path}, {mac, ip} or
                // {mac}.
                Application.Current.Dispatcher.BeginInvoke(new ParameterizedThreadStart((res) =>
                {
                    DeviceCommand command = (DeviceCommand)res;
                    string mssg = command.IsSuccess ? command.SuccessMessage : command.FailMessage;
                    string[] parm = (string[])command.Parameters;
                    DevConStatus dev = Devices.FirstOrDefault(r => r.MACAddr == parm[0]);
                    // 结果到达前列表可能已重建，找不到行时只更新管理器中的设备信息
                    if (dev != null)
                        dev.CmdResMsg = mssg;
                    // After a factory restore, the device name is reset to the "未命名" resource text
                    // in two places: on the grid row, and on the manager's OnlineDevices entry. A
                    // later search therefore shows the reset name even before the device reports
                    // again.
                    if (cmd.CommandKey == "Restore2Facotry")
                    {
                        if (dev != null)
                            dev.DeviceName = App.GetResourceText("未命名");
                        DeviceInfo info = m_Manager.OnlineDevices.FirstOrDefault(r => r.MACAddr == parm[0]);
                        if (info != null)
                        {
                            info.DeviceName = App.GetResourceText("未命名");
                            Console.WriteLine(info.IPAddr+mssg);
                        }
                    }
                }), DispatcherPriority.Normal, cmd);
            }
        }

        /// <summary>
        /// Asynchronous search. It sends SearchDevice, gives devices 300 ms to answer, builds the
        /// new rows on a thread-pool thread, and swaps them into Devices in one dispatcher call.
        /// Devices answering after the delay show up only on the next search or through
        /// OnlineDeviceInfoChanged for rows that already exist.
        /// </summary>
        public async Task SearchDeviceAsync(string srcIP = null)
        {
            // 1. 发送搜索指令
            DeviceCommand sc = new DeviceCommand();
            sc.CommandKey = "SearchDevice";
            sc.Parameters = string.Empty;
            m_Manager.ExcuteCommand(sc);

            // 2. 异步等待+数据处理（在后台线程）
            await Task.Delay(300);
            var processedDevices = await Task.Run(() =>
            {
                // 后台线程做所有耗时计算（无UI操作）
                return m_Manager.OnlineDevices.
                    ToList().
                     Where(info => srcIP == null || info.IPAddr != srcIP).
                    OrderBy(info => info.IPAddr).
                    Select(info => new DevConStatus()
                    {
                        IPAddress = info.IPAddr,
                        DeviceName = string.IsNullOrWhiteSpace(info.DeviceName) ? App.GetResourceText("未命名") : info.DeviceName,
                        LoginStatus = "",
                        MACAddr = info.MACAddr,
                        DeviceSN = info.ProductNo,
                        SubnetMask = info.MaskAddr,
                        Gateway = info.GatewayAddr
                    }).ToList();
            });

            // 3. 在UI线程一次性更新设备列表
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Clear and refill happen inside one Invoke on the UI thread, so no code on that
                // thread can see a half-built list in between.
                Devices.Clear();
                foreach (var dev in processedDevices)
                    Devices.Add(dev);
            });
        }

        /// <summary>
        /// Synchronous search. It reads OnlineDevices right after sending SearchDevice, without the
        /// delay used by SearchDeviceAsync, and runs on the caller's thread.
        /// </summary>
        public void SearchDevice(string srcIP = null)
        {
            DeviceCommand cmd = new DeviceCommand();
            cmd.CommandKey = "SearchDevice";
            cmd.Parameters = string.Empty;
            m_Manager.ExcuteCommand(cmd);
            Devices.Clear();
            List<DeviceInfo> onlineinfo = m_Manager.OnlineDevices;
            // List.Sort runs on the list returned by OnlineDevices and orders by IP text, the same
            // way as the async version. The comparison throws if an entry's IPAddr is null.
            onlineinfo.Sort((x, y) => x.IPAddr.CompareTo(y.IPAddr));
            foreach (DeviceInfo info in onlineinfo)
            {
                if (srcIP == null || info.IPAddr != srcIP)
                {
                    DevConStatus dev = new DevConStatus();
                    dev.IPAddress = info.IPAddr;
                    // Only an exactly empty name is replaced here. A whitespace-only name stays as
                    // it is, unlike in SearchDeviceAsync.
                    dev.DeviceName = info.DeviceName == string.Empty ? App.GetResourceText("未命名") : info.DeviceName;
                    dev.LoginStatus = "";
                    dev.MACAddr = info.MACAddr;
                    dev.DeviceSN = info.ProductNo;
                    dev.SubnetMask = info.MaskAddr;
                    dev.Gateway = info.GatewayAddr;
                    Devices.Add(dev);
                }
            }
        }
        /// <summary>
        /// Gives the selected devices consecutive addresses. The dialog is seeded from the first
        /// selected row, and the mask and gateway defaults are used only when that row's values are
        /// null. One EditIPByMAC command is sent per device with a MAC.
        /// </summary>
        public void ModifyIP()
        {
            var selectedDevices = Devices.Where(d => d.IsSelected).ToList();
            if (selectedDevices.Count == 0) { MessageDlg.Show("请先勾选需要修改的设备"); return; }
            
            // 获取第一个选中设备的参数作为初始值
            DevConStatus firstDevice = selectedDevices.First();
            
            var dlg = new DeviceConfigTool.UI.Pages.ModifyIpPage(
                selectedDevices.Count, 
                firstDevice.IPAddress, 
                firstDevice.SubnetMask ?? "255.255.255.0", 
                firstDevice.Gateway ?? "192.168.1.1");
            
            // Owner is the single active window. If no window, or more than one, is active,
            // SingleOrDefault gives null (it throws only if a duplicate is found), and the
            // fallback is the last open window. With no windows at all, the dialog opens without
            // an owner.
            var owner = Application.Current.Windows
                .OfType<Window>()
                .SingleOrDefault(x => x.IsActive)
                ?? Application.Current.Windows.OfType<Window>().LastOrDefault();
            if (owner != null)
            {
                dlg.Owner = owner;
                dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            if (dlg.ShowDialog() == true)
            {
                string startIp = dlg.ResultStartIp;
                string endIp = dlg.ResultEndIp;
                string subnetMask = dlg.ResultSubnetMask;
                string gateway = dlg.ResultGateway;

                // Only the start address is parsed. An invalid entry aborts before any command is
                // sent.
                if (!System.Net.IPAddress.TryParse(startIp, out System.Net.IPAddress newaddr))
                {
                    MessageDlg.Show("起始IP地址格式不正确");
                    return;
                }

                // bytesAddr is the running address shared by the loop. Its length follows the
                // parsed address family: 4 bytes for IPv4.
                byte[] bytesAddr = newaddr.GetAddressBytes();

                foreach (DevConStatus dev in selectedDevices)
                {
                    string mac = dev.MACAddr;
                    // The string is taken before bytesAddr goes to
                    // UtilityHelper.IncrementIpAddress, so the first selected device gets the
                    // start address itself. A row with an empty MAC still passes through this step
                    // and sends no command.
                    string newIpStr = new System.Net.IPAddress(bytesAddr).ToString();
                    UtilityHelper.IncrementIpAddress(bytesAddr);
                    if (!string.IsNullOrEmpty(mac))
                    {
                        DeviceCommand editIpCmd = new DeviceCommand();
                        editIpCmd.CommandKey = "EditIPByMAC";
                        editIpCmd.Parameters = new List<string> { mac, newIpStr, subnetMask, gateway }.ToArray();
                        editIpCmd.SuccessMessage = App.GetResourceText("IP设置成功");
                        editIpCmd.FailMessage = App.GetResourceText("IP设置失败");
                        m_Manager.ExcuteCommand(editIpCmd);
                        dev.CmdResMsg = App.GetResourceText("开始配置IP地址");
                    }
                }
            }
        }

        /// <summary>
        /// Checks the selection, refuses a mix of the two device families tested by CheckDevType,
        /// then picks the file dialog filter from the type of the first online selected device.
        /// Types "O1S500AV08" and "O2S500V16" get the xlsx filter, and every other type gets csv.
        /// </summary>
        public void ImportWhiteNameList()
        {
            var selectedDevices = Devices.Where(d => d.IsSelected).ToList();
            if (selectedDevices.Count == 0)
            {
                MessageDlg.Show("请先勾选需要修改的设备");
                return;
            }
            if (CheckDevType() == false)
            {
                MessageDlg.Show("不支持批量操作国内国外设备");
                return;
            }
            // The first selected device that is online decides whether the dialog asks for xlsx or
            // csv. The CheckDevType call above keeps the selected devices within one family and
            // makes sure at least one of them is online.
            DeviceInfo devInfo = selectedDevices.Select(s => m_Manager.OnlineDevices.Find(d => d.MACAddr == s.MACAddr)).First(d => d != null);
            OpenFileDialog dlg = new OpenFileDialog();
            if (devInfo.DeviceType=="O1S500AV08"|| devInfo.DeviceType=="O2S500V16") 
            {
                dlg.Filter = "Excel (*.xlsx)|*.xlsx";
                dlg.Title = App.GetResourceText("请选择白名单Excel文件");
            }
            else
            {
                dlg.Filter = "CSV (*.csv)|*.csv";
                dlg.Title = App.GetResourceText("请选择白名单CSV文件");
            }
            dlg.Multiselect = false;
            if (dlg.ShowDialog() == true)
            {
                string filePath = dlg.FileName;
                Console.WriteLine($"[导入白名单] 已选择文件路径: {filePath}");
                // The parser is chosen by the chosen file's real extension, not by the filter
                // shown. Extensions are lower-cased first, so ".CSV" also reaches importCSVFile,
                // and any other extension only shows a message.
                string fileExtension = System.IO.Path.GetExtension(filePath).ToLower();
                switch (fileExtension)
                {
                    case ".csv":
                        importCSVFile(filePath);
                        break;
                    case ".xlsx":
                        importExcelData(filePath);
                        break;
                    default:
                        MessageDlg.Show(string.Format(App.GetResourceText("不支持的文件格式"), fileExtension));break;
                }
            }
        }
        /// <summary>
        /// Parses a two-column CSV into one whitelist string and uploads it to every selected
        /// device. Any exception from reading or parsing is caught and shown as an error dialog; at
        /// that point no upload has been sent.
        /// </summary>
        private void importCSVFile(string csvFilePath)
        {
            if (!System.IO.File.Exists(csvFilePath))
            {
                MessageDlg.Show("文件不存在");
                return;
            }
            try
            {
                // GetEncoding picks UTF-8, UTF-16 LE/BE or GB2312, so files saved by different
                // editors decode correctly before splitting.
                System.Text.Encoding fileEncoding = GetEncoding(csvFilePath);
                string[] lines = System.IO.File.ReadAllLines(csvFilePath, fileEncoding);
                System.Text.StringBuilder totalString = new System.Text.StringBuilder();
                int cnt = 0;
                for (int i = 0; i < lines.Length; i++)
                {
                    // Each line is trimmed and must contain exactly one comma. A line such as
                    // "A,B,C" gives three parts, is reported to the console and is skipped.
                    string line = lines[i].Trim();
                    // 跳过空行或不包含 ',' 的行
                    if (string.IsNullOrWhiteSpace(line) || !line.Contains(','))
                    {
                        continue;
                    }

                    string[] parts = line.Split(',');
                    // 确保每行正好包含两个部分
                    if (parts.Length != 2)
                    {
                        Console.WriteLine($"Warning: Line {i + 1} has an unexpected format and will be skipped.");
                        continue;
                    }
                    // Header rows are recognised by "白名单" or "Plate" anywhere in the first column,
                    // and are skipped without counting.
                    if (parts[0].Contains("白名单")|| parts[0].Contains("Plate"))
                    {
                        continue;
                    }
                    // UtilityHelper.CheckDateString decides which records are accepted. Each
                    // rejected record shows its own message box, so a file with many bad rows
                    // shows many boxes.
                    if (UtilityHelper.CheckDateString(parts[0], parts[1]) == false)
                    {
                        MessageDlg.Show(string.Format(App.GetResourceText("跳过记录"), parts[0], parts[1]));
                        continue;
                    }
                    cnt++;
                    // 去除可能的空格并用 '-' 连接
                    string combinedString = $"{parts[0].Replace(" ", "").ToUpper()}-{parts[1].Replace(" ", "")}";

                    // 添加到结果中
                    if (totalString.Length > 0)
                    {
                        // '$' goes only between records, so two accepted rows give "A-x$B-y".
                        // Spaces are removed from both columns and the first column is
                        // upper-cased: parts "ab 12 " and " v" give "AB12-v". The Excel path
                        // differs: it keeps case and spaces and ends every record with '$'.
                        totalString.Append('$');
                    }
                    totalString.Append(combinedString);
                }

                // cnt counts only accepted records and appears in the success message. If no row
                // was accepted, an empty whitelist is still uploaded.
                string whitelist = totalString.ToString();

                var selectedDevices = Devices.Where(d => d.IsSelected).ToList();
                foreach (DevConStatus dev in selectedDevices)
                {
                    // A row whose Status is 未连接 or the enum's default value first gets an
                    // AddDevice4Batch command with the view model's credentials. It goes to the
                    // manager before the upload command for the same MAC.
                    if (dev.Status == DeviceStatus.未连接 || dev.Status == default(DeviceStatus))
                    {
                        DeviceInfo info = new DeviceInfo();
                        info.IPAddr = dev.IPAddress;
                        info.MACAddr = dev.MACAddr;
                        info.LoginUser = Username;
                        info.LoginPasswd = Password;
                        DeviceCommand addDevice = new DeviceCommand();
                        addDevice.CommandKey = "AddDevice4Batch";
                        addDevice.Parameters = info;
                        addDevice.SuccessMessage = addDevice.FailMessage = App.GetResourceText("添加设备完成");
                        m_Manager.ExcuteCommand(addDevice);
                    }
                    string mac = dev.MACAddr;
                    string ipStr = dev.IPAddress;
                    // Rows lacking a MAC or an IP get no upload. They may still have received an
                    // AddDevice4Batch command above.
                    if (!string.IsNullOrEmpty(mac) && !string.IsNullOrEmpty(ipStr))
                    {
                        DeviceCommand upLoadWhiteList = new DeviceCommand();
                        upLoadWhiteList.CommandKey = "UploadWhiteList";
                        upLoadWhiteList.Parameters = new string[] { mac, whitelist };
                        // All selected devices receive the same whitelist string built from the
                        // file.
                        upLoadWhiteList.SuccessMessage = string.Format(App.GetResourceText("上传白名单完成"), cnt);
                        upLoadWhiteList.FailMessage = App.GetResourceText("上传白名单失败");
                        m_Manager.ExcuteCommand(upLoadWhiteList);
                        dev.CmdResMsg = App.GetResourceText("开始上传白名单");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageDlg.Show("处理文件时出错: " + ex.Message, false, MessageDlg.DialogType.Error, false);
            }
        }
        // 检测文件编码
        private System.Text.Encoding GetEncoding(string filename)
        {
            // 默认编码为 GB2312
            System.Text.Encoding defaultEncoding = System.Text.Encoding.GetEncoding("GB2312");

            // The stream is opened only to sniff the encoding and is closed by the using block
            // before ReadAllLines reopens the file. Files shorter than 2 bytes fall straight
            // through to GB2312.
            using (System.IO.FileStream file = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                if (file.Length >= 2)
                {
                    // Four bytes are requested, but only up to three are compared. When the file
                    // is 2 or 3 bytes long, the unread slots stay zero and cannot complete the
                    // three-byte UTF-8 signature.
                    byte[] firstBytes = new byte[4];
                    file.Read(firstBytes, 0, 4);

                    // 检查 UTF-8 with BOM
                    if (firstBytes[0] == 0xef && firstBytes[1] == 0xbb && firstBytes[2] == 0xbf)
                    {
                        return System.Text.Encoding.UTF8;
                    }
                    // 检查 UTF-16 LE BOM
                    else if (firstBytes[0] == 0xff && firstBytes[1] == 0xfe)
                    {
                        return System.Text.Encoding.Unicode;
                    }
                    // 检查 UTF-16 BE BOM
                    else if (firstBytes[0] == 0xfe && firstBytes[1] == 0xff)
                    {
                        return System.Text.Encoding.BigEndianUnicode;
                    }

                    // 无 BOM，尝试判断是否为 UTF-8
                    file.Position = 0;
                    // Position is reset to 0 just before this call, so the scan starts at the
                    // first byte again rather than after the 4 bytes read for the BOM check.
                    if (IsUtf8WithoutBom(file))
                    {
                        return System.Text.Encoding.UTF8;
                    }
                }
            }
            // Reached for files without a BOM that are short, pure ASCII, or not valid by the scan
            // below. ASCII text decodes the same under GB2312.
            return defaultEncoding; // 如果没有检测到 BOM 或 UTF-8 特征，则返回默认编码
        }
        // 判断是否为 UTF-8 编码（无 BOM 情况）
        private bool IsUtf8WithoutBom(System.IO.Stream stream)
        {
            // Counts multi-byte sequences found. The result is true only if there is at least one
            // and no invalid byte came first, so an all-ASCII sample returns false.
            int utf8CharCount = 0;
            byte[] buffer = new byte[1024];
            // Only the first read, at most 1024 bytes, is examined. Bytes after that never affect
            // the decision.
            int bytesRead = stream.Read(buffer, 0, buffer.Length);

            // The index moves by the length of each recognised sequence: 1 for bytes below 0x80, 2
            // for a lead byte in 0xC0–0xDF, and 3 for one in 0xE0–0xEF. Each following byte must
            // match 10xxxxxx, tested with & 0xC0 == 0x80. For example, E4 B8 AD adds 3 to i and 1
            // to the count.
            for (int i = 0; i < bytesRead;)
            {
                if (buffer[i] < 0x80) // 单字节字符 (0xxxxxxx)
                {
                    i++;
                    continue;
                }

                // 检查 2 字节 UTF-8 字符 (110xxxxx 10xxxxxx)
                if (buffer[i] >= 0xC0 && buffer[i] <= 0xDF && i + 1 < bytesRead && (buffer[i + 1] & 0xC0) == 0x80)
                {
                    i += 2;
                    utf8CharCount++;
                    continue;
                }

                // 检查 3 字节 UTF-8 字符 (1110xxxx 10xxxxxx 10xxxxxx)
                if (buffer[i] >= 0xE0 && buffer[i] <= 0xEF && i + 2 < bytesRead &&
                    (buffer[i + 1] & 0xC0) == 0x80 && (buffer[i + 2] & 0xC0) == 0x80)
                {
                    i += 3;
                    utf8CharCount++;
                    continue;
                }

                // 读满缓冲区时末尾被截断的多字节字符不算非法，文件后面还有它的余下字节
                if (buffer[i] >= 0xC0 && buffer[i] <= 0xEF && i + (buffer[i] >= 0xE0 ? 2 : 1) >= bytesRead && bytesRead == buffer.Length)
                {
                    // Example: with a full 1024-byte buffer and a 0xE5 lead at index 1023, i + 2 =
                    // 1025 ≥ 1024, so the scan stops and the count so far decides. The same lead
                    // at the end of a shorter file returns false.
                    break;
                }

                // 发现非法 UTF-8 编码字节序列
                return false;
            }

            // 如果检测到至少 1 个 UTF-8 字符，认为是 UTF-8 编码
            return utf8CharCount > 0;
        }

        /// <summary>
        /// Builds the whitelist from an .xlsx sheet and uploads it like the CSV path. A missing
        /// file returns silently, and exceptions are shown as a plain message box.
        /// </summary>
        private void importExcelData(string excelFilePath)
        {
            if (!System.IO.File.Exists(excelFilePath))
            {
                return;
            }
            try
            {
                // Query without a header row yields each row as a dictionary keyed by column
                // letter. Column A is read as the plate and column B as the date.
                var rows = MiniExcel.Query(excelFilePath).Cast<IDictionary<string, object>>();
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                int cnt = 0;
                foreach (var row in rows) {
                    string plateNumber = row["A"]?.ToString()?.Trim();
                    string validDate = row["B"]?.ToString()?.Trim();
                    // Only the exact header text "PlateNumber" in column A is skipped. Other rows
                    // go to UtilityHelper.CheckDateString, and a failure shows a message box per
                    // row.
                    if (plateNumber == "PlateNumber")
                    {
                        continue;
                    }
                    if (UtilityHelper.CheckDateString(plateNumber, validDate) == false)
                    {
                        MessageDlg.Show(string.Format(App.GetResourceText("跳过记录"), plateNumber, validDate));
                        continue;
                    }
                    else
                    {
                        // Each accepted record is written as plate, '-', date and a trailing '$',
                        // with no upper-casing or space removal. Two rows give "A-x$B-y$".
                        stringBuilder.Append(plateNumber);
                        stringBuilder.Append("-");
                        stringBuilder.Append(validDate);
                        stringBuilder.Append("$");
                        cnt++;
                    }
                }

                string combinedString = stringBuilder.ToString();
                Console.WriteLine("生成的组合字符串为: " + combinedString);

                var selectedDevices = Devices.Where(d => d.IsSelected).ToList();
                foreach (DevConStatus dev in selectedDevices)
                {
                    // Same connect-then-upload order as importCSVFile: AddDevice4Batch for
                    // unconnected rows, then UploadWhiteList {mac, whitelist} for rows with both
                    // MAC and IP.
                    if (dev.Status == DeviceStatus.未连接 || dev.Status == default(DeviceStatus))
                    {
                        DeviceInfo info = new DeviceInfo();
                        info.IPAddr = dev.IPAddress;
                        info.MACAddr = dev.MACAddr;
                        info.LoginUser = Username;
                        info.LoginPasswd = Password;
                        DeviceCommand addDevice = new DeviceCommand();
                        addDevice.CommandKey = "AddDevice4Batch";
                        addDevice.Parameters = info;
                        addDevice.SuccessMessage = addDevice.FailMessage = App.GetResourceText("添加设备完成");
                        m_Manager.ExcuteCommand(addDevice);
                    }
                    string mac = dev.MACAddr;
                    string ipStr = dev.IPAddress;
                    if (!string.IsNullOrEmpty(mac) && !string.IsNullOrEmpty(ipStr))
                    {
                        DeviceCommand upLoadWhiteList = new DeviceCommand();
                        upLoadWhiteList.CommandKey = "UploadWhiteList";
                        upLoadWhiteList.Parameters = new List<string> { mac, combinedString }.ToArray();
                        upLoadWhiteList.SuccessMessage = string.Format(App.GetResourceText("上传白名单完成"), cnt);
                        upLoadWhiteList.FailMessage = App.GetResourceText("上传白名单失败");
                        m_Manager.ExcuteCommand(upLoadWhiteList);
                        dev.CmdResMsg = App.GetResourceText("开始上传白名单");
                }
                }
            }
            catch (Exception ex)
            {
                MessageDlg.Show(ex.Message ?? "");
            }
        }

        /// <summary>
        /// Returns false when none of the selected rows matches an online device by MAC, or when
        /// the matched types include both a ChinaeseTypeList entry and an OverSeaTypeList entry.
        /// Types in neither list do not count as a mix: {"P1F800V16", "O2S500V16"} gives false,
        /// while {"P1F800V16", "Other"} gives true.
        /// </summary>
        private bool CheckDevType()
        {
            string[] ChinaeseTypeList = { "PCM500FSPTV14", "PCM500FSPUTV14", "P1F800V16" };
            string[] OverSeaTypeList = { "O1S500AV08", "O2S500V16" };
            List<string> allDevType = new List<string>();
            foreach (DevConStatus dev in Devices.Where(d => d.IsSelected).ToList())
            {
                DeviceInfo info=  m_Manager.OnlineDevices.FirstOrDefault(d=>d.MACAddr == dev.MACAddr);
                if (info != null)
                {
                    allDevType.Add(info.DeviceType); 
                }
            }
            if (allDevType.Count == 0)
            {
                return false;
            }
            bool hasChinaeseType = allDevType.Any(t => ChinaeseTypeList.Contains(t));
            bool hasOverSeaType = allDevType.Any(t => OverSeaTypeList.Contains(t));
            if(hasChinaeseType&&hasOverSeaType)
            {
                return false;
            }
            return true;

        }
        /// <summary>
        /// Uploads one chosen INI file to every selected device. Each UploadIniFile command carries
        /// {mac, full path}, and the same path is used for all devices.
        /// </summary>
        public void UploadIni()
        {
            // 检查是否有选中的设备
            var selectedDevices = Devices.Where(d => d.IsSelected).ToList();
            if (selectedDevices.Count == 0)
            {
                MessageDlg.Show("请先勾选需要修改的设备");
                return;
            }
            DeviceInfo devInfo =m_Manager.OnlineDevices.Find(d => d.MACAddr == selectedDevices.First().MACAddr);
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "INI (*.ini)|*.ini";
                dlg.Title = App.GetResourceText("请选择配置文件INI");
            dlg.Multiselect = false;
            if (dlg.ShowDialog() == true)
            {
                string iniFilePath = dlg.FileName;
                Console.WriteLine($"[INI文件] 已选择文件路径: {iniFilePath}");

                foreach (DevConStatus dev in selectedDevices)
                {
                    if (dev.Status == DeviceStatus.未连接 || dev.Status == default(DeviceStatus))
                    {
                        DeviceInfo info = new DeviceInfo();
                        info.IPAddr = dev.IPAddress;
                        info.MACAddr = dev.MACAddr;
                        info.LoginUser = Username;
                        info.LoginPasswd = Password;
                        DeviceCommand addDevice = new DeviceCommand();
                        addDevice.CommandKey = "AddDevice4Batch";
                        addDevice.Parameters = info;
                        addDevice.SuccessMessage = addDevice.FailMessage = App.GetResourceText("添加设备完成");
                        m_Manager.ExcuteCommand(addDevice);
                    }
                    string mac = dev.MACAddr;
                    string ipStr = dev.IPAddress;
                    if (!string.IsNullOrEmpty(mac) && !string.IsNullOrEmpty(ipStr))
                    {
                        DeviceCommand uploadIniCmd = new DeviceCommand();
                        uploadIniCmd.CommandKey = "UploadIniFile";
                        uploadIniCmd.Parameters = new List<string> { mac, iniFilePath }.ToArray();
                        uploadIniCmd.SuccessMessage = App.GetResourceText("INI上传完成");
                        uploadIniCmd.FailMessage = App.GetResourceText("INI上传失败");
                        m_Manager.ExcuteCommand(uploadIniCmd);
                        dev.CmdResMsg = App.GetResourceText("开始上传INI");
                    }
                }
            }
        }
        /// <summary>
        /// Queues a DownloadIniFile for every selected device into the INI subfolder of the
        /// manager's AllDevicePath. The folder is created up front, so every command gets a
        /// directory that exists.
        /// </summary>
        public void DownloadIni()
        {
            var selectedDevices = Devices.Where(d => d.IsSelected).ToList();
            if (selectedDevices.Count == 0)
            {
                MessageDlg.Show("请先勾选需要修改的设备");
                return;
            }
            DeviceInfo devInfo = m_Manager.OnlineDevices.Find(d => d.MACAddr == selectedDevices.First().MACAddr);
            string totalIniPath = m_Manager.AllDevicePath;
            string iniFolder = System.IO.Path.Combine(totalIniPath, "INI");
            if (!System.IO.Directory.Exists(iniFolder))
            {
                System.IO.Directory.CreateDirectory(iniFolder);
            }
            Console.WriteLine($"[INI文件] 已选择文件路径: {totalIniPath}");

            foreach (DevConStatus dev in selectedDevices)
            {
                if (dev.Status == DeviceStatus.未连接 || dev.Status == default(DeviceStatus))
                {
                    DeviceInfo info = new DeviceInfo();
                    info.IPAddr = dev.IPAddress;
                    info.MACAddr = dev.MACAddr;
                    info.LoginUser = Username;
                    info.LoginPasswd = Password;
                    DeviceCommand addDevice = new DeviceCommand();
                    addDevice.CommandKey = "AddDevice4Batch";
                    addDevice.Parameters = info;
                    addDevice.SuccessMessage = addDevice.FailMessage = App.GetResourceText("添加设备完成");
                    m_Manager.ExcuteCommand(addDevice);
                }
                string mac = dev.MACAddr;
                string ipStr = dev.IPAddress;
                if (!string.IsNullOrEmpty(mac) && !string.IsNullOrEmpty(ipStr))
                {
                    DeviceCommand downloadIniCmd = new DeviceCommand();
                    downloadIniCmd.CommandKey = "DownloadIniFile";
                    downloadIniCmd.Parameters = new List<string> { mac, iniFolder }.ToArray();
                    downloadIniCmd.SuccessMessage = App.GetResourceText("下载INI完成");
                    downloadIniCmd.FailMessage = App.GetResourceText("下载INI失败");
                    m_Manager.ExcuteCommand(downloadIniCmd);
                    dev.CmdResMsg = App.GetResourceText("开始下载INI");
                    Console.WriteLine("开始下载INI:" + ipStr);
                }
            }
        }
        /// <summary>
        /// Queues Restore2Default {mac, ip} per selected device, after an AddDevice4Batch for rows
        /// that are not connected. Results come back through the shared NotifyCMDExcuted branch.
        /// </summary>
        public void ResetDefault()
        {
            var selectedDevices = Devices.Where(d => d.IsSelected).ToList();
            if (selectedDevices.Count == 0)
            {
                MessageDlg.Show("请先勾选需要修改的设备");
                return;
            }
            foreach (DevConStatus dev in selectedDevices)
            {
                if (dev.Status == DeviceStatus.未连接 || dev.Status == default(DeviceStatus))
                {
                    DeviceInfo info = new DeviceInfo();
                    info.IPAddr = dev.IPAddress;
                    info.MACAddr = dev.MACAddr;
                    info.LoginUser = Username;
                    info.LoginPasswd = Password;
                    DeviceCommand addDevice = new DeviceCommand();
                    addDevice.CommandKey = "AddDevice4Batch";
                    addDevice.Parameters = info;
                    addDevice.SuccessMessage = addDevice.FailMessage = App.GetResourceText("添加设备完成");
                    m_Manager.ExcuteCommand(addDevice);
                }
                string mac = dev.MACAddr;
                string ipStr = dev.IPAddress;
                if (!string.IsNullOrEmpty(mac) && !string.IsNullOrEmpty(ipStr))
                {
                    DeviceCommand Restore2Default = new DeviceCommand();
                    Restore2Default.CommandKey = "Restore2Default";
                    Restore2Default.Parameters = new List<string> { mac, ipStr }.ToArray();
                    Restore2Default.SuccessMessage = App.GetResourceText("恢复默认参数下发完成");
                    Restore2Default.FailMessage = App.GetResourceText("设备恢复默认参数失败");
                    m_Manager.ExcuteCommand(Restore2Default);
                    dev.CmdResMsg = App.GetResourceText("开始恢复默认参数");
                    Console.WriteLine("开始恢复默认参数:" + ipStr);
                }
            }
        }
        /// <summary>
        /// Like ResetDefault, but before each factory-restore command it polls the manager's
        /// connected Devices list for the MAC. It then sends Restore2Facotry whether or not the
        /// device appeared.
        /// </summary>
        public void ResetFactory()
        {
            var selectedDevices = Devices.Where(d => d.IsSelected).ToList();
            if (selectedDevices.Count == 0)
            {
                MessageDlg.Show("请先勾选需要修改的设备");
                return;
            }
            foreach (DevConStatus dev in selectedDevices)
            {
                if (dev.Status == DeviceStatus.未连接 || dev.Status == default(DeviceStatus))
                {
                    DeviceInfo info = new DeviceInfo();
                    info.IPAddr = dev.IPAddress;
                    info.MACAddr = dev.MACAddr;
                    info.LoginUser = Username;
                    info.LoginPasswd = Password;
                    DeviceCommand addDevice = new DeviceCommand();
                    addDevice.CommandKey = "AddDevice4Batch";
                    addDevice.Parameters = info;
                    addDevice.SuccessMessage = addDevice.FailMessage = App.GetResourceText("添加设备完成");
                    m_Manager.ExcuteCommand(addDevice);
                }
                string mac = dev.MACAddr;
                string ipStr = dev.IPAddress;
                int tryCount = 8;
                // tryCount starts at 8 and is decremented before each test, so the loop checks at
                // most 7 times. Each miss sleeps 1 s on the calling thread, so a device that never
                // appears costs about 7 s before its command is sent.
                while (--tryCount > 0)
                    {
                        // 检查设备是否在线的逻辑
                        if (m_Manager.Devices.FirstOrDefault(d => d.MAC == mac) != null)
                        {
                            break;
                        }
                        Console.WriteLine($"设备 {ipStr} 不在线，等待重试...");
                        Thread.Sleep(1000);
                    }
                if (!string.IsNullOrEmpty(mac) && !string.IsNullOrEmpty(ipStr))
                {
                    DeviceCommand Restore2Facotry = new DeviceCommand();
                    Restore2Facotry.CommandKey = "Restore2Facotry";
                    Restore2Facotry.Parameters = new List<string> { mac, ipStr }.ToArray();
                    Restore2Facotry.SuccessMessage = App.GetResourceText("恢复出厂下发完成");
                    Restore2Facotry.FailMessage = App.GetResourceText("恢复出厂命令下发失败");
                    m_Manager.ExcuteCommand(Restore2Facotry);
                    dev.CmdResMsg = App.GetResourceText("开始恢复出厂设置");
                    Console.WriteLine("开始恢复出厂设置:" + ipStr);
                }
            }
        }
        /// <summary>
        /// Queues RestartDevice {mac, ip} per selected device, with the same AddDevice4Batch step
        /// for rows that are not connected.
        /// </summary>
        public void RebootDevice()
        {
            var selectedDevices = Devices.Where(d => d.IsSelected).ToList();
            if (selectedDevices.Count == 0)
            {
                MessageDlg.Show("请先勾选需要修改的设备");
                return;
            }
            foreach (DevConStatus dev in selectedDevices)
            {
                if (dev.Status == DeviceStatus.未连接 || dev.Status == default(DeviceStatus))
                {
                    DeviceInfo info = new DeviceInfo();
                    info.IPAddr = dev.IPAddress;
                    info.MACAddr = dev.MACAddr;
                    info.LoginUser = Username;
                    info.LoginPasswd = Password;
                    DeviceCommand addDevice = new DeviceCommand();
                    addDevice.CommandKey = "AddDevice4Batch";
                    addDevice.Parameters = info;
                    addDevice.SuccessMessage = addDevice.FailMessage = App.GetResourceText("添加设备完成");
                    m_Manager.ExcuteCommand(addDevice);
                }
                string mac = dev.MACAddr;
                string ipStr = dev.IPAddress;
                if (!string.IsNullOrEmpty(mac) && !string.IsNullOrEmpty(ipStr))
                {
                    DeviceCommand RebootDeviceCmd = new DeviceCommand();
                    RebootDeviceCmd.CommandKey = "RestartDevice";
                    RebootDeviceCmd.Parameters = new List<string> { mac, ipStr }.ToArray();
                    RebootDeviceCmd.SuccessMessage = App.GetResourceText("发送重启命令成功");
                    RebootDeviceCmd.FailMessage = App.GetResourceText("发送重启命令失败");
                    m_Manager.ExcuteCommand(RebootDeviceCmd);
                    dev.CmdResMsg = App.GetResourceText("开始重启设备");
                    Console.WriteLine("开始重启设备:" + ipStr);
                }
            }
        }
        /// <summary>
        /// Queues the manager's set-time command {mac, ip} per selected device. The key comes from
        /// SeltedexDevice.CMD_SETTIME rather than a literal.
        /// </summary>
        public void SyncTime()
        {
            var selectedDevices = Devices.Where(d => d.IsSelected).ToList();
            if (selectedDevices.Count == 0)
            {
                MessageDlg.Show("请先勾选需要修改的设备");
                return;
            }
            foreach (DevConStatus dev in selectedDevices)
            {
                if (dev.Status == DeviceStatus.未连接 || dev.Status == default(DeviceStatus))
                {
                    DeviceInfo info = new DeviceInfo();
                    info.IPAddr = dev.IPAddress;
                    info.MACAddr = dev.MACAddr;
                    info.LoginUser = Username;
                    info.LoginPasswd = Password;
                    DeviceCommand addDevice = new DeviceCommand();
                    addDevice.CommandKey = "AddDevice4Batch";
                    addDevice.Parameters = info;
                    addDevice.SuccessMessage = addDevice.FailMessage = App.GetResourceText("添加设备完成");
                    m_Manager.ExcuteCommand(addDevice);
                }
                string mac = dev.MACAddr;
                string ipStr = dev.IPAddress;
                if (!string.IsNullOrEmpty(mac) && !string.IsNullOrEmpty(ipStr))
                {
                    DeviceCommand syncTimeCmd = new DeviceCommand();
                    syncTimeCmd.CommandKey = SeltedexDevice.CMD_SETTIME;
                    syncTimeCmd.Parameters = new List<string> { mac, ipStr }.ToArray();
                    syncTimeCmd.SuccessMessage = App.GetResourceText("同步时间下发完成");
                    syncTimeCmd.FailMessage = App.GetResourceText("同步时间失败");
                    m_Manager.ExcuteCommand(syncTimeCmd);
                    dev.CmdResMsg = App.GetResourceText("开始同步时间");
                    Console.WriteLine("开始同步时间:" + ipStr);
                }
            }
        }

        /// <summary>
        /// Copies the name list from the device at srcIP to each selected device over direct
        /// CameraTcpClient connections, bypassing the manager's command queue. Each send blocks
        /// until it returns, and each row's message is set from the returned RetCode.
        /// </summary>
        public void SyncWhitelist2Device(string srcIP, bool isOversea)
        {
            var selectedDevices = Devices.Where(d => d.IsSelected).ToList();

            CameraTcpClient srccamClient = new CameraTcpClient(srcIP);
            CommandResult wlres = srccamClient.ExecuteGetWhitlelistCommand(isOversea);
            // Any non-zero RetCode from the source ends the method before any target is touched.
            // The message box goes through Dispatcher.Invoke, so it shows on the UI thread
            // whatever thread runs this method.
            if (wlres.RetCode != 0)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    return MessageDlg.Show(App.GetResourceText("获取白名单失败"));
                });
                return;
            }
            string whitelist = wlres.RetMsg;
            if (string.IsNullOrEmpty(whitelist))
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    return MessageDlg.Show(App.GetResourceText("获取到的白名单数据为空"));
                });

                return;
            }
            // A list text shorter than 34 characters that lacks "BlackNameList" gets
            // ",BlackNameList[]" appended before it is sent.
            if (whitelist.Length < 34 && !whitelist.Contains("BlackNameList"))
            {
                whitelist += ",BlackNameList[]";
            }
            // Every selected row is marked as started before the first send, so the grid shows the
            // whole batch as pending while the slow per-device calls run.
            foreach (DevConStatus dev in selectedDevices)
            {
                dev.CmdResMsg = App.GetResourceText("开始同步白名单");
                Console.WriteLine("开始同步白名单:" + dev.IPAddress);
            }
            // Devices are handled one after another. A failure marks only that row and the loop
            // continues with the next device.
            foreach (DevConStatus dev in selectedDevices)
            {
                string mac = dev.MACAddr;
                CameraTcpClient cam = new CameraTcpClient(dev.IPAddress);
                CommandResult res = cam.SendHvCommand("SetNameList", "SETTER", "CUSTOM", whitelist, isOversea,60000,60000);
                if (res.RetCode != 0)
                {
                    dev.CmdResMsg = App.GetResourceText("白名单同步失败");
                }
                else
                {
                    dev.CmdResMsg = App.GetResourceText("白名单同步完成");
                }
            }
        }

        /// <summary>
        /// Filter shared by the source and target sides of SyncParam2Device. It rejects null keys,
        /// empty paths, read-only keys and keys with Rank below 5, so a key of Rank 4 is never
        /// copied.
        /// </summary>
        private bool ShouldSyncParameter(ParameterKey key)
        {
            if (key == null || string.IsNullOrEmpty(key.Path))
            {
                return false;
            }
            if (key.ReadOnly || key.Rank < 5)
            {
                return false;
            }
            // Skip network/system keys that are high-risk or usually device specific.
            return !(key.Path.Contains("NetWork")
                || key.Path.Contains("BasicInfo")
                || key.Path.Contains("TcpipCfg")
                || key.Path.Contains("System")
                || key.Path.Contains("GB28181")
                || key.Path.Contains("MsCtrl"));
        }

        /// <summary>
        /// Returns the manager's SeltedexDevice for the row's MAC (compared case-insensitively) and
        /// reports in result whether it is usable. A device the manager does not hold is added with
        /// the row's IP and the view model's credentials. Any message from that step goes to
        /// NotifyResultString. A disconnected known device is reconnected, and only a successful
        /// connect is followed by InitDeviceInfo(false). The result starts as failure, so callers
        /// must check result.Success as well as the returned device.
        /// </summary>
        private SeltedexDevice GetOrConnectTargetDevice(DevConStatus dev, out ResultInfo result)
        {
            result = new ResultInfo(false, string.Empty);
            SeltedexDevice target = m_Manager.Devices.FirstOrDefault(r => string.Equals(r.MAC, dev.MACAddr, StringComparison.OrdinalIgnoreCase));
            if (target == null)
            {
                DeviceInfo info = new DeviceInfo();
                info.IPAddr = dev.IPAddress;
                info.MACAddr = dev.MACAddr;
                info.LoginUser = Username;
                info.LoginPasswd = Password;
                result = m_Manager.AddNewDevice(info, out target);
                if (!string.IsNullOrEmpty(result.Message))
                {
                    m_Manager.NotifyResultString = result.Message;
                }
                // If AddNewDevice gives no device through its out parameter, the manager's list is
                // searched again by MAC. The result from AddNewDevice is kept unchanged.
                if (target == null)
                {
                    target = m_Manager.Devices.FirstOrDefault(r => string.Equals(r.MAC, dev.MACAddr, StringComparison.OrdinalIgnoreCase));
                }
            }
            else
            {
                if (!target.Connected)
                {
                    result = target.ConnectDevice();
                    if (result.Success)
                    {
                        result = target.InitDeviceInfo(false);
                    }
                }
                else
                {
                    result = new ResultInfo(true, string.Empty);
                }
            }
            return target;
        }

        /// <summary>
        /// Copies eligible parameter values from the App's current device onto each selected
        /// device, then queues SaveParameterEx {mac} so the manager stores them. Only paths that
        /// pass ShouldSyncParameter on both sides and exist on the source are copied. The final row
        /// message arrives through NotifyCMDExcuted.
        /// </summary>
        public void SyncParam2Device(string srcIP, bool isOversea)
        {
            SeltedexDevice srcdev = (Application.Current as App).m_currentDevice;
            if (srcdev == null || srcdev.Keys == null || srcdev.Keys.Count == 0)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    return MessageDlg.Show(App.GetResourceText("源设备参数为空"));
                });
                return;
            }

            // The dictionary is keyed by path, case-insensitive. When the source has two keys with
            // the same path, the first one wins.
            Dictionary<string, ParameterKey> sourceParams = new Dictionary<string, ParameterKey>(StringComparer.OrdinalIgnoreCase);
            foreach (ParameterKey key in srcdev.Keys)
            {
                if (!ShouldSyncParameter(key))
                {
                    continue;
                }
                if (!sourceParams.ContainsKey(key.Path))
                {
                    sourceParams.Add(key.Path, key);
                }
            }
            if (sourceParams.Count == 0)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    return MessageDlg.Show(App.GetResourceText("无可同步参数"));
                });
                return;
            }

            var selectedDevices = Devices.Where(d => d.IsSelected).ToList();
            foreach (DevConStatus dev in selectedDevices)
            {
                dev.CmdResMsg = App.GetResourceText("开始同步参数");
                string mac = dev.MACAddr;
                string ip = dev.IPAddress;
                if (string.IsNullOrEmpty(mac) || string.IsNullOrEmpty(ip))
                {
                    dev.CmdResMsg = App.GetResourceText("参数同步失败");
                    continue;
                }

                ResultInfo conn;
                // A target counts as usable only if it is found or added, it connects, and its
                // Keys list is not null. Otherwise the row is marked failed and the loop moves on.
                SeltedexDevice target = GetOrConnectTargetDevice(dev, out conn);
                if (target == null || conn == null || !conn.Success || target.Keys == null)
                {
                    dev.CmdResMsg = App.GetResourceText("参数同步失败");
                    continue;
                }

                int updatedCount = 0;
                foreach (ParameterKey key in target.Keys)
                {
                    ParameterKey src;
                    if (!ShouldSyncParameter(key)) continue;
                    if (!sourceParams.TryGetValue(key.Path, out src)) continue;
                    if (src.Value == null) continue;
                    try
                    {
                        // Source values are trimmed before assignment, and a null source value is
                        // skipped. A setter that throws is ignored, and that key is not counted.
                        key.Value = src.Value.Trim();
                        updatedCount++;
                    }
                    catch
                    {
                        // Keep syncing other parameters even if one key fails to apply.
                    }
                }

                // When nothing was assigned, no save command is sent and the row says there was
                // nothing to sync.
                if (updatedCount == 0)
                {
                    dev.CmdResMsg = App.GetResourceText("无可同步参数");
                    continue;
                }

                DeviceCommand saveCmd = new DeviceCommand();
                saveCmd.CommandKey = "SaveParameterEx";
                saveCmd.Parameters = new string[] { mac };
                saveCmd.SuccessMessage = App.GetResourceText("参数同步完成");
                saveCmd.FailMessage = App.GetResourceText("参数同步失败");
                m_Manager.ExcuteCommand(saveCmd);
            }
        }
    }
}
