/*
 * Shows the application's current device (name, serial number, online status, version and
 * encryption info) and keeps the display in step as the device or its properties change. On load
 * it subscribes to the application's device-change event and runs the same handler once for the
 * device already selected. Each switch moves the PropertyChanged and command subscriptions from
 * the old device to the new one, refills the text fields and queries the device over TCP for its
 * encryption info. Property changes are passed through the dispatcher before they touch controls.
 * DeviceVersion is published through INotifyPropertyChanged, with the page as its own DataContext.
 * Buttons copy the serial number and send a rename command, and the mouse wheel scrolls sideways.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Seltedex.SmartDevice;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Automation;
using MiniExcelLibs;
using DeviceConfigTool.UI.Dialogs;
using Newtonsoft.Json;
using System.Windows.Threading;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Security.Policy;
using DeviceConfigTool.CommonUtilityTool;
using DeviceConfigTool.UI.UIControl;
using Microsoft.Win32;
using System.IO.Compression;
using System.Windows.Forms.VisualStyles;
using System.Windows.Media.TextFormatting;

namespace DeviceConfigTool.UI.Pages
{
    /// <summary>
    /// DeviceStatusPage.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceStatusPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// 属性修改通知接口实现
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        // 属性修改通知
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills in the calling member's name, so DeviceVersion's setter
            // raises "DeviceVersion" without passing it.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 设备版本
        /// </summary>
        private string _deviceVersion;

        /// <summary>
        /// 设备版本
        /// </summary>
        public string DeviceVersion
        {
            get { return _deviceVersion; }
            set
            {
                _deviceVersion = value;
                // Raised on every assignment, even when the value is unchanged, so bindings
                // refresh each time.
                NotifyPropertyChanged();
            }
        }

        public DeviceStatusPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 加载
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            App app = (App)App.Current;
            // Later device switches arrive through this event; the device already selected at load
            // time is handled by the direct call below.
            app.CurrentDeviceChanged += Application_NotifyCurrentDeviceChanged;

            // 与切换设备相同：订阅当前设备的命令和属性通知，并填写名称、序列号、状态和加密信息
            Application_NotifyCurrentDeviceChanged(null, app.m_currentDevice);

            //设置数据上下文为当前页面
            this.DataContext = this;
        }

        /// <summary>
        /// 页面关闭
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            App app = (App)App.Current;
            app.CurrentDeviceChanged -= Application_NotifyCurrentDeviceChanged;

            // Removes the per-device subscriptions made in Application_NotifyCurrentDeviceChanged,
            // so the device no longer calls into this page after it unloads.
            if (app.m_currentDevice != null)
            {
                app.m_currentDevice.NotifyCMDExcuted -= CurrentDevice_NotifyCMDExcuted;
                app.m_currentDevice.PropertyChanged -= CurrentDevice_PropertyChanged;
            }

            //取消数据上下文绑定
            this.DataContext = null;
        }

        /// <summary>
        /// 应用程序当前设备发生变化时的事件处理
        /// </summary>
        /// <param name="oldDevice">旧设备</param>
        /// <param name="newDevice">新设备</param>
        private void Application_NotifyCurrentDeviceChanged(SeltedexDevice oldDevice, SeltedexDevice newDevice)
        {
            // 先移除旧设备订阅，再添加新设备订阅
            if (oldDevice != null)
            {
                // The old device is detached before the new one is subscribed, so events from the
                // previous device cannot overwrite fields that now belong to the new one.
                oldDevice.PropertyChanged -= CurrentDevice_PropertyChanged;
                oldDevice.NotifyCMDExcuted -= CurrentDevice_NotifyCMDExcuted;

                // 清空参数
                InitParameter(null);
            }

            if (newDevice != null)
            {
                // Each += here must be paired with a -= later, because adding a handler that is
                // already subscribed registers it a second time and runs it twice per event.
                newDevice.PropertyChanged += CurrentDevice_PropertyChanged;
                newDevice.NotifyCMDExcuted += CurrentDevice_NotifyCMDExcuted;

                // 获取配置文件参数
                InitParameter(newDevice);

                // BeginInvoke only queues these assignments. When this handler runs on the UI
                // thread, they take effect after it returns, which is after the encryption query
                // below.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    txtName.Text = newDevice.DeviceName;
                    txtSN.Text = newDevice.DeviceSN;
                    txtStatus.Text = GetDevConnStatus(newDevice.IsOnline);
                }));

                // 先清空上一台设备的加密信息，查询失败时不再显示它
                UpdateUI(() => txtEncrypt.Text = "");
                try
                {
                    // The query is made inline, so this handler does not continue until
                    // SendHvCommand returns or throws.
                    CameraTcpClient camTcpClient = new CameraTcpClient(newDevice.IP);
                    CommandResult res = camTcpClient.SendHvCommand("GetEncrpytInfo", "GETTER", "STRING", "0", newDevice.isOverseas, 10000, 10000);
                    // The field is updated only for return code 0 with a non-empty reply.
                    // Otherwise txtEncrypt stays empty.
                    if (res.RetCode == 0 && res.RetMsg != string.Empty)
                    {
                        string strEncrypt = res.RetMsg;
                        // UpdateUI runs the assignment at once when already on the UI thread, and
                        // otherwise waits for the dispatcher to run it.
                        UpdateUI(() =>
                        {
                            txtEncrypt.Text = strEncrypt;

                        });
                    }
                }
                catch (Exception ex)
                {
                    // Any failure of the query is only written to the console, and txtEncrypt
                    // keeps the empty text set before the try.
                    Console.WriteLine("查询异常: " + ex.Message);
                }

            }
            else
            {
                // With no new device, all four fields are blanked and the status shows the offline
                // text from GetDevConnStatus(false).
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    txtName.Text = "";
                    txtSN.Text = "";
                    txtStatus.Text = GetDevConnStatus(false);
                    txtEncrypt.Text = "";
                }));
            }
        }

        /// <summary>
        /// 命令执行完成通知委托实现
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="result"></param>
        private void CurrentDevice_NotifyCMDExcuted(object sender, DeviceCommand cmd, bool result)
        {
        }

        /// <summary>
        /// 初始化界面参数：设备版本
        /// </summary>
        private void InitParameter(SeltedexDevice newDevice)
        {
            // A null device, passed when the old one is dropped, blanks DeviceVersion so the
            // previous device's version does not stay bound.
            if (newDevice != null)
            {
                //设备版本
                DeviceVersion = newDevice.DevVersion;
            }
            else
            {
                //设备版本
                DeviceVersion = "";
            }
        }

        /// <summary>
        /// 当前设备属性修改实现（如状态修改）
        /// </summary>
        /// <param name="sender"></param>
        private void CurrentDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Application.Current is read with ?., so a missing application gives a null
            // dispatcher and the handler returns below.
            Dispatcher disp = Application.Current?.Dispatcher;
            // 检查disp是否为null或已关闭
            if (disp == null || disp.HasShutdownStarted || disp.HasShutdownFinished)
            {
                return; // 直接返回，避免异常
            }

            // Only IsOnline, DeviceName and Status are handled; other property names are ignored.
            if (e.PropertyName == "IsOnline")
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // If the sender is not a SeltedexDevice, the queued action does nothing.
                    SeltedexDevice dev = sender as SeltedexDevice;
                    if (dev == null)
                    {
                        return;
                    }
                    // Uses the same two resource keys as GetDevConnStatus, so a live change and a
                    // device switch show identical text.
                    if (dev.IsOnline)
                    {
                        txtStatus.Text = App.GetResourceText("设备当前在线");
                    }
                    else
                    {
                        txtStatus.Text = App.GetResourceText("设备当前离线");
                    }
                }));
            }
            else if (e.PropertyName == "DeviceName")
            {
                //名称
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The name is read when the queued action runs, so it shows the device's name
                    // at that moment rather than at the time of the event.
                    txtName.Text = (sender as SeltedexDevice).DeviceName;
                }));
            }
            else if (e.PropertyName == "Status")
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    SeltedexDevice dev = sender as SeltedexDevice;
                    if (dev == null)
                    {
                        return;
                    }
                    // DeviceVersion is refreshed only on entering the 连接 state. Other states leave
                    // the last version shown, so the version read at switch time is replaced once
                    // the device connects.
                    if (dev.Status == DeviceStatus.连接)
                    {
                        //状态设为已连接，设备版本取该变量
                        DeviceVersion = dev.DevVersion;
                    }
                }));
            }
        }

        /// <summary>
        /// 状态描述
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public string GetStatusDescription(DeviceStatus status)
        {
            // Maps each handled DeviceStatus to a text that also serves as a resource key. For
            // example, DeviceStatus.断开 gives "已断开", which is then looked up with TryFindResource.
            string strDesc = "";
            switch (status)
            {
                case DeviceStatus.连接:
                    strDesc = "已连接";
                    break;
                case DeviceStatus.未连接:
                    strDesc = "未连接";
                    break;
                case DeviceStatus.断开:
                    strDesc = "已断开";
                    break;
                case DeviceStatus.连接中:
                    strDesc = "正在连接";
                    break;
                case DeviceStatus.重连:
                    strDesc = "尝试重连";
                    break;
                case DeviceStatus.停止:
                    strDesc = "已停止";
                    break;
                default:
                    // Values outside the six handled cases skip the resource lookup and return the
                    // enum name.
                    return status.ToString();
            }

            // 查找资源文本，找不到则返回原文
            object res = Application.Current.TryFindResource(strDesc);
            // If no resource exists under that key, the key text itself is returned, e.g. "已连接"
            // for DeviceStatus.连接.
            if (res == null)
            {
                return strDesc;
            }
            return res.ToString();
        }

        /// <summary>
        /// 设备在线状态描述
        /// </summary>
        /// <param name="isOnline"></param>
        /// <returns></returns>
        public string GetDevConnStatus(bool isOnline)
        {
            if (isOnline)
            {
                return App.GetResourceText("设备当前在线");
            }
            else
            {
                return App.GetResourceText("设备当前离线");
            }
        }


        /// <summary>
        /// 刷新ui
        /// </summary>
        /// <param name="action"></param>
        private void UpdateUI(Action action)
        {
            // Invoke blocks the calling thread until the action has run on the UI thread, unlike
            // the BeginInvoke calls used elsewhere on this page.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(action); // 切换到 UI 线程执行
            }
            else
            {
                action(); // 已经在 UI 线程，直接执行
            }
        }
        #region 事件处理

        /// <summary>
        /// 复制按钮点击
        /// </summary>
        private void btnCopySN_Click(object sender, RoutedEventArgs e)
        {
            // A blank or whitespace-only serial number is not copied, and no message is shown.
            if (!string.IsNullOrWhiteSpace(txtSN.Text))
            {
                // Clipboard.SetText can throw when the clipboard cannot be opened; such an error
                // is only logged to the console, and no message is shown.
                try
                {
                    System.Windows.Clipboard.SetText(txtSN.Text);

                    // 使用已有的消息窗口类
                    MessageDlg.Show(
                        msgKey: "序列号已复制",
                        isRawString: false,
                        type: MessageDlg.DialogType.Info,
                        showCancel: false
                    );
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("复制失败: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// 修改名称按钮点击：确定后向当前设备发送改名命令，名称在设备的 DeviceName 变化时更新
        /// </summary>
        private void btnModifyName_Click(object sender, RoutedEventArgs e)
        {
            App app = (App)App.Current;
            // With no current device, the rename dialog is never opened.
            if (app.m_currentDevice == null)
            {
                return;
            }
            ModifyDevNamePage dlg = new ModifyDevNamePage(app.m_currentDevice.DeviceName);
            dlg.Owner = Window.GetWindow(this);
            // ShowDialog returns true only when the dialog sets DialogResult to true; false or
            // null, as when the dialog is just closed, sends nothing.
            if (dlg.ShowDialog() == true)
            {
                DeviceCommand cmd = new DeviceCommand() { CommandKey = SeltedexDevice.CMD_SETNAME, Parameters = dlg.NewDeviceName };
                app.m_currentDevice.SendCommand(new DeviceCommand[] { cmd });
            }
        }

        /// <summary>
        /// 滚动条鼠标滚轮滚动事件
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the preview event handled below stops the ScrollViewer's own vertical wheel
            // scrolling, so the wheel only scrolls sideways.
            ScrollViewer svSender = sender as ScrollViewer;
            if (svSender == null)
            {
                return;
            }
            // A positive Delta (wheel away from the user) scrolls one line left, and zero or
            // negative scrolls one line right.
            if (e.Delta > 0)
            {
                //水平滚动条向左滚动一段距离
                svSender.LineLeft();
            }
            else
            {
                //水平滚动条向右滚动一段距离
                svSender.LineRight();
            }
            //标记鼠标事件       
            e.Handled = true;
        }
        #endregion
    }
}
