/*
 * Modal dialog that edits the IPv4 address, subnet mask and gateway for one device or a batch of
 * selected devices. In batch mode the end address is derived from the start address and the device
 * count, recomputed as the start field changes and again on confirm. On confirm it validates all
 * fields in a fixed order, stops at the first failure with a warning, and otherwise publishes the
 * values through the Result properties. Alt+9 and Alt+7 fill preset values, and Alt+1 loads values
 * from an INI section.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Net;
using System.Net.Sockets;
using DeviceConfigTool.CommonUtilityTool;
using DeviceConfigTool.UI.Dialogs;

namespace DeviceConfigTool.UI.Pages
{
    public partial class ModifyIpPage : Window
    {
        /// <summary>
        /// 主窗口选中设备数量
        /// </summary>
        private int _selectedCount;

        /// <summary>
        /// 修改后的起始IP地址（只读，供主窗口获取）
        /// </summary>
        public string ResultStartIp { get; private set; }

        /// <summary>
        /// 修改后的结束IP地址（只读，供主窗口获取）
        /// </summary>
        public string ResultEndIp { get; private set; }

        /// <summary>
        /// 修改后的子网掩码（只读，供主窗口获取）
        /// </summary>
        public string ResultSubnetMask { get; private set; }

        /// <summary>
        /// 修改后的网关地址（只读，供主窗口获取）
        /// </summary>
        public string ResultGateway { get; private set; }

        /// <summary>
        /// 修改后的设备名称（只读，供主窗口获取）
        /// </summary>
        public string ResultDevName { get; private set; }

        /// <summary>
        /// 构造函数，初始化IP段数据和窗口状态
        /// </summary>
        /// <param name="count">选中设备数量</param>
        /// <param name="startIp">初始起始IP地址</param>
        /// <param name="mask">初始子网掩码</param>
        /// <param name="gateway">初始网关地址</param>
        public ModifyIpPage(int count, string startIp, string mask, string gateway)
        {
            InitializeComponent();
            // The count is stored before the text boxes are filled and before CalculateEndIp runs,
            // because the end-address calculation reads it.
            _selectedCount = count;

            // 加载主窗口传入的初始值
            TxtStartIp.Text = startIp;
            TxtSubnetMask.Text = mask;
            TxtGateway.Text = gateway;

            // 多选模式显示结束IP栏位，单选模式隐藏
            RowEndIp.Height = count == 1 ? new GridLength(0) : GridLength.Auto;
            LblEndIp.Visibility = count == 1 ? Visibility.Collapsed : Visibility.Visible;
            TxtEndIp.Visibility = count == 1 ? Visibility.Collapsed : Visibility.Visible;

            // 标题文本本地化
            LblBeginIp.Text = count == 1 ? App.GetResourceText("IP地址") : App.GetResourceText("起始IP地址");
            if (count == 1) Title = App.GetResourceText("修改IP");

            // The end field is filled once at startup so batch mode shows a range before any edit.
            CalculateEndIp();

            // 窗口加载后自动获取焦点
            Loaded += (s, e) => { this.Focus(); };
        }

        /// <summary>
        /// 实时计算多选模式下的结束IP
        /// 基于起始IP + 设备数量-1自动计算
        /// 超出IP段范围时显示提示文本
        /// </summary>
        private void TxtStartIp_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            CalculateEndIp();
        }

        /// <summary>
        /// 核心IP段计算逻辑
        /// 结束IP = 起始IP最后一段 + (设备数量-1)，超出255时提示
        /// 输入不完整时：不计算不修改
        /// </summary>
        private void CalculateEndIp()
        {
            // While the start address is empty or not yet four dot-separated parts with a numeric
            // last part, the end field is left as it was.
            if (string.IsNullOrEmpty(TxtStartIp.Text)) return;
            string[] ipParts = TxtStartIp.Text.Split('.');
            if (ipParts.Length == 4 && int.TryParse(ipParts[3], out int lastPart))
            {
                int endPart = lastPart + _selectedCount - 1;
                if (endPart <= 255)
                    TxtEndIp.Text = string.Format("{0}.{1}.{2}.{3}", ipParts[0], ipParts[1], ipParts[2], endPart);
                else
                    TxtEndIp.Text = App.GetResourceText("超出IP段范围");
            }
        }

        /// <summary>
        /// 确认按钮点击事件
        /// 执行所有输入校验，通过后保存结果并关闭窗口
        /// 校验项：IP格式、掩码格式、网关格式、IP段范围
        /// </summary>
        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // 获取并去除首尾空格
            string startIp = TxtStartIp.Text.Trim();
            // 单选模式下不使用结束IP，赋值为空字符串
            string endIp = (TxtEndIp.Visibility == Visibility.Visible) ? TxtEndIp.Text.Trim() : string.Empty;
            string mask = TxtSubnetMask.Text.Trim();
            string gateway = TxtGateway.Text.Trim();

            // 逐项校验，校验失败即返回
            if (!IsValidIPv4(startIp)) { MessageDlg.Show("起始IP地址格式不正确", false, MessageDlg.DialogType.Warning, false); return; }
            if (TxtEndIp.Visibility == Visibility.Visible && !IsValidIPv4(endIp)) { MessageDlg.Show("结束IP地址格式不正确", false, MessageDlg.DialogType.Warning, false); return; }
            if (!IsValidIPv4(mask)) { MessageDlg.Show("子网掩码格式不正确", false, MessageDlg.DialogType.Warning, false); return; }
            if (!IsValidIPv4(gateway)) { MessageDlg.Show("网关地址格式不正确", false, MessageDlg.DialogType.Warning, false); return; }
            // This check runs only after the start address has passed the format check, so its
            // last part is already known to be between 0 and 255.
            if (!ValidateIpRange(startIp)) { MessageDlg.Show("批量IP地址超出IP段范围", false, MessageDlg.DialogType.Warning, false); return; }
            // 多选模式的结束IP由起始IP和设备数量决定，手工改动的结束IP不采用
            if (TxtEndIp.Visibility == Visibility.Visible) { CalculateEndIp(); endIp = TxtEndIp.Text.Trim(); }

            // 将输入值写入只读属性，供主窗口获取
            ResultStartIp = startIp;
            // In single mode ResultEndIp stays an empty string because endIp was never read from
            // the hidden box.
            ResultEndIp = endIp;
            ResultSubnetMask = mask;
            ResultGateway = gateway;

            // 设置 DialogResult = true，窗口关闭，主窗口收到 true
            DialogResult = true;
            // The Close call comes after DialogResult so the caller sees true when ShowDialog
            // returns.
            Close();
        }

        /// <summary>
        /// IPv4格式合法性校验
        /// 使用System.Net.IPAddress进行标准解析，拒绝格式非法的IP地址
        /// </summary>
        private bool IsValidIPv4(string ip)
        {
            if (string.IsNullOrWhiteSpace(ip)) return false;
            // IPAddress.TryParse alone is not enough: it also accepts shortened forms such as
            // 127.1, and the AddressFamily test rejects IPv6 text.
            if (!IPAddress.TryParse(ip, out IPAddress addr) || addr.AddressFamily != AddressFamily.InterNetwork)
                return false;
            string[] parts = ip.Split('.');
            // Requiring exactly four dot-separated parts rules out the shortened forms that
            // IPAddress.TryParse lets through.
            if (parts.Length != 4) return false;
            return parts.All(part => int.TryParse(part, out int octet) && octet >= 0 && octet <= 255);
        }

        /// <summary>
        /// IP段范围校验
        /// 起始IP最后一段 + (设备数量-1) 不能超过255
        /// 用于确认按钮点击时最终校验
        /// </summary>
        private bool ValidateIpRange(string startIp)
        {
            string[] ipParts = startIp.Split('.');
            if (ipParts.Length != 4 || !int.TryParse(ipParts[3], out int lastPart)) return false;
            // The rule matches CalculateEndIp, so a start address that would make the end field
            // show the out-of-range text fails here as well.
            return (lastPart + _selectedCount - 1) <= 255;
        }

        /// <summary>
        /// 取消按钮点击事件
        /// 设置 DialogResult = false，窗口关闭，主窗口收到 false 并放弃本次操作
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // A false result tells the caller to discard the edit; none of the Result properties
            // are assigned on this path.
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// 页面级快捷键监听（窗口获得焦点后全局生效）
        /// Alt+9：快速填充固定IP配置（192.168.1.100 / 255.255.255.0 / 192.168.1.1）
        /// Alt+7：加载Alt7配置（内置固定值：172.18.25.10）
        /// Alt+1：加载Alt1配置（读取配置文件，无配置则保留当前值）
        /// </summary>
        private void Page_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Alt+9 组合键判定
            if (e.SystemKey == Key.D9 && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                // 填充固定IP配置
                TxtStartIp.Text = "192.168.1.100";
                // While Alt is held, WPF reports the key as Key.System and puts the real key in
                // SystemKey, which is why SystemKey is compared. The exact Modifiers match means
                // Ctrl+Alt or Shift+Alt combinations do not trigger a preset.
                TxtSubnetMask.Text = "255.255.255.0";
                TxtGateway.Text = "192.168.1.1";
                // Marking the event handled in this preview handler keeps the Alt+digit press from
                // reaching the focused text box or the window's menu handling.
                e.Handled = true; // 标记事件处理完毕，阻止系统默认行为
            }
            else if (e.SystemKey == Key.D7 && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                TxtStartIp.Text = "172.18.25.10";
                TxtSubnetMask.Text = "255.255.0.0";
                TxtGateway.Text = "172.18.9.28";
                e.Handled = true;
            }
            else if (e.SystemKey == Key.D1 && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                // The current field text is passed as the third argument of each read, and each
                // field is overwritten only when the value returned differs from what it already
                // holds.
                string readSaveIP = IniHelper.Read("IP", "ALT1_IP", TxtStartIp.Text);
                string readSaveMask = IniHelper.Read("IP", "ALT1_MASK", TxtSubnetMask.Text);
                string readSaveGate = IniHelper.Read("IP", "ALT1_GATE", TxtGateway.Text);
                if (readSaveIP != TxtStartIp.Text) TxtStartIp.Text = readSaveIP;
                if (readSaveMask != TxtSubnetMask.Text) TxtSubnetMask.Text = readSaveMask;
                if (readSaveGate != TxtGateway.Text) TxtGateway.Text = readSaveGate;

                e.Handled = true;
            }
        }
    }
}
