/*
 * Page that lets the user fire two output IO triggers and switch fleet mode on and off for the
 * application's current device, used as a ParkingDevice. On load it subscribes to the
 * application's device-change event and the device's command event, and InitParameter then stores
 * the device, enables or disables MainGrid, and refreshes the fleet-mode display. Unload removes
 * those subscriptions. Each button handler calls the device and shows the returned message and
 * success flag in ExecuteResultWindow, and it reports any exception the same way. The two
 * fleet-mode handlers read the mode again afterwards, so the buttons and the status text follow
 * the device.
 */
using DeviceConfigTool.SmartDevice;
using DeviceConfigTool.UI.Dialogs;
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

namespace DeviceConfigTool.UI.Pages
{
    /// <summary>
    /// Interaction logic for OutputPortTestPage.xaml
    /// </summary>
    public partial class OutputPortTestPage : Page
    {
        /// <summary>
        /// Device bound to the page; while it is null, MainGrid is disabled and every button
        /// handler and GetFleetMode do nothing.
        /// </summary>
        Seltedex.SmartDevice.SeltedexDevice _device = null;

        public OutputPortTestPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Subscribes before reading the current device, so a device change after this point still
        /// reaches the page; DataContext is set only after the controls are initialized for the
        /// device.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ((App)Application.Current).CurrentDeviceChanged += Application_NotifyCurrentDeviceChanged;
            if (((App)Application.Current).m_currentDevice != null)
            {
                ((App)Application.Current).m_currentDevice.NotifyCMDExcuted += CurrentDevice_NotifyCMDExcuted;
                InitParameter(((App)Application.Current).m_currentDevice);
            }
            else
            {
                InitParameter(null);
            }
            this.DataContext = this;
        }

        /// <summary>
        /// Mirrors Page_Loaded; without these unsubscribes, the application and the device would
        /// keep raising events into a page that is no longer shown.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            ((App)Application.Current).CurrentDeviceChanged -= Application_NotifyCurrentDeviceChanged;
            if (((App)Application.Current).m_currentDevice != null)
            {
                ((App)Application.Current).m_currentDevice.NotifyCMDExcuted -= CurrentDevice_NotifyCMDExcuted;
                _device = null;
            }
            this.DataContext = null;
        }

        /// <summary>
        /// Unhooks and clears the old device before hooking the new one, so only the new device's
        /// command event reaches the page; when only oldDevice is set, the page is left disabled by
        /// InitParameter(null).
        /// </summary>
        private void Application_NotifyCurrentDeviceChanged(Seltedex.SmartDevice.SeltedexDevice oldDevice, Seltedex.SmartDevice.SeltedexDevice newDevice)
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

        private void CurrentDevice_NotifyCMDExcuted(object sender, Seltedex.SmartDevice.DeviceCommand cmd, bool result)
        {

        }

        /// <summary>
        /// Enables the grid only when a device is present, then refreshes fleet mode, which does
        /// nothing for a null device.
        /// </summary>
        private void InitParameter(Seltedex.SmartDevice.SeltedexDevice newDevice)
        {
            _device = newDevice;
            if (_device != null)
            {

                MainGrid.IsEnabled = true;
            }
            else
            {
                MainGrid.IsEnabled = false;
            }

            GetFleetMode();
        }

        private void TriggerOut1_Click(object sender, RoutedEventArgs e)
        {
            if (_device != null)
            {
                try
                {
                    // The result carries a Message and a Success flag that are shown as they are;
                    // an exception from the cast or the call is written to the console and shown
                    // in the same window as a failure.
                    var resultObj = (_device as ParkingDevice).TriggerOutIO1();
                    ExecuteResultWindow.Show(resultObj.Message, resultObj.Success);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    ExecuteResultWindow.Show(ex.Message, false);
                }
            }
        }
        private void TriggerOut2_Click(object sender, RoutedEventArgs e)
        {
            if (_device != null)
            {
                try
                {
                    var resultObj = (_device as ParkingDevice).TriggerOutIO2();
                    ExecuteResultWindow.Show(resultObj.Message, resultObj.Success);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    ExecuteResultWindow.Show(ex.Message, false);
                }
            }
        }
        private void OpenFleetMode_Click(object sender, RoutedEventArgs e)
        {
            if (_device != null)
            {
                try
                {
                    // Argument 1 turns fleet mode on; CloseFleetMode_Click sends 0 to turn it off.
                    var resultObj = (_device as ParkingDevice).SetFleetMode(1);
                    ExecuteResultWindow.Show(resultObj.Message, resultObj.Success);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    ExecuteResultWindow.Show(ex.Message, false);
                }
                // Runs even when the set failed, so the buttons match the state the device
                // actually reports.
                GetFleetMode();
            }
        }

        private void CloseFleetMode_Click(object sender, RoutedEventArgs e)
        {
            if (_device != null)
            {
                try
                {
                    var resultObj = (_device as ParkingDevice).SetFleetMode(0);
                    ExecuteResultWindow.Show(resultObj.Message, resultObj.Success);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    ExecuteResultWindow.Show(ex.Message, false);
                }
                GetFleetMode();
            }
        }

        /// <summary>
        /// Reads fleet mode through a ref flag and, only on success, enables the one button that
        /// would change it: with fleet mode on, Open is disabled and Close is enabled. A failed
        /// read leaves the buttons and the text as they were.
        /// </summary>
        private void GetFleetMode()
        {
            if (_device != null)
            {
                try
                {
                    bool isFleetMode = false;
                    var resultObj = (_device as ParkingDevice).GetFleetMode(ref isFleetMode);
                    if (resultObj.Success)
                    {
                        btOpenFleetMode.IsEnabled = !isFleetMode;
                        btCloseFleetMode.IsEnabled = isFleetMode;

                        // The state string is also used as an application resource key; when no
                        // resource matches, the key itself is displayed.
                        string strState = isFleetMode ? "打开" : "关闭";
                        var resource = Application.Current.TryFindResource(strState);
                        tbFleetModeStatus.Text = (resource != null) ? resource.ToString() : strState;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    ExecuteResultWindow.Show(ex.Message, false);
                }
            }
        }


    }
}
