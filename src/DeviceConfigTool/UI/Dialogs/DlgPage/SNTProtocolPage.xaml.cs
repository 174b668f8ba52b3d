/*
 * Binds four MQTT connection parameters of the application's current device and a checkbox that
 * switches the device's cloud-space protocol on or off. Loading, unloading and device switching
 * follow the same subscribe-then-InitParameter pattern as the other device pages. InitParameter
 * sets the checkbox from two parameter keys and raises a change for every property so the
 * key-lookup properties are read again. The checkbox handler writes those key values directly, and
 * _isInitializing stops the programmatic IsChecked change from writing back.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Seltedex.SmartDevice;

namespace DeviceConfigTool.UI.Dialogs.DlgPage
{
    /// <summary>
    /// SNTProtocolPage.xaml 的交互逻辑
    /// </summary>
    public partial class SNTProtocolPage : System.Windows.Controls.Page, INotifyPropertyChanged
    {
        private Seltedex.SmartDevice.SeltedexDevice _device = null;
        /// <summary>
        /// True only while InitParameter sets the checkbox, so the handler ignores that change.
        /// </summary>
        private bool _isInitializing = false;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each getter searches Keys by path on every read and returns null with no device or no
        /// matching key; bindings see a new device only after NotifyPropertyChanged with an empty
        /// name.
        /// </summary>
        public ParameterKey SNTPlatformAddr { get => _device?.Keys ?.FirstOrDefault(r => r.Path == "CloudSpace//FXPro//MQTTAddr"); }
        public ParameterKey SNTPlatformPort { get => _device?.Keys?.FirstOrDefault(r => r.Path == "CloudSpace//FXPro//MQTTPort"); }
        public ParameterKey SNTPlatformUser { get => _device?.Keys?.FirstOrDefault(r => r.Path == "CloudSpace//FXPro//MQTTUser"); }
        public ParameterKey SNTPlatformPwd { get => _device?.Keys?.FirstOrDefault(r => r.Path == "CloudSpace//FXPro//MQTTPassword"); }

        public SNTProtocolPage()
        {
            InitializeComponent();
        }
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #region 事件
        
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            var app = (App)System.Windows.Application.Current;
            app.CurrentDeviceChanged += Application_NotifyCurrentDeviceChanged;
            if (app.m_currentDevice != null)
            {
                app.m_currentDevice.NotifyCMDExcuted += new Seltedex.SmartDevice.SeltedexDevice.NotifyCMDExcute(CurrentDevice_NotifyCMDExcuted);
                InitParameter(app.m_currentDevice);
            }
            this.DataContext = this;
        }
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            var app = (App)System.Windows.Application.Current;
            app.CurrentDeviceChanged -= Application_NotifyCurrentDeviceChanged;
            if (app.m_currentDevice != null)
            {
                app.m_currentDevice.NotifyCMDExcuted -= new Seltedex.SmartDevice.SeltedexDevice.NotifyCMDExcute(CurrentDevice_NotifyCMDExcuted);
                _device = null;
            }
            this.DataContext = null;
        }
        private void Application_NotifyCurrentDeviceChanged(SeltedexDevice oldDevice, SeltedexDevice newDevice)
        {
            if (oldDevice != null)
            {
                oldDevice.NotifyCMDExcuted -= new Seltedex.SmartDevice.SeltedexDevice.NotifyCMDExcute(CurrentDevice_NotifyCMDExcuted);
                InitParameter(null);
            }
            if (newDevice != null)
            {
                newDevice.NotifyCMDExcuted += new Seltedex.SmartDevice.SeltedexDevice.NotifyCMDExcute(CurrentDevice_NotifyCMDExcuted);
                InitParameter(newDevice);
            }
        }
        private void CurrentDevice_NotifyCMDExcuted(object sender, DeviceCommand cmd, bool result)
        {
            
        }
        #endregion
        private void InitParameter(Seltedex.SmartDevice.SeltedexDevice? newDevice)
        {
            _isInitializing = true;

            _device = newDevice;

            ParameterKey? SNTEnable = _device?.Keys?.FirstOrDefault(r => r.Path == "CloudSpace//IsOpenCloudSpace");
            ParameterKey? SNTPType = _device?.Keys?.FirstOrDefault(r => r.Path == "CloudSpace//ProtocolType");

            // Checked only when the enable key is "1" and the protocol type is "1" or "2"; enable
            // "1" with type "3", or a missing key, leaves it unchecked.
            if (SNTEnable?.Value == "1" && (SNTPType?.Value == "1" || SNTPType?.Value == "2"))
            {
                cbEnableSNT.IsChecked = true;
            }
            else
                cbEnableSNT.IsChecked = false;

            NotifyPropertyChanged(string.Empty);

            _isInitializing = false;
        }

        private void cbEnableSNT_Checked(object sender, RoutedEventArgs e)
        {
            // Setting IsChecked in InitParameter raises this handler synchronously, so it must not
            // write values back then.
            if (_isInitializing)
                return;

            ParameterKey? SNTEnable = _device?.Keys?.FirstOrDefault(r => r.Path == "CloudSpace//IsOpenCloudSpace");
            ParameterKey? SNTPType = _device?.Keys?.FirstOrDefault(r => r.Path == "CloudSpace//ProtocolType");

            // Nothing is written unless both keys exist on the device.
            if (SNTEnable == null || SNTPType == null)
                return;

            // Checking sets enable to "1" and forces the type to "1", replacing a previous "2";
            // unchecking writes only enable "0" and leaves the type as it was.
            if (cbEnableSNT.IsChecked == true)
            {
                SNTEnable.Value = "1";

                SNTPType.Value = "1";
            }
            else
                SNTEnable.Value = "0";
        }
    }
}
