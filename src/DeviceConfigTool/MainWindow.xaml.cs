/*
 * Main window of the device configuration tool: it follows the App's current device, enables the
 * parameter panel only after that device is connected and its parameters have been refreshed, and
 * sends save, reset and refresh commands to the device. Device results come back through
 * NotifyCMDExcuted and are handled on the UI thread, where a successful save or restore can be
 * followed by a reset and, after reconnection, a parameter refresh. A wait mask shown by ShowWait
 * covers the window while such a chain runs, and the result handlers hide it again. Settings
 * dialogs are opened modally and, for most of them, changed keys are saved automatically when the
 * dialog closes. The video row is resized on every size change so the picture stays at 16:9.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using DeviceConfigTool.Dialogs;
using DeviceConfigTool.UI.Dialogs;
using DeviceConfigTool.UI.Dialogs.DlgPage;
using DeviceConfigTool.UI.Pages;
using Seltedex.SmartDevice;
using DeviceCommand = Seltedex.SmartDevice.DeviceCommand;
using ParameterKey = Seltedex.SmartDevice.ParameterKey;

namespace DeviceConfigTool
{
    /// <summary>
    ///     MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the text shown after the title prefix; the constructor replaces this starting
        /// value with the assembly version before the window is loaded.
        /// </summary>
        private string _VersionString = "1.0.0.0";

        public MainWindow()
        {
            InitializeComponent();
            DeviceStatusBar.Content = new DeviceStatusPage();
            ResultFrame.Content = new Pages.ResultPage();
            DevFrame.Content = new IdentificationSettingsPage();
            var ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            _VersionString = string.Format("V{0}.{1}.{2}.{3}", ver.Major, ver.Minor, ver.Build, ver.Revision);
        }

        /// <summary>
        /// 更新窗口标题
        /// </summary>
        private void UpdateTitle(string version)
        {
            string prefix = Application.Current.TryFindResource("调试助手") as string ?? "调试助手";
            Title = prefix + " " + version;
        }

        /// <summary>
        /// Subscribes to the App events on load; Page_Unloaded removes exactly the same handlers,
        /// so load/unload cycles never leave duplicate subscriptions that would handle one result
        /// twice.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            var app = (App) Application.Current;

            app.CurrentDeviceChanged += Application_NotifyCurrentDeviceChanged;
            app.DeviceStatusChanged += Application_NotifyDevStatus;
            app.CurrentLanguageChanged += Application_ChangeLanguage;
            // 卸载时解除的当前设备命令结果事件，再次加载时重新挂上
            if (app.m_currentDevice != null)
            {
                app.m_currentDevice.NotifyCMDExcuted += CurrentDevice_NotifyCMDExcuted;
            }

            // The panel starts disabled and is only enabled by a successful RefreshParameter
            // result or a device change to an already connected device.
            DevSettingPanel.IsEnabled = false;
            spSaveButton.IsEnabled = false;
            UpdateTitle(_VersionString);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            var app = (App) Application.Current;

            app.CurrentDeviceChanged -= Application_NotifyCurrentDeviceChanged;
            app.DeviceStatusChanged -= Application_NotifyDevStatus;
            app.CurrentLanguageChanged -= Application_ChangeLanguage;
            if (app.m_currentDevice != null)
            {
                app.m_currentDevice.NotifyCMDExcuted -= CurrentDevice_NotifyCMDExcuted;
            }
        }

        /// <summary>
        /// Moves the command-result subscription from the old device to the new one, so only
        /// results of the current device reach CurrentDevice_NotifyCMDExcuted.
        /// </summary>
        private void Application_NotifyCurrentDeviceChanged(SeltedexDevice oldDevice, SeltedexDevice newDevice)
        {
            if (oldDevice != null)
            {
                oldDevice.NotifyCMDExcuted -= CurrentDevice_NotifyCMDExcuted;
            }

            if (newDevice != null)
            {
                newDevice.NotifyCMDExcuted += CurrentDevice_NotifyCMDExcuted;

                // For overseas devices this may change the locale key and send a save, which shows
                // the wait mask until the save result arrives.
                OnAutoChangeENCN(newDevice);
            }

            // The panel is usable right away only when the new device is already in
            // DeviceStatus.连接; a null device or any other status leaves it disabled.
            UpdateParameterPanelEnabled(newDevice != null && newDevice.Status == DeviceStatus.连接);

            // 根据设备类型显示/隐藏外设设定按钮（海外模式下不显示）
            if (newDevice != null)
            {
                // With no new device the button keeps whatever visibility it had before.
                BtPeripheralSet.Visibility = newDevice.isOverseas 
                    ? Visibility.Collapsed 
                    : Visibility.Visible;
            }
        }

        /// <summary>
        /// The parameter panel and the save button are always switched together so that saving is
        /// never possible while parameters can't be edited.
        /// </summary>
        private void UpdateParameterPanelEnabled(bool enabled)
        {
            DevSettingPanel.IsEnabled = enabled;
            spSaveButton.IsEnabled = enabled;
        }

        private void Application_ChangeLanguage(LanguageType type)
        {
            // Queued at Background priority so the locale update and title refresh run after the
            // pending UI work for the language switch.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                OnAutoChangeENCN((Application.Current as App).m_currentDevice);

                UpdateTitle(_VersionString);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Dispatches on the command key and marshals each case onto the UI thread, passing cmd as
        /// the BeginInvoke argument; unknown keys are ignored.
        /// </summary>
        private void CurrentDevice_NotifyCMDExcuted(object sender, DeviceCommand cmd, bool result)
        {
            switch (cmd.CommandKey)
            {
                case "SaveParameterEx":
                    Dispatcher.BeginInvoke((ParameterizedThreadStart) delegate(object parameter)
                    {
                        // Every save result hides the wait mask first, whether or not a reset
                        // follows.
                        HideWait();

                        var command = (DeviceCommand) parameter;

                        // Parameters is compared as an object: a boxed 0 from OnAutoSaveXML or
                        // OnAutoChangeENCN skips the reset, while 1 from a confirmed reset prompt
                        // sends ResetDevice with parameter 2.
                        if (command.IsSuccess && !0.Equals(command.Parameters))
                        {
                            var app = (Application.Current as App);

                            //发送复位设备
                            var resetCmd = new DeviceCommand();
                            resetCmd.CommandKey = "ResetDevice";
                            resetCmd.SuccessMessage = "复位设备成功..";
                            resetCmd.FailMessage = "复位设备失败..";
                            resetCmd.Parameters = 2;
                            resetCmd.isKeyParameter = false;
                            app.m_currentDevice.SendCommand(resetCmd);
                        }
                        // Set only by OnAutoChangeENCN; the current device is reassigned the same
                        // way as after a refresh. If that assignment reaches
                        // Application_NotifyCurrentDeviceChanged, the locale already matches, so
                        // no second save is sent.
                        if (command.IsUpDateUI)
                        {
                            var app = (Application.Current as App);
                            app.m_currentDevice = app.m_currentDevice;
                        }
                    }, System.Windows.Threading.DispatcherPriority.Normal, cmd);
                    break;
                case "RestoreDefault":
                    Dispatcher.BeginInvoke((ParameterizedThreadStart) delegate(object parameter)
                    {
                        var command = (DeviceCommand) parameter;

                        // On success the wait mask stays up through the reset; it is hidden by the
                        // ResetDevice failure path or by the RefreshParameter result that follows
                        // reconnection.
                        if (command.IsSuccess)
                        {
                            var app = (Application.Current as App);

                            //发送复位设备
                            var resetCmd = new DeviceCommand();
                            resetCmd.CommandKey = "ResetDevice";
                            resetCmd.SuccessMessage = "复位设备成功..";
                            resetCmd.FailMessage = "复位设备失败..";
                            resetCmd.Parameters = 2;
                            resetCmd.isKeyParameter = false;
                            app.m_currentDevice.SendCommand(resetCmd);
                        }
                        else
                        {
                            HideWait();
                            MessageDlg.Show("Str_Warning_Save_Para_Fail", false, MessageDlg.DialogType.Warning);
                        }
                    }, System.Windows.Threading.DispatcherPriority.Normal, cmd);
                    break;
                case "ResetDevice":
                    Dispatcher.BeginInvoke((ParameterizedThreadStart) delegate(object parameter)
                    {
                        var command = (DeviceCommand) parameter;

                        // A successful reset locks the panel until the device reports
                        // DeviceStatus.连接 again and the refresh sent in
                        // Application_NotifyDevStatus succeeds.
                        if (command.IsSuccess)
                        {
                            UpdateParameterPanelEnabled(false);
                        }
                        else
                        {
                            // 复位失败不会重连，恢复默认后留着的等待遮罩在此隐藏
                            HideWait();
                        }
                    }, System.Windows.Threading.DispatcherPriority.Normal, cmd);
                    break;
                case "RefreshParameter":
                    Dispatcher.BeginInvoke((ParameterizedThreadStart) delegate(object parameter)
                    {
                        var command = (DeviceCommand) parameter;
                        var app = (Application.Current as App);

                        // The panel is enabled only if the refresh succeeded and the current
                        // device is still connected when the result is handled on the UI thread.
                        if (command.IsSuccess && app.m_currentDevice != null &&
                            app.m_currentDevice.Status == DeviceStatus.连接)
                        {
                            HideWait();
                            UpdateParameterPanelEnabled(true);

                            //初始化界面
                            app.m_currentDevice = app.m_currentDevice;
                        }
                        else
                        {
                            // 刷新失败也隐藏等待遮罩，否则窗口一直被挡住
                            HideWait();
                            UpdateParameterPanelEnabled(false);
                        }
                    }, System.Windows.Threading.DispatcherPriority.Normal, cmd);
                    break;
            }
        }

        /// <summary>
        /// Every status disables the panel; only DeviceStatus.连接 on the current device also sends
        /// RefreshParameter, whose result decides whether the panel is enabled again.
        /// </summary>
        private void Application_NotifyDevStatus(SeltedexDevice Device)
        {
            Console.WriteLine("Main NotifyDevStatus: "+Device.IP+" "+Device.DeviceSN +" "+ Device.Status.ToString());

            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (Device.Status == DeviceStatus.重连 || Device.Status == DeviceStatus.连接中 || Device.Status == DeviceStatus.未连接)
                {
                    UpdateParameterPanelEnabled(false);
                }
                else if (Device.Status == DeviceStatus.连接)
                {
                    UpdateParameterPanelEnabled(false);

                    var app = (Application.Current as App);
                    // Status events for devices other than the current one never trigger a
                    // refresh.
                    if (app.m_currentDevice == Device && app.m_currentDevice != null)
                    {
                        var cmd = new DeviceCommand();
                        cmd.CommandKey = "RefreshParameter";
                        // Parameters is true here, unlike the integer values used by the save
                        // commands.
                        cmd.Parameters = true;
                        cmd.SuccessMessage = "获取参数成功..";
                        cmd.FailMessage = "获取参数失败..";
                        app.m_currentDevice.SendCommand(cmd);
                    }
                }
                else
                {
                    UpdateParameterPanelEnabled(false);
                }
            }));
        }

        /// <summary>
        /// Handles the Click event of the SettingButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void SettingButton_Click(object sender, RoutedEventArgs e)
        {
            // Opened modally, centred on the main window and kept on top; nothing is saved
            // afterwards.
            var dlg = new SettingDlg();
            dlg.Owner = Application.Current.MainWindow;
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlg.Topmost = true;
            dlg.ShowDialog();
        }

        /// <summary>
        /// The message is looked up as a resource key, with "Please Wait..." when the key has no
        /// resource; ToolPanel is disabled so no new command can be started while one runs.
        /// </summary>
        public void ShowWait(string messageKey = "请等待")
        {
            var res = Application.Current.TryFindResource(messageKey);
            WaitText.Text = res?.ToString() ?? "Please Wait...";
            WaitMask.Visibility = Visibility.Visible;

            ToolPanel.IsEnabled = false;
        }

        /// <summary>
        /// Not counted: one call hides the mask however many ShowWait calls came before.
        /// </summary>
        public void HideWait()
        {
            WaitMask.Visibility = Visibility.Collapsed;

            ToolPanel.IsEnabled = true;
        }

        /// <summary>
        /// Saves all changed keys; if any key in the list below changed, the device is reset after
        /// saving when the user confirms.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            var app = (Application.Current as App);

            var list = new List<ParameterKey>();
            // Changes to these four keys are the ones that lead to the reset prompt; keys that are
            // absent on the device are simply left out of the list.
            var m_PriorCountry = app.m_currentDevice?.Keys.FirstOrDefault(r => r.Path == "Tracker//ALG//PLATE//Recog//PriorCountry");
            var m_LeachMode = app.m_currentDevice?.Keys.FirstOrDefault(r => r.Path == "HvDsp//FilterRule//Leach");
            var m_BtName = app.m_currentDevice?.Keys.FirstOrDefault(r => r.Path == "HvDsp//Bluetooth//Name");
            var key = app.m_currentDevice?.Keys.FirstOrDefault(r => r.Path == "System//AutoGetIP");

            if (m_PriorCountry != null)
                list.Add(m_PriorCountry);

            if (m_BtName != null)
                list.Add(m_BtName);

            if (key != null)
                list.Add(key);

            if (m_LeachMode != null)
                list.Add(m_LeachMode);

            var isClick = 0;
            // With a reset-relevant change, declining the prompt still saves but with isClick 0
            // (no reset); without such a change, declining cancels the save.
            if (list.Any(r => r.IsChanged))
            {
                if (MessageDlg.Show("Str_Warning_Save_Para_Reset", true) == false) isClick = 0;
                else isClick = 1;
            }
            else
            {
                if (MessageDlg.Show("Str_Warning_Save_Para", true) == false) return;
            }

            // The mask is hidden by the SaveParameterEx result handler.
            ShowWait();

            var cmd = new DeviceCommand();
            cmd.Parameters = isClick;
            cmd.CommandKey = "SaveParameterEx";
            cmd.SuccessMessage = "保存参数到设备成功..";
            cmd.FailMessage = "保存参数到设备失败..";
            cmd.isKeyParameter = false;
            app.m_currentDevice.SendCommand(cmd);
            return;
        }

        /// <summary>
        /// Each settings dialog below is sized the same way: height is the owner's height minus a
        /// margin, e.g. 768 - 20 = 748, but 840 when that result is 100 or less; width is cut to
        /// the owner's width minus 20 if wider.
        /// </summary>
        private void BtDisplayAndVoice_Click(object sender, RoutedEventArgs e)
        {
            var window = new DisplayAndVoiceDlg();
            var mWindow = Application.Current.MainWindow;
            window.Owner = mWindow;

            if (mWindow != null)
            {
                var height = mWindow.ActualHeight - 20;
                window.Height = height > 100 ? height : 840;
                if (window.Width > mWindow.ActualWidth)
                {
                    window.Width = mWindow.ActualWidth - 20;
                }
            }
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ResizeMode = ResizeMode.NoResize;
            // Exceptions from the dialog are discarded so the auto-save below still runs after the
            // dialog closes.
            try
            {
                window.ShowDialog();
            }
            catch (Exception)
            {
            }
            finally
            {
                window = null;
            }
            // Saves without reset and without a prompt, and only when some key changed.
            OnAutoSaveXML();
        }

        private void BtVideoButton_Click(object sender, RoutedEventArgs e)
        {
            var window = new VideoSettingsDlg();
            var mWindow = Application.Current.MainWindow;
            window.Owner = mWindow;

            if (mWindow != null)
            {
                var height = mWindow.ActualHeight - 20;
                window.Height = height > 100 ? height : 840;
                if (window.Width > mWindow.ActualWidth)
                {
                    window.Width = mWindow.ActualWidth - 20;
                }
            }
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ResizeMode = ResizeMode.NoResize;
            try
            {
                window.ShowDialog();
            }
            catch (Exception)
            {
            }
            finally
            {
                window = null;
            }
            OnAutoSaveXML();
        }

        private void BtPlatformButton_Click(object sender, RoutedEventArgs e)
        {
            var window = new PlatformSettingsDlg(false);
            var mWindow = Application.Current.MainWindow;
            window.Owner = mWindow;

            if (mWindow != null)
            {
                var height = mWindow.ActualHeight - 20;
                window.Height = height > 100 ? height : 840;
                if (window.Width > mWindow.ActualWidth)
                {
                    window.Width = mWindow.ActualWidth - 20;
                }
            }
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ResizeMode = ResizeMode.NoResize;
            try
            {
                window.ShowDialog();
            }
            catch (Exception)
            {
            }
            finally
            {
                window = null;
            }
            OnAutoSaveXML();
        }

        private void BtNetworkButton_Click(object sender, RoutedEventArgs e)
        {
            var window = new NetworkSetting();
            var mWindow = Application.Current.MainWindow;
            window.Owner = mWindow;

            if (mWindow != null)
            {
                var height = mWindow.ActualHeight - 20;
                window.Height = height > 100 ? height : 840;
                if (window.Width > mWindow.ActualWidth)
                {
                    window.Width = mWindow.ActualWidth - 20;
                }
            }
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ResizeMode = ResizeMode.NoResize;
            try
            {
                window.ShowDialog();
            }
            catch (Exception)
            {
            }
            finally
            {
                window = null;
            }
            // Network changes go through the variant that may prompt for a reset after saving.
            OnAutoSaveXMLTipReboot();
        }

        private void BtPeripheralSetButton_Click(object sender, RoutedEventArgs e)
        {
            var window = new PeripheralSetDlg();
            var mWindow = Application.Current.MainWindow;
            window.Owner = mWindow;

            if (mWindow != null)
            {
                // This dialog leaves a 100 px margin, e.g. owner height 768 gives 668.
                var height = mWindow.ActualHeight - 100;
                window.Height = height > 100 ? height : 840;
                if (window.Width > mWindow.ActualWidth)
                {
                    window.Width = mWindow.ActualWidth - 20;
                }
            }
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ResizeMode = ResizeMode.NoResize;
            try
            {
                window.ShowDialog();
            }
            catch (Exception)
            {
            }
            finally
            {
                window = null;
            }
            // Peripheral changes also use the variant that may prompt for a reset after saving.
            OnAutoSaveXMLTipReboot();
        }

        private void BtSyncParamButton_Click(object sender, RoutedEventArgs e)
        {
            SeltedexDevice mDevice = (Application.Current as App).m_currentDevice;

            // Passes the current device's IP and overseas flag to the sync dialog.
            var dlg = new SyncData2OtherDevice(mDevice.IP, mDevice.isOverseas, false);
            var owner = Window.GetWindow(this);
            if (owner != null)
            {
                dlg.Owner = owner;
            }
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlg.ShowDialog();
        }

        private void MainPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // 响应窗口/MainPanel 尺寸变化，保持视频区 16:9，右侧保持缺省宽度
            AdjustVideoLayout();
        }

        /// <summary>
        /// 窗口尺寸变化时，校正 VideoRow.Height 确保视频区始终为 16:9。
        /// 右侧（ToolPanel/结果面板）缺省宽度 420px，空间不足时随视频等比缩小。
        /// </summary>
        private void AdjustVideoLayout()
        {
            double availW = MainPanel.ActualWidth;
            // Vertical space left after the 30 px last row.
            double availH = MainPanel.ActualHeight - 30; // 减去末行 30px
            double sideW = 420;

            // videoH holds the video row height for a 16:9 picture in the width left of the side
            // column.
            double videoH = (availW - sideW) * 9.0 / 16.0;
            double resultH = 250; // 结果区最小高度

            // Example: panel 1366x738 gives availH 708 and videoH (1366-420)*9/16 = 532.1; with
            // 250 for results that exceeds 708, so videoH becomes 458, the video width 814.2 and
            // the side column 551.8.
            if (videoH + resultH > availH)
            {
                videoH = availH - resultH;
                double videoW = videoH * 16.0 / 9.0;
                sideW = availW - videoW; // 右侧随视频高度缩小而等比缩小
            }

            // Sizes are applied only when both are positive, e.g. before layout ActualWidth 0
            // gives videoH (0 - 420) * 9 / 16 = -236.25 and the grid is left unchanged.
            if (videoH > 0 && sideW > 0)
            {
                VideoRow.Height    = new GridLength(videoH);
                SideCol.Width      = new GridLength(sideW);
            }
        }

        /// <summary>
        /// Saves parameter key changes automatically(without any user prompt).
        /// This method is used to save the parmeter key changes after 
        /// user making changes in any of the parameter settings dialog.
        /// </summary>
        private void OnAutoSaveXML()
        {
            // Returns without sending anything when the App or current device is missing.
            var app = (Application.Current as App);
            
            if (app == null)
            {
                return;
            }

            if (app.m_currentDevice == null)
            {
                return;
            }

            if (app.m_currentDevice.Keys.Any(r => r.IsChanged))
            {
                var cmd = new DeviceCommand();
                // Parameters 0 makes the SaveParameterEx handler skip the reset.
                cmd.Parameters = 0;
                cmd.CommandKey = "SaveParameterEx";
                cmd.SuccessMessage = "保存参数到设备成功..";
                cmd.FailMessage = "保存参数到设备失败..";
                cmd.isKeyParameter = false;
                app.m_currentDevice.SendCommand(cmd);
                return;
            } 
        }
        
        /// <summary>
        /// Like OnAutoSaveXML, but asks whether to reset when the Bluetooth name or AutoGetIP key
        /// changed and passes the answer as the save parameter.
        /// </summary>
        private void OnAutoSaveXMLTipReboot()
        {
            var app = (Application.Current as App);

            if (app == null)
            {
                return;
            }

            if (app.m_currentDevice == null)
            {
                return;
            }
            
            
            var m_BtName = app.m_currentDevice.Keys.FirstOrDefault(r => r.Path == "HvDsp//Bluetooth//Name");
            var key = app.m_currentDevice.Keys.FirstOrDefault(r => r.Path == "System//AutoGetIP");

            var isClick = 0; 
            if (m_BtName != null && m_BtName.IsChanged)
            {
                if (MessageDlg.Show("蓝牙名称改动", true) == false) isClick = 0;
                else isClick = 1;
            }
            // When both keys changed, this second answer overrides the first, e.g. confirming the
            // Bluetooth prompt and declining this one gives isClick 0 and no reset.
            if (key != null && key.IsChanged)
            {
                if (MessageDlg.Show("Str_Warning_Save_Para_Reset", true) == false) isClick = 0;
                else isClick = 1;
            }

            if (app.m_currentDevice.Keys.Any(r => r.IsChanged))
            {
                // The mask is shown only when a reset follows, because the chain then runs through
                // reset, reconnection and refresh before it is hidden.
                if (isClick == 1) ShowWait();

                var cmd = new DeviceCommand();
                cmd.Parameters = isClick;
                cmd.CommandKey = "SaveParameterEx";
                cmd.SuccessMessage = "保存参数到设备成功..";
                cmd.FailMessage = "保存参数到设备失败..";
                cmd.isKeyParameter = false;
                app.m_currentDevice.SendCommand(cmd);
                return;
            } 
        }

        /// <summary>
        /// Keeps an overseas device's System//Locale key matched to the application language: "0"
        /// for LanguageType.CN and "2" for any other language.
        /// </summary>
        private void OnAutoChangeENCN(SeltedexDevice newDevice)
        {
            if (newDevice == null)
            {
                return;
            }

            if (newDevice.isOverseas == true)
            {

                var type = App.CurrentLanguage;
                bool change = false;
                var m_Locale = newDevice.Keys.FirstOrDefault(r => r.Path == "System//Locale");

                if (m_Locale != null)
                {
                    if (type == LanguageType.CN)
                    {
                        if (m_Locale.Value != "0")
                        {
                            m_Locale.Value = "0";
                            change = true;
                        }
                    }
                    else
                    {
                        if (m_Locale.Value != "2")
                        {
                            m_Locale.Value = "2";
                            change = true;
                        }
                    }
                }
                // Only an actual change is saved, with no reset; IsUpDateUI makes the save handler
                // hide the mask and reassign the current device.
                if (change == true)
                {
                    ShowWait();

                    var cmd = new DeviceCommand();
                    cmd.Parameters = 0;
                    cmd.CommandKey = "SaveParameterEx";
                    cmd.SuccessMessage = "保存参数到设备成功..";
                    cmd.FailMessage = "保存参数到设备失败..";
                    cmd.isKeyParameter = false;
                    cmd.IsUpDateUI = true;
                    newDevice.SendCommand(cmd);
                }
            }
        }

        /// <summary>
        /// Sized like the peripheral dialog with a 100 px margin; unlike the other settings
        /// dialogs, nothing is saved after it closes.
        /// </summary>
        private void BtConfigureExpiration_Click(object sender, RoutedEventArgs e)
        {
            var window = new ValidityPeriodSetupDialog();
            var mWindow = Application.Current.MainWindow;
            window.Owner = mWindow;

            if (mWindow != null)
            {
                var height = mWindow.ActualHeight - 100;
                window.Height = height > 100 ? height : 840;
                if (window.Width > mWindow.ActualWidth)
                {
                    window.Width = mWindow.ActualWidth - 20;
                }
            }
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ResizeMode = ResizeMode.NoResize;
            try
            {
                window.ShowDialog();
            }
            catch (Exception)
            {
            }
            finally
            {
                window = null;
            }
        }
    }
}
