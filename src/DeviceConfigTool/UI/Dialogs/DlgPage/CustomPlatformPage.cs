using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using Seltedex.SmartDevice;

namespace DeviceConfigTool.UI.Dialogs.DlgPage
{
    /// <summary>
    /// 推送平台参数页的公共部分：跟随当前设备，按平台名称获取预置参数（GetCustomPlatformInfo）并自动保存
    /// </summary>
    public class CustomPlatformPage : Page, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private SeltedexDevice _device;
        private string m_strCustomName;
        /// <summary>
        /// True while ShowEnable sets a check box, so the Checked event that raises does not write
        /// the value back.
        /// </summary>
        private bool _isInitializing = false;

        /// <summary>
        /// An empty strCustomName means no preset is requested on load.
        /// </summary>
        protected CustomPlatformPage(string strCustomName)
        {
            m_strCustomName = strCustomName;
            Loaded += Page_Loaded;
            Unloaded += Page_Unloaded;
        }

        /// <summary>
        /// 当前设备中路径为 path 的参数
        /// </summary>
        protected ParameterKey Key(string path)
        {
            // Looked up on every call. Returns null with no device or with no key at exactly this
            // path.
            return _device?.Keys.FirstOrDefault(r => r.Path == path);
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Unlike the dialogs, InitParameter runs here only when a device exists.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            var app = (App)Application.Current;
            app.CurrentDeviceChanged += Application_NotifyCurrentDeviceChanged;
            if (app.m_currentDevice != null)
            {
                app.m_currentDevice.NotifyCMDExcuted += CurrentDevice_NotifyCMDExcuted;
                InitParameter(app.m_currentDevice);
            }
            this.DataContext = this;

            // 指定了平台名称时，向设备获取该平台的预置参数
            if (m_strCustomName.Length > 0 && app.m_currentDevice != null)
            {
                var cmd = new DeviceCommand()
                {
                    CommandKey = "GetCustomPlatformInfo",
                    Parameters = m_strCustomName,
                    SuccessMessage = App.GetResourceText("执行成功"),
                    FailMessage = App.GetResourceText("执行失败")
                };
                app.m_currentDevice.SendCommand(new DeviceCommand[] { cmd });
                // Cleared after the first request, so a later Loaded event does not fetch and
                // auto-save the preset again.
                m_strCustomName = "";
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            var app = (App)Application.Current;
            app.CurrentDeviceChanged -= Application_NotifyCurrentDeviceChanged;
            if (app.m_currentDevice != null)
            {
                app.m_currentDevice.NotifyCMDExcuted -= CurrentDevice_NotifyCMDExcuted;
                _device = null;
            }
            this.DataContext = null;
        }

        private void Application_NotifyCurrentDeviceChanged(SeltedexDevice oldDevice, SeltedexDevice newDevice)
        {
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

        /// <summary>
        /// Only a successful GetCustomPlatformInfo reply is handled; all other commands are
        /// ignored.
        /// </summary>
        private void CurrentDevice_NotifyCMDExcuted(object sender, DeviceCommand cmd, bool result)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.HasShutdownStarted || cmd == null) return;

            dispatcher.BeginInvoke(new Action(() =>
            {
                if (Application.Current == null) return;
                if (cmd.CommandKey == "GetCustomPlatformInfo" && cmd.IsSuccess)
                {
                    UpdateCustomPlatfrom((string)cmd.Parameters);
                }
            }));
        }

        /// <summary>
        /// 应用平台预置参数：JSON 中 "A.B.C" 形式的名称对应路径 "A//B//C" 的参数
        /// </summary>
        private void UpdateCustomPlatfrom(string strJson)
        {
            if (string.IsNullOrEmpty(strJson)) return;

            try
            {
                // A parse error or any later exception is swallowed. Values already assigned stay,
                // and nothing is saved.
                var jo = JObject.Parse(strJson);
                foreach (var prop in jo.Properties())
                {
                    // Example: property "CloudSpace.StdPro.HttpServerUrl" sets the key
                    // "CloudSpace//StdPro//HttpServerUrl". Names with no matching key and null
                    // values are skipped.
                    var key = _device?.Keys.FirstOrDefault(r => r.Path == prop.Name.Replace(".", "//"));
                    if (key != null && prop.Value.Type != JTokenType.Null)
                    {
                        key.Value = prop.Value.ToString();
                    }
                }
                // Refreshes bindings and check boxes with the new values before saving.
                InitParameter(_device);
                // The preset is saved straight away, without the user pressing save.
                SaveParametersToDevice();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends to the application's current device, which may differ from _device.
        /// </summary>
        private void SaveParametersToDevice()
        {
            var mainApp = (App)Application.Current;
            if (mainApp?.m_currentDevice != null)
            {
                DeviceCommand cmd = new DeviceCommand()
                {
                    Parameters = 0, //0 全部参数保存
                    CommandKey = "SaveParameterEx",
                    SuccessMessage = "自动保存参数成功",
                    isKeyParameter = false,
                };
                mainApp.m_currentDevice.SendCommand(new DeviceCommand[] { cmd });
            }
        }

        /// <summary>
        /// 换设备后刷新绑定；派生页在此由参数值设置勾选框
        /// </summary>
        protected virtual void InitParameter(SeltedexDevice newDevice)
        {
            // Derived pages call this first, so Key() resolves against the new device before they
            // read values.
            _device = newDevice;
            NotifyPropertyChanged(string.Empty);
        }

        /// <summary>
        /// 由参数值（"1"/"0"）设置勾选框，不回写参数
        /// </summary>
        protected void ShowEnable(CheckBox box, ParameterKey key)
        {
            _isInitializing = true;
            // A null key or any value other than "1" shows unchecked.
            box.IsChecked = key?.Value == "1";
            _isInitializing = false;
        }

        /// <summary>
        /// 勾选框改变时写回参数
        /// </summary>
        protected void ApplyEnable(CheckBox box, ParameterKey key)
        {
            if (_isInitializing || key == null)
            {
                return;
            }
            // Indeterminate counts as unchecked.
            key.Value = (box.IsChecked ?? false) ? "1" : "0";
        }
    }
}
