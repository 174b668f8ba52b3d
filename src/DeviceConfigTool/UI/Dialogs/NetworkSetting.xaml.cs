using System.ComponentModel;
using System.Linq;
using System.Windows;
using Seltedex.SmartDevice;

namespace DeviceConfigTool.UI.Dialogs
{
    /// <summary>
    /// 网络设置：改动的参数在窗口关闭后由主窗口保存
    /// </summary>
    public partial class NetworkSetting : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private SeltedexDevice _device;

        /// <summary>
        /// Each key is looked up again on every read. It is null with no device or no key at that
        /// path.
        /// </summary>
        public ParameterKey KeyIPAddr => _device?.Keys.FirstOrDefault(r => r.Path == "System//TcpipCfg//CommIPAddr");
        public ParameterKey KeyMask => _device?.Keys.FirstOrDefault(r => r.Path == "System//TcpipCfg//CommMask");
        public ParameterKey KeyGateway => _device?.Keys.FirstOrDefault(r => r.Path == "System//TcpipCfg//CommGateway");
        public ParameterKey KeyAutoGetIP => _device?.Keys.FirstOrDefault(r => r.Path == "System//AutoGetIP");
        public ParameterKey KeyBluetoothName => _device?.Keys.FirstOrDefault(r => r.Path == "HvDsp//Bluetooth//Name");

        public NetworkSetting()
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
            InitParameter(app.m_currentDevice);
            this.DataContext = this;
        }

        /// <summary>
        /// With _device cleared, every key property returns null.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            ((App)Application.Current).CurrentDeviceChanged -= Application_NotifyCurrentDeviceChanged;
            _device = null;
            this.DataContext = null;
        }

        /// <summary>
        /// Only rebinds; this dialog sends no commands and needs no command events. A null device
        /// disables MainGrid.
        /// </summary>
        private void Application_NotifyCurrentDeviceChanged(SeltedexDevice oldDevice, SeltedexDevice newDevice)
        {
            InitParameter(newDevice);
        }

        private void InitParameter(SeltedexDevice newDevice)
        {
            _device = newDevice;
            MainGrid.IsEnabled = _device != null;
            NotifyPropertyChanged(string.Empty);
        }
    }
}
