/*
 * Window that sends LED screen and voice board settings to the application's current device, and
 * reads and writes its idle display configuration. Commands go into the device's command queue as
 * DeviceCommand objects with string parameters. Their outcomes come back through the device's
 * NotifyCMDExcuted event, which is handled on the UI dispatcher to show a result popup or to load
 * the returned JSON into Led. Subscriptions follow the App's current device: attached on load,
 * moved when CurrentDeviceChanged fires, and detached on unload.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DeviceConfigTool.UI.Dialogs.DlgPage;
using Seltedex.SmartDevice;

namespace DeviceConfigTool.UI.Dialogs
{
    /// <summary>
    /// 显示与语音：LED屏与语音板的设置命令，以及空闲显示（动态广告）的读取与下发
    /// </summary>
    public partial class DisplayAndVoiceDlg : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private SeltedexDevice _device;

        /// <summary>
        /// Backing view model for the LED bindings; it receives the device through _CurrentDevice
        /// and is refreshed on every device switch.
        /// </summary>
        public LedConfigViewModel Led { get; } = new LedConfigViewModel();

        public DisplayAndVoiceDlg()
        {
            InitializeComponent();
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var app = (App)Application.Current;
            app.CurrentDeviceChanged += Application_NotifyCurrentDeviceChanged;
            if (app.m_currentDevice != null)
            {
                app.m_currentDevice.NotifyCMDExcuted += CurrentDevice_NotifyCMDExcuted;
            }
            InitParameter(app.m_currentDevice);
            // DataContext is the window itself, so the XAML binds through Led and the other
            // properties of this class.
            this.DataContext = this;
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            var app = (App)Application.Current;
            app.CurrentDeviceChanged -= Application_NotifyCurrentDeviceChanged;
            if (app.m_currentDevice != null)
            {
                // Unsubscribes from whichever device is current at unload time.
                app.m_currentDevice.NotifyCMDExcuted -= CurrentDevice_NotifyCMDExcuted;
            }
            _device = null;
            this.DataContext = null;
        }

        private void Application_NotifyCurrentDeviceChanged(SeltedexDevice oldDevice, SeltedexDevice newDevice)
        {
            // The old device is detached and the panel reset before the new one is attached, so a
            // switch to null leaves the panel disabled.
            if (oldDevice != null)
            {
                oldDevice.NotifyCMDExcuted -= CurrentDevice_NotifyCMDExcuted;
                InitParameter(null);
            }
            if (newDevice != null)
            {
                newDevice.NotifyCMDExcuted += CurrentDevice_NotifyCMDExcuted;
                InitParameter(newDevice);
            }
        }

        private void CurrentDevice_NotifyCMDExcuted(object sender, DeviceCommand cmd, bool result)
        {
            var dispatcher = Application.Current?.Dispatcher;
            // Events are dropped once the application has started shutting down, or when the
            // command is null.
            if (dispatcher == null || dispatcher.HasShutdownStarted || cmd == null) return;

            // BeginInvoke queues the handling on the UI thread without blocking the thread that
            // raised the event.
            dispatcher.BeginInvoke(new Action(() =>
            {
                if (Application.Current == null) return;
                // Command keys not listed below are ignored, so other commands run on the same
                // device show no popup here.
                switch (cmd.CommandKey)
                {
                    case SeltedexDevice.CMD_LED_AD_CONFIG:
                        // 读取成功时 Parameters 为设备返回的 JSON
                        if (cmd.IsSuccess)
                            Led.LoadFromJson((string)cmd.Parameters);
                        else
                            ExecuteResultWindow.Show("执行失败", false);
                        break;
                    case SeltedexDevice.CMD_SET_LED_AD_CONFIG:
                    case SeltedexDevice.CMD_SET_LED_DISPLAY_VOLUME:
                    case SeltedexDevice.CMD_SET_LED_DISPLAY_MODE:
                    case SeltedexDevice.CMD_SET_LED_LIGHT:
                    case SeltedexDevice.CMD_SET_LED_COLOR_MODE:
                    case SeltedexDevice.CMD_SET_LED_ENABLE_TTS:
                    case SeltedexDevice.CMD_SET_LED_DISPLAYORIENTATION:
                    case SeltedexDevice.CMD_SET_LED_MODE:
                    case SeltedexDevice.CMD_SET_LED_485_CHANNEL:
                        ExecuteResultWindow.Show(cmd.IsSuccess ? "执行成功" : "执行失败", cmd.IsSuccess);
                        break;
                }
            }));
        }

        private void InitParameter(SeltedexDevice newDevice)
        {
            _device = newDevice;
            Led._CurrentDevice = newDevice;
            // With no device the whole panel is disabled.
            MainPanel.IsEnabled = _device != null;
            // An empty property name tells WPF that every property changed, which refreshes all
            // bindings of the window and of Led.
            NotifyPropertyChanged(string.Empty);
            Led.NotifyPropertyChanged(string.Empty);
            if (_device != null)
            {
                // Attaching a device immediately requests the idle display configuration so the
                // table gets filled.
                SendLedCommand(SeltedexDevice.CMD_LED_AD_CONFIG, string.Empty);
            }
        }

        /// <summary>
        /// LED屏与语音板命令的参数均为字符串
        /// </summary>
        private void SendLedCommand(string commandKey, string value)
        {
            // Clicks made while no device is set do nothing.
            if (_device == null) return;
            var cmd = new DeviceCommand()
            {
                CommandKey = commandKey,
                Parameters = value,
                SuccessMessage = App.GetResourceText("执行成功"),
                FailMessage = App.GetResourceText("执行失败")
            };
            // The command only enters the device queue; its success or failure is reported later
            // through CurrentDevice_NotifyCMDExcuted.
            _device.SendCommand(cmd);
        }

        private void BtVolume_Click(object sender, RoutedEventArgs e)
        {
            // Text box values are sent raw, without validation.
            SendLedCommand(SeltedexDevice.CMD_SET_LED_DISPLAY_VOLUME, tbVolume.Text);
        }

        private void BtDisplayMode_Click(object sender, RoutedEventArgs e)
        {
            // The display mode value sent is the Tag string of the selected ComboBoxItem.
            SendLedCommand(SeltedexDevice.CMD_SET_LED_DISPLAY_MODE, (string)((ComboBoxItem)cbDisplayMode.SelectedItem).Tag);
        }

        private void BtLight_Click(object sender, RoutedEventArgs e)
        {
            SendLedCommand(SeltedexDevice.CMD_SET_LED_LIGHT, tbLight.Text);
        }

        private void BtColorMode_Click(object sender, RoutedEventArgs e)
        {
            SendLedCommand(SeltedexDevice.CMD_SET_LED_COLOR_MODE, tbColorMode.Text);
        }

        private void BtTTS_Click(object sender, RoutedEventArgs e)
        {
            // Unchecked and indeterminate both send "0".
            SendLedCommand(SeltedexDevice.CMD_SET_LED_ENABLE_TTS, cbTTS.IsChecked == true ? "1" : "0");
        }

        private void BtOrientation_Click(object sender, RoutedEventArgs e)
        {
            SendLedCommand(SeltedexDevice.CMD_SET_LED_DISPLAYORIENTATION, tbOrientation.Text);
        }

        private void BtLedType_Click(object sender, RoutedEventArgs e)
        {
            SendLedCommand(SeltedexDevice.CMD_SET_LED_MODE, tbLedType.Text);
        }

        private void Bt485Channel_Click(object sender, RoutedEventArgs e)
        {
            SendLedCommand(SeltedexDevice.CMD_SET_LED_485_CHANNEL, tb485Channel.Text);
        }

        private void BtGetLedAdConfig_Click(object sender, RoutedEventArgs e)
        {
            SendLedCommand(SeltedexDevice.CMD_LED_AD_CONFIG, string.Empty);
        }

        private void BtSetLedAdConfig_Click(object sender, RoutedEventArgs e)
        {
            // 先提交表格中正在编辑的单元格
            dgIdleItems.CommitEdit(DataGridEditingUnit.Row, true);
            // Without the commit, GetConfigJson could miss a value still being typed in the
            // current row.
            SendLedCommand(SeltedexDevice.CMD_SET_LED_AD_CONFIG, Led.GetConfigJson());
        }
    }
}
