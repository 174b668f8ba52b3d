/*
 * Shows four master/slave parameters of the application's current device on a WPF page and keeps
 * them in step as that device changes. Each property finds a ParameterKey in the device's Keys by
 * its path whenever it is read. On load the page subscribes to the application's device-change
 * event, and on unload it unsubscribes. InitParameter is the single place where the device is
 * swapped and the bindings are refreshed.
 */
using Seltedex.SmartDevice;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DeviceConfigTool.UI.Pages
{
    /// <summary>
    /// MasterSubPage.xaml 的交互逻辑
    /// </summary>
    public partial class MasterSubPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// All four key properties read from this device; while it is null, each of them returns
        /// null.
        /// </summary>
        SeltedexDevice _device = null;
        public event PropertyChangedEventHandler PropertyChanged = null;
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region masterSub
        /// <summary>
        /// Looked up again on every get by exact path; if several keys share the path, the first
        /// one wins.
        /// </summary>
        public ParameterKey MasterSubSelectMode
        {
            get
            {
                return _device?.Keys.FirstOrDefault(r => r.Path == "MsCtrl//OutPutResultMode");
            }
        }
        public ParameterKey MasterSubIP
        {
            get
            {
                return _device?.Keys.FirstOrDefault(r => r.Path == "MsCtrl//SlaveIP");
            }
        }
        public ParameterKey MasterSubDelayOutPutResult
        {
            get
            {
                return _device?.Keys.FirstOrDefault(r => r.Path == "MsCtrl//fDelayOutPutResult");
            }
        }
        public ParameterKey MasterSubMatchMode
        {
            get
            {
                return _device?.Keys.FirstOrDefault(r => r.Path == "MsCtrl//MisMatchCnt");
            }
        }
        #endregion

        public MasterSubPage()
        {
            InitializeComponent();
            // The page stays disabled until Page_Loaded or a device change supplies a device.
            IsEnabled = false;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ((App)Application.Current).CurrentDeviceChanged += Application_NotifyCurrentDeviceChanged;
            IsEnabled = ((App)Application.Current).m_currentDevice != null;
            if (((App)Application.Current).m_currentDevice != null)
            {
                ((App)Application.Current).m_currentDevice.NotifyCMDExcuted += CurrentDevice_NotifyCMDExcuted;
                InitParameter(((App)Application.Current).m_currentDevice);
            }
            // Covers the no-device case, where InitParameter never ran, so bindings still resolve
            // against this page.
            DataContext = this;
        }
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            ((App)Application.Current).CurrentDeviceChanged -= Application_NotifyCurrentDeviceChanged;
            if (((App)Application.Current).m_currentDevice != null)
            {
                ((App)Application.Current).m_currentDevice.NotifyCMDExcuted -= CurrentDevice_NotifyCMDExcuted;
                // _device is cleared only when a device is current at unload.
                _device = null;
            }
            DataContext = null;
        }
        private void Application_NotifyCurrentDeviceChanged(SeltedexDevice oldDevice, SeltedexDevice newDevice)
        {
            IsEnabled = newDevice != null;
            // Detaching from the old device first keeps the handler attached to at most one device
            // at a time.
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
        void CurrentDevice_NotifyCMDExcuted(object sender, DeviceCommand cmd, bool result)
        {
        }
        void InitParameter(SeltedexDevice newDevice)
        {
            _device = newDevice;
            // Clearing and then reassigning the same object makes every binding re-read, even
            // though the DataContext does not really change.
            DataContext = null;
            DataContext = this;
            NotifyPropertyChanged(nameof(MasterSubSelectMode));
            NotifyPropertyChanged(nameof(MasterSubIP));
            NotifyPropertyChanged(nameof(MasterSubDelayOutPutResult));
            NotifyPropertyChanged(nameof(MasterSubMatchMode));
            // An empty property name tells WPF that all properties changed.
            NotifyPropertyChanged(string.Empty);
        }
    }
}
