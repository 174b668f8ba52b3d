/*
 * Exposes the serial-port settings of the application's current device to XAML bindings on this
 * page. The page hooks itself to the App on load, follows device switches through
 * CurrentDeviceChanged, and unhooks on unload. Every switch passes through InitParameter. It
 * stores the device in _device, sets which COM0 baud-rate items are visible, and raises a change
 * for all properties. The eight getters look up ParameterKey entries in that device by path, so
 * bindings see new keys only after that notification.
 */
using System;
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
    /// Interaction logic for Serial Port Configuration
    /// </summary>
    public partial class SerialPortConfigPage : Page, INotifyPropertyChanged
    {
        #region Member
        /// <summary>
        /// Device whose keys the properties read; while it is null, every property returns null.
        /// </summary>
        SeltedexDevice _device;
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        #region Properties
        /// <summary>
        /// Each read searches _device.Keys in order for an exact path match and returns the first
        /// hit, or null if there is none. COM0 properties use the RS485 path and COM1 properties
        /// use the RS4852 path.
        /// </summary>
        public ParameterKey COM0BaudRate
        {
            get
            {
                if (_device != null)
                {
                    return _device.Keys.FirstOrDefault(r => r.Path == "DisPlay//LEDDisPlay//RS485//BaudRate");
                }
                return null;
            }
        }

        public ParameterKey COM0ParityKey
        {
            get
            {
                if (_device != null)
                {
                    return _device.Keys.FirstOrDefault(r => r.Path == "DisPlay//LEDDisPlay//RS485//Parity");
                }
                return null;
            }
        }

        public ParameterKey COM0Stop
        {
            get
            {
                if (_device != null)
                {
                    return _device.Keys.FirstOrDefault(r => r.Path == "DisPlay//LEDDisPlay//RS485//Stop");
                }
                return null;
            }
        }

        public ParameterKey COM0Databits
        {
            get
            {
                if (_device != null)
                {
                    return _device.Keys.FirstOrDefault(r => r.Path == "DisPlay//LEDDisPlay//RS485//Databits");
                }
                return null;
            }
        }

        public ParameterKey COM1BaudRate
        {
            get
            {
                if (_device != null)
                {
                    return _device.Keys.FirstOrDefault(r => r.Path == "DisPlay//LEDDisPlay//RS4852//BaudRate");
                }
                return null;
            }
        }

        public ParameterKey COM1ParityKey
        {
            get
            {
                if (_device != null)
                {
                    return _device.Keys.FirstOrDefault(r => r.Path == "DisPlay//LEDDisPlay//RS4852//Parity");
                }
                return null;
            }
        }

        public ParameterKey COM1Stop
        {
            get
            {
                if (_device != null)
                {
                    return _device.Keys.FirstOrDefault(r => r.Path == "DisPlay//LEDDisPlay//RS4852//Stop");
                }
                return null;
            }
        }

        public ParameterKey COM1Databits
        {
            get
            {
                if (_device != null)
                {
                    return _device.Keys.FirstOrDefault(r => r.Path == "DisPlay//LEDDisPlay//RS4852//Databits");
                }
                return null;
            }
        }
        #endregion
        #region Operations
        public SerialPortConfigPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached. InitParameter passes an empty
        /// name, which WPF treats as every property having changed.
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
        /// Registers for device switches first. If a device is already current, it then hooks that
        /// device's command event and loads it. DataContext is set last, so the first binding pass
        /// runs with _device already assigned.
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
        /// Undoes the subscriptions made in Page_Loaded. _device is cleared only when the App still
        /// has a current device, and clearing DataContext detaches the bindings.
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
        /// Handles the old device first: it unhooks its event and calls InitParameter(null) to
        /// clear the keys. Then it hooks and loads the new one, so a switch from a device to null
        /// leaves all properties null.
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
        /// Hooked on each current device's NotifyCMDExcuted. The body is empty, so command
        /// completions leave the page unchanged.
        /// </summary>
        private void CurrentDevice_NotifyCMDExcuted(object sender, DeviceCommand cmd, bool result)
        {

        }

        /// <summary>
        /// Assigns the device before notifying so the getters read the new keys. Visibility is
        /// touched only when a device is given; for null, the COM0 items keep their last state.
        /// </summary>
        private void InitParameter(SeltedexDevice newDevice)
        {
            _device = newDevice;
            if (_device != null)
            {
                // A null serial number becomes empty, so it matches neither test and the full
                // baud-rate list is shown.
                string sn = _device.DeviceSN ?? "";
                // Case-insensitive substring tests. A serial such as "ab-copcmd-01" matches the
                // second test, so the six COM0 items are collapsed.
                if (sn.IndexOf("YCOPCMD", StringComparison.OrdinalIgnoreCase) >= 0
                    || sn.IndexOf("COPCMD", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    this.COM0Item4800.Visibility = System.Windows.Visibility.Collapsed;
                    this.COM0Item9600.Visibility = System.Windows.Visibility.Collapsed;
                    this.COM0Item19200.Visibility = System.Windows.Visibility.Collapsed;
                    this.COM0Item38400.Visibility = System.Windows.Visibility.Collapsed;
                    this.COM0Item57600.Visibility = System.Windows.Visibility.Collapsed;
                    this.COM0Item115200.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    // Other devices get the six items back, since they may have been collapsed for
                    // a previous device.
                    this.COM0Item4800.Visibility = System.Windows.Visibility.Visible;
                    this.COM0Item9600.Visibility = System.Windows.Visibility.Visible;
                    this.COM0Item19200.Visibility = System.Windows.Visibility.Visible;
                    this.COM0Item38400.Visibility = System.Windows.Visibility.Visible;
                    this.COM0Item57600.Visibility = System.Windows.Visibility.Visible;
                    this.COM0Item115200.Visibility = System.Windows.Visibility.Visible;
                }
            }
            // Runs even when the device is null, so bindings drop the old keys and show nothing.
            this.NotifyPropertyChanged(string.Empty);
        }

        #endregion
    }
}
