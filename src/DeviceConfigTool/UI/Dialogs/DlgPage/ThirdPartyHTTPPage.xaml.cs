/*
 * Binds a WPF page to the current device's external HTTP push parameters. On load it subscribes to
 * the application's current-device change event and to that device's command-executed event, then
 * points the page at the device; unload removes both subscriptions and clears the data context.
 * Each property searches the device's key list by path on every read, so after _device changes,
 * one change notification makes bindings re-read them all.
 */
using Seltedex.SmartDevice;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DeviceConfigTool.UI.Dialogs.DlgPage
{
    /// <summary>
    /// 设置设备第三方HTTP推送参数
    /// </summary>
    public partial class ThirdPartyHTTPPage : Page, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            // The null-conditional call means raising with no subscribers does nothing.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Properties
        // 当前设备
        private SeltedexDevice _device = null;
        /// <summary>
        /// 开启HTTP开关
        /// </summary>
        public ParameterKey KeyEnableHttp => _device?.Keys.FirstOrDefault(r => r.Path == "ExternalHttp//Enable");
        



        /// <summary>
        /// Like the other key properties, this returns null when no device is set or when no key
        /// has this exact path, so bindings must tolerate null keys.
        /// </summary>
        public ParameterKey HttpUrl => _device?.Keys.FirstOrDefault(r => r.Path == "ExternalHttp//PostUrl");



        public ParameterKey HttpPort => _device?.Keys.FirstOrDefault(r => r.Path == "ExternalHttp//PostPort");



        public ParameterKey RegMethod => _device?.Keys.FirstOrDefault(r => r.Path == "ExternalHttp//DeviceRegMethod");
        public ParameterKey HeartbeatInterval => _device?.Keys.FirstOrDefault(r => r.Path == "ExternalHttp//CometHeartbeatInterval");
        public ParameterKey HeartbeatUrl => _device?.Keys.FirstOrDefault(r => r.Path == "ExternalHttp//PushHeartBearUrl");
        public ParameterKey EnableOfflineCheck => _device?.Keys.FirstOrDefault(r => r.Path == "ExternalHttp//EnableOfflineDet");
        public ParameterKey PushPlate => _device?.Keys.FirstOrDefault(r => r.Path == "ExternalHttp//EnableResultPush");
        public ParameterKey PlateUrl => _device?.Keys.FirstOrDefault(r => r.Path == "ExternalHttp//PushPlateResultUrl");
        public ParameterKey ImageConfig => _device?.Keys.FirstOrDefault(r => r.Path == "ExternalHttp//UploadImgMethod");
        public ParameterKey PushIo => _device?.Keys.FirstOrDefault(r => r.Path == "ExternalHttp//EnablePortTriggerPush");
        public ParameterKey IoUrl => _device?.Keys.FirstOrDefault(r => r.Path == "ExternalHttp//PortTriggerInfoUrl");
        public ParameterKey PushSerial => _device?.Keys.FirstOrDefault(r => r.Path == "ExternalHttp//EnableSerialDataPush");
        public ParameterKey SerialUrl => _device?.Keys.FirstOrDefault(r => r.Path == "ExternalHttp//PushSerialDataUrl");
        #endregion

        public ThirdPartyHTTPPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            (Application.Current as App).CurrentDeviceChanged += Application_NotifyCurrentDeviceChanged;
            // With no current device at load, the page stays unbound until a device change event
            // arrives.
            if ((Application.Current as App).m_currentDevice != null)
            {
                (Application.Current as App).m_currentDevice.NotifyCMDExcuted += CurrentDevice_NotifyCMDExcuted;
                InitParameter((Application.Current as App).m_currentDevice);
            }
            // Making the page its own data context lets XAML bindings resolve directly against the
            // key properties above.
            this.DataContext = this;
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            (Application.Current as App).CurrentDeviceChanged -= Application_NotifyCurrentDeviceChanged;
            if ((Application.Current as App).m_currentDevice != null)
            {
                (Application.Current as App).m_currentDevice.NotifyCMDExcuted -= CurrentDevice_NotifyCMDExcuted;
                // Handlers are removed from whichever device is current at unload; _device is
                // cleared only in that case.
                _device = null;
            }
            this.DataContext = null;
        }

        /// <summary>
        /// 当前设备改变
        /// </summary>
        /// <param name="oldDevice"></param>
        /// <param name="newDevice"></param>
        void Application_NotifyCurrentDeviceChanged(SeltedexDevice oldDevice, SeltedexDevice newDevice)
        {
            if (oldDevice != null)
            {
                oldDevice.NotifyCMDExcuted -= CurrentDevice_NotifyCMDExcuted;
                // Clearing first disables the page and empties the bindings, so if newDevice is
                // null the page stays disabled.
                InitParameter(null);
            }

            if (newDevice != null)
            {
                newDevice.NotifyCMDExcuted += CurrentDevice_NotifyCMDExcuted;
                InitParameter(newDevice);
            }

        }

        void CurrentDevice_NotifyCMDExcuted(object sender, DeviceCommand cmd, bool result)
        {

        }

        private void InitParameter(SeltedexDevice newDevice)
        {
            _device = newDevice;
            // The enable key serves as the presence test: with no device, or with a device lacking
            // "ExternalHttp//Enable", the whole page is disabled.
            if (this.KeyEnableHttp == null)
            {
                this.IsEnabled = false;
            }
            else
            {
                this.IsEnabled = true;
            }
            // An empty property name tells WPF that every property may have changed, so all
            // bindings refresh.
            NotifyPropertyChanged(string.Empty);
        }
    }
}
