/*
 * Reads and writes a device's validity-period configuration from a WPF window, through the
 * application's current device. On load it subscribes to the app's current-device change event and
 * to the current device's command-executed notification, then requests the configuration with
 * "GetValidPeriodCfg". Unload removes both subscriptions. Replies come back through
 * CurrentDevice_NotifyCMDExcuted, which moves the work onto the UI dispatcher. There it either
 * loads the returned JSON into the view model, or shows the result of "SetValidPeriodCfg" and
 * re-reads the configuration. The apply button builds JSON from the view model and sends it as
 * "SetValidPeriodCfg".
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Net.Sockets;

using Seltedex.SmartDevice;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Data.SQLite;
using DeviceConfigTool.UI.ViewModels;
using DeviceConfigTool.UI.Dialogs;

namespace DeviceConfigTool.UI.Pages
{
    /// <summary>
    /// 有效期设置对话框
    /// </summary>
    public partial class ValidityPeriodSetupDialog : Window
    {
        /// <summary>
        /// Created once in the constructor and shared by the bindings and every handler below,
        /// which use it without a null check.
        /// </summary>
        private ValidityPeriodViewModel _viewModel;

        public ValidityPeriodSetupDialog()
        {
            InitializeComponent();

            // 创建ViewModel并设置DataContext
            _viewModel = new ValidityPeriodViewModel();
            // Set after InitializeComponent so the XAML bindings resolve against this view model.
            this.DataContext = _viewModel;
        }

        /// <summary>
        /// 当密码框的DataContext改变时调用
        /// </summary>
        private void PwdBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// 当密码框内容改变时调用
        /// 将新密码存储到ViewModel
        /// </summary>
        private void PwdBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The 'as' cast gives null for any sender that is not a PasswordBox, so such events
            // are ignored. The text is copied by hand because PasswordBox.Password is not a
            // dependency property and cannot be bound.
            PasswordBox pwdBox = sender as PasswordBox;
            if (pwdBox != null)
            {
                _viewModel.Password = pwdBox.Password;
            }
        }

        /// <summary>
        /// Moves the handler from the old device to the new one, so replies from whichever device
        /// is current reach this dialog. A null on either side just skips that step.
        /// </summary>
        private void Application_NotifyCurrentDeviceChanged(SeltedexDevice oldDevice, SeltedexDevice newDevice)
        {
            // 命令通知随当前设备转移，卸载时只需解除当前设备
            if (oldDevice != null) oldDevice.NotifyCMDExcuted -= CurrentDevice_NotifyCMDExcuted;
            if (newDevice != null) newDevice.NotifyCMDExcuted += CurrentDevice_NotifyCMDExcuted;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            App app = (App)Application.Current;
            app.CurrentDeviceChanged += new App.CurrentDeviceChangedPtr(Application_NotifyCurrentDeviceChanged);
            if (app.m_currentDevice != null)
            {
                // Subscribing before sending ensures the reply to the request below has a listener
                // when it arrives.
                app.m_currentDevice.NotifyCMDExcuted += CurrentDevice_NotifyCMDExcuted;
                DeviceCommand deviceCommand = new DeviceCommand();
                deviceCommand.CommandKey = "GetValidPeriodCfg";
                deviceCommand.Parameters = string.Empty;
                if (app.m_currentDevice != null)
                {
                    app.m_currentDevice.SendCommand(new DeviceCommand[] { deviceCommand });
                }
            }
        }
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // 取消订阅App事件
            App app = (App)Application.Current;
            // Removing with a fresh delegate works because delegate equality compares the target
            // and the method, not the instance.
            app.CurrentDeviceChanged -= new App.CurrentDeviceChangedPtr(Application_NotifyCurrentDeviceChanged);

            if (app.m_currentDevice != null)
            {
                // Only the device current at unload time is subscribed; a device change while the
                // dialog was open has already moved the handler to it.
                app.m_currentDevice.NotifyCMDExcuted -= CurrentDevice_NotifyCMDExcuted;
            }
        }
        private void CurrentDevice_NotifyCMDExcuted(object sender, DeviceCommand cmd, bool result)
        {
            // 安全检查：确保Dispatcher仍然有效
            var dispatcher = Application.Current?.Dispatcher;
            // Skips posting work once the dispatcher is shutting down, since queued UI work would
            // not run.
            if (dispatcher == null || dispatcher.HasShutdownStarted)
                return;

            if (cmd == null) return;
            // BeginInvoke queues the work without waiting. The view model and popup windows are
            // touched only on the UI thread.
            dispatcher.BeginInvoke(new Action(() =>
            {
                // 再次检查应用程序是否正在关闭
                if (Application.Current == null) return;
                // Command keys other than the two below fall through and are ignored.
                switch (cmd.CommandKey)
                {
                    case "SetValidPeriodCfg":
                        {
                            // 显示命令执行结果弹窗
                            ExecuteResultWindow.Show(cmd.IsSuccess ? cmd.SuccessMessage : cmd.FailMessage, cmd.IsSuccess);

                            if (cmd.IsSuccess)
                            {
                                // After a successful set, a fresh get request is sent so the view
                                // model shows the values the device now holds. Its reply re-enters
                                // this handler under the "GetValidPeriodCfg" case.
                                _viewModel.Message = _viewModel.GetResourceString("Validity_Set_Ok");
                                DeviceCommand deviceCommand = new DeviceCommand();
                                deviceCommand.CommandKey = "GetValidPeriodCfg";
                                deviceCommand.Parameters = string.Empty;
                                App app = (App)Application.Current;
                                if (app.m_currentDevice != null)
                                {
                                    app.m_currentDevice.SendCommand(new DeviceCommand[] { deviceCommand });
                                }
                            }
                            else
                            {
                                _viewModel.Message = _viewModel.GetResourceString("Validity_Set_Failed");
                            }
                        }
                        break;
                    case "GetValidPeriodCfg":
                        {
                            string validityPeriodCfgInfoJson = (string)cmd.Parameters;
                            // On a failed or empty reply, only the message changes, and the fields
                            // keep their previous values.
                            if (cmd.IsSuccess && !string.IsNullOrEmpty(validityPeriodCfgInfoJson))
                            {
                                _viewModel.LoadDataToModelFromJson(validityPeriodCfgInfoJson);
                            }
                            else
                            {
                                _viewModel.Message = _viewModel.GetResourceString("Validity_Get_Failed");
                            }
                        }
                        break;
                }
            }));
        }

        /// <summary>
        /// 应用配置按钮点击事件
        /// </summary>
        private void ApplyConfig_OnClicked(object sender, RoutedEventArgs e)
        {
            // The JSON is built before the device check and is discarded when no device is
            // current.
            string validPeriodCfg = _viewModel.BuildConfigJson();
            App app = (App)Application.Current;
            if (app.m_currentDevice != null)
            {
                DeviceCommand command = new DeviceCommand();
                command.CommandKey = "SetValidPeriodCfg";
                command.Parameters = validPeriodCfg;
                // These texts are what the result popup shows when the reply is handled above.
                command.SuccessMessage = App.GetResourceText("执行成功");
                command.FailMessage = App.GetResourceText("执行失败");

                // Nothing waits here; the outcome arrives later through
                // CurrentDevice_NotifyCMDExcuted.
                app.m_currentDevice.SendCommand(new DeviceCommand[] { command });
            }
        }
    }
}
