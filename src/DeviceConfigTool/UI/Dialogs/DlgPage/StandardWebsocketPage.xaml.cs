/*
 * Shows and edits the cloud-platform websocket settings of the application's current device,
 * binding the page to itself so its XAML can reach the two address keys. On load it subscribes to
 * the app's device-change event and to the current device's command-completion event, then may
 * send a one-time GetCustomPlatformInfo command. When that command succeeds, its JSON result is
 * copied into device keys, the websocket checkbox is recomputed and a save-all command is sent.
 * Unload removes the subscriptions, and _isInitializing keeps the checkbox handler from writing
 * keys while the code itself sets the checkbox.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Seltedex.SmartDevice;
using System.ComponentModel;

namespace DeviceConfigTool.UI.Dialogs.DlgPage
{
    /// <summary>
    /// StandardWebsocketPage.xaml 的交互逻辑
    /// </summary>
    public partial class StandardWebsocketPage : Page, INotifyPropertyChanged
    {    
        /// <summary>
        /// 属性变更通知事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private SeltedexDevice _device;
        /// <summary>
        /// Looks up the device key by its exact path and yields null when there is no device or no
        /// matching key, so bindings simply show nothing.
        /// </summary>
        public ParameterKey WSPlatformAddr {
            get
            {
                return _device?.Keys.FirstOrDefault(r => r.Path == "CloudSpace//StdPro//WebSocketAddr");
            }
        }
        public ParameterKey WSImgPlatformAddr
        {
            get
            {
                return _device?.Keys.FirstOrDefault(r => r.Path == "CloudSpace//StdPro//HttpServerUrl");
            }
        }
        private string m_strCustomName;
        /// <summary>
        /// With the default empty name, Page_Loaded sends no fetch command.
        /// </summary>
        public StandardWebsocketPage(string strCustomName = "")
        {
            InitializeComponent();
            m_strCustomName = strCustomName;
        }
        /// <summary>
        /// 通知属性已改变
        /// </summary>
        /// <param name="propertyName">属性名称</param>
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ((App)Application.Current).CurrentDeviceChanged += Application_NotifyCurrentDeviceChanged;  // 注册事件       

            // Initialising before DataContext is set means the first binding pass already sees
            // _device and the address keys.
            if (((App)Application.Current).m_currentDevice != null)
            {
                ((App)Application.Current).m_currentDevice.NotifyCMDExcuted += CurrentDevice_NotifyCMDExcuted;
                InitParameter(((App)Application.Current).m_currentDevice);
            }

            this.DataContext = this;

            // 只有当 m_strCustomName 有内容时，才向 excCMD 添加获取指令
            if (m_strCustomName.Length > 0) {
                var currentApp = (App)Application.Current;
                if (currentApp.m_currentDevice != null)
                {
                    var cmd = new DeviceCommand()
                    {
                        CommandKey = "GetCustomPlatformInfo",
                        Parameters = m_strCustomName,
                        SuccessMessage = App.GetResourceText("执行成功"),
                        FailMessage = App.GetResourceText("执行失败")
                    };
                    currentApp.m_currentDevice.SendCommand(new DeviceCommand[]{ cmd });
                    // Clearing the name makes the fetch happen once per page instance; it is
                    // cleared only when a device existed, so with no device the next load tries
                    // again.
                    m_strCustomName = "";
                }
            }
        }
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            ((App)Application.Current).CurrentDeviceChanged -= Application_NotifyCurrentDeviceChanged;  // 注销事件
            if (((App)Application.Current).m_currentDevice != null)
            {
                ((App)Application.Current).m_currentDevice.NotifyCMDExcuted -= CurrentDevice_NotifyCMDExcuted;
                // _device is dropped only when a current device exists at unload time.
                _device = null;
            }
            this.DataContext = null;
        }
        /// <summary>
        /// The old device is detached and the page cleared before the new one is attached, so at
        /// most one device feeds this page.
        /// </summary>
        private void Application_NotifyCurrentDeviceChanged(SeltedexDevice oldDevice, SeltedexDevice newDevice)
        {
            if (oldDevice != null)
            {
                oldDevice.NotifyCMDExcuted -= CurrentDevice_NotifyCMDExcuted;
                InitParameter(null);
            }
            if(newDevice != null)
            {
                newDevice.NotifyCMDExcuted += CurrentDevice_NotifyCMDExcuted;
                InitParameter(newDevice);
            }
        }

        /// <summary>
        /// BeginInvoke queues the work onto the UI thread, so the checkbox and keys are only
        /// touched there; nothing is queued once the dispatcher is shutting down.
        /// </summary>
        private void CurrentDevice_NotifyCMDExcuted(object sender, DeviceCommand cmd, bool result)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.HasShutdownStarted) return;

            if (cmd == null) return;
            // BeginInvoke 异步执行
            dispatcher.BeginInvoke(new Action(() =>
            {
                if (Application.Current == null) return; // 要确保资源释放

                switch (cmd?.CommandKey)
                {
                    case "GetCustomPlatformInfo":
                        if (cmd.IsSuccess)
                        {
                            // On success the command's Parameters object is read as the returned
                            // JSON text.
                            UpdateCustomPlatfrom((string)cmd.Parameters);
                        }
                        break;
                    case "SaveParameterEx":
                        break;
                }
            }));
        }

        /// <summary>
        /// The JSON is flat with dotted property names, e.g.
        /// {"CloudSpace.IsOpenCloudSpace":"1","CloudSpace.ProtocolType":"2"} sets IsOpenCloudSpace
        /// to "1" and ProtocolType to "2", which later checks the box. A parse error changes no
        /// key; an error partway through keeps the assignments already made.
        /// </summary>
        private void UpdateCustomPlatfrom(string strJson)
        {
            if (string.IsNullOrEmpty(strJson)) return;

            try
            {
                var jo = Newtonsoft.Json.Linq.JObject.Parse(strJson);

                // 定义一个绝对安全的赋值函数
                void SafeUpdate(ParameterKey key, string jsonKey)
                {
                    if (key == null) return;
                    // A missing property or JSON null leaves the key's current value unchanged.
                    var token = jo[jsonKey];
                    if (token != null && token.Type != Newtonsoft.Json.Linq.JTokenType.Null)
                    {
                        // 这里使用 .ToString() 是因为我们后续会将其转为 string Value
                        key.Value = token.ToString();
                    }
                }

                // 核心开关
                SafeUpdate(_device?.Keys.FirstOrDefault(r => r.Path == "CloudSpace//IsOpenCloudSpace"), "CloudSpace.IsOpenCloudSpace");
                // 协议类型
                var ws_pt = _device?.Keys.FirstOrDefault(r => r.Path == "CloudSpace//ProtocolType");
                SafeUpdate(ws_pt, "CloudSpace.ProtocolType");

                SafeUpdate(_device?.Keys.FirstOrDefault(r => r.Path == "CloudSpace//IsEnableHttp"), "CloudSpace.IsEnableHttp");

                SafeUpdate(_device?.Keys.FirstOrDefault(r => r.Path == "ExternalMqtt//Enable"), "ExternalMqtt.Enable");

                // 地址信息
                SafeUpdate(this.WSPlatformAddr, "CloudSpace.StdPro.WebSocketAddr");
                SafeUpdate(this.WSImgPlatformAddr, "CloudSpace.StdPro.HttpServerUrl");

                // 强制 UI 刷新技巧 (针对 DataContext=this)
                this.DataContext = null;
                // Clearing and restoring DataContext makes WPF rebind every binding on the page to
                // the updated keys.
                this.DataContext = this;

                InitParameter(_device);
                // Saves all parameters through the app's current device rather than through
                // _device.
                SaveParametersToDevice();

                // 这里的判定必须在数据赋值成功后执行
                if (_device?.Keys.FirstOrDefault(r => r.Path == "CloudSpace//IsOpenCloudSpace")?.Value == "1")
                {
                    // ProtocolType: 0 是基础, 2 是标准协议
                    if (ws_pt?.Value == "0" || ws_pt?.Value == "2")
                    {
                        // Set here outside _isInitializing, so any Checked or Unchecked event this
                        // raises reaches cbEnableWS_Checked.
                        cbEnableWS.IsChecked = true;
                    }
                    else
                    {
                        cbEnableWS.IsChecked = false;
                    }
                }
                else
                {
                    cbEnableWS.IsChecked = false;
                }
            }
            catch (Exception)
            {
            }
        }
        private void SaveParametersToDevice()
        {
            var mainApp = (App)System.Windows.Application.Current;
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
        /// True only while InitParameter runs, so checkbox changes it makes are not written back to
        /// the keys.
        /// </summary>
        private bool _isInitializing = false;
        /// <summary>
        /// The checkbox is checked only when IsOpenCloudSpace is "1" and ProtocolType is "0" or
        /// "2". For example, "1" with "1" unchecks it, and "0" unchecks it whatever the protocol
        /// is. A null device unchecks it.
        /// </summary>
        private void InitParameter(SeltedexDevice newDevice)
        {
            _isInitializing = true;
            _device = newDevice;

            var CloundOn = _device?.Keys.FirstOrDefault(r => r.Path == "CloudSpace//IsOpenCloudSpace");
            var Pt = _device?.Keys.FirstOrDefault(r => r.Path == "CloudSpace//ProtocolType");
            if (CloundOn?.Value == "1")
            {
                if (Pt?.Value == "0" || Pt?.Value == "2")
                {
                    cbEnableWS.IsChecked = true;
                }
                else
                {
                    cbEnableWS.IsChecked = false;
                }
            }
            else
            {
                cbEnableWS.IsChecked = false;
            }
            // An empty property name tells WPF bindings that every property may have changed.
            NotifyPropertyChanged(string.Empty);
            _isInitializing = false;
        }

        /// <summary>
        /// Reads IsChecked to handle both states. Checking turns cloud space on and forces
        /// ProtocolType to "0", while unchecking turns it off and keeps the protocol. This only
        /// changes the in-memory key values and sends no command.
        /// </summary>
        private void cbEnableWS_Checked(object sender, RoutedEventArgs e)
        {
            if(_isInitializing)
            {
                return;
            }
            var CloundOn = _device?.Keys.FirstOrDefault(r => r.Path == "CloudSpace//IsOpenCloudSpace");
            var ws_pt = _device?.Keys.FirstOrDefault(r => r.Path == "CloudSpace//ProtocolType");
            // Both keys are needed, so a device lacking either one ignores the click.
            if (CloundOn == null || ws_pt == null)
            {
                return;
            }
            if (cbEnableWS.IsChecked ?? false)
            {
                CloundOn.Value = "1";
                ws_pt.Value = "0"; // WS不发送Payload
            }
            else
            {
                CloundOn.Value = "0";
            }
        }
    }

}
