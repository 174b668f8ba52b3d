/*
 * Exposes three special plate-recognition enable settings of the application's current device to
 * XAML bindings on this page. On load it subscribes to the App's CurrentDeviceChanged and to the
 * current device's command event. Each device switch goes through InitParameter, and unload
 * removes the subscriptions. The getters look up ParameterKey entries by path in _device, so they
 * return keys only after a device is stored and a change is raised.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using DeviceConfigTool.Properties;
using Seltedex.SmartDevice;

namespace DeviceConfigTool.UI.Pages
{
    /// <summary>
    /// Interaction logic for Special Plate Recognition Configuration
    /// </summary>
    public partial class SpeciaLPRConfigPage : Page, INotifyPropertyChanged
    {
        #region Member
        /// <summary>
        /// Device read by the three getters; while it is null, they all return null.
        /// </summary>
        SeltedexDevice _device;
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        #region Properties
        /// <summary>
        /// Hongkong/Chinamacao plate recognition enable
        /// </summary>
        public ParameterKey keyHK_Macao_Enable
        {
            // Returns null when there is no device or no key with this exact path; the search over
            // _device.Keys runs again on every read.
            get
            {
                if (_device != null)
                {
                    return _device.Keys.FirstOrDefault(r => r.Path == "Tracker//ALG//PLATE//Recog//EnableHKMacao");
                }

                return null;
            }
        }

        /// <summary>
        /// New energy plate recognition enable
        /// </summary>
        public ParameterKey keyNewEnergy_Enable
        {
            get
            {
                if (_device != null)
                {
                    return _device.Keys.FirstOrDefault(r => r.Path == "Tracker//ALG//PLATE//Recog//EnableDianPlate");
                }

                return null;
            }
        }

        /// <summary>
        /// Agriculture green plate recognition enable
        /// </summary>
        public ParameterKey keyAgriGreen_Enable
        {
            get
            {
                if (_device != null)
                {
                    return _device.Keys.FirstOrDefault(r => r.Path == "Tracker//ALG//PLATE//Recog//EnableDBGreenPlate");
                }

                return null;
            }
        }
        #endregion
        #region Operations
        public SpeciaLPRConfigPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The empty-name event raised by InitParameter makes WPF re-read all three bindings at
        /// once.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
        #region Event handle

        /// <summary>
        /// DataContext is assigned after InitParameter, so the first binding pass sees the current
        /// device's keys.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            (System.Windows.Application.Current as DeviceConfigTool.App).CurrentDeviceChanged += Application_NotifyCurrentDeviceChanged;
            if ((System.Windows.Application.Current as DeviceConfigTool.App).m_currentDevice != null)
            {
                (System.Windows.Application.Current as DeviceConfigTool.App).m_currentDevice.NotifyCMDExcuted += CurrentDevice_NotifyCMDExcuted;
                this.InitParameter((System.Windows.Application.Current as DeviceConfigTool.App).m_currentDevice);
            }
            this.DataContext = this;
        }

        /// <summary>
        /// Removes the handlers added on load. _device is cleared only if the App still has a
        /// current device, and clearing DataContext detaches the bindings.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            (System.Windows.Application.Current as DeviceConfigTool.App).CurrentDeviceChanged -= Application_NotifyCurrentDeviceChanged;
            if ((System.Windows.Application.Current as DeviceConfigTool.App).m_currentDevice != null)
            {
                (System.Windows.Application.Current as DeviceConfigTool.App).m_currentDevice.NotifyCMDExcuted -= CurrentDevice_NotifyCMDExcuted;
                this._device = null;
            }

            this.DataContext = null;
        }

        /// <summary>
        /// Unhooks and clears the old device before hooking and loading the new one. A switch to
        /// null therefore leaves the page with no keys.
        /// </summary>
        private void Application_NotifyCurrentDeviceChanged(SeltedexDevice oldDevice, SeltedexDevice newDevice)
        {
            if (oldDevice != null)
            {
                oldDevice.NotifyCMDExcuted -= this.CurrentDevice_NotifyCMDExcuted;
                this.InitParameter(null);
            }

            if (newDevice != null)
            {
                newDevice.NotifyCMDExcuted += this.CurrentDevice_NotifyCMDExcuted;
                this.InitParameter(newDevice);
            }
        }

        /// <summary>
        /// The body is empty, so command results reported by the device do not change this page.
        /// </summary>
        private void CurrentDevice_NotifyCMDExcuted(object sender, DeviceCommand cmd, bool result)
        {

        }

        /// <summary>
        /// Nothing here depends on the serial number. Storing the device and raising one change for
        /// all properties is all a switch needs.
        /// </summary>
        private void InitParameter(SeltedexDevice newDevice)
        {
            _device = newDevice;
            this.NotifyPropertyChanged(string.Empty);
        }

        #endregion
    }
}
