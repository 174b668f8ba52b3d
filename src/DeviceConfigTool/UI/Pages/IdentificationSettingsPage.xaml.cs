/*
 * Enables the page only while the application has a current device, and shows or hides the
 * tabSpecialLPR tab according to that device's isOverseas flag. Page_Loaded and Page_Unloaded
 * attach and detach the application's CurrentDeviceChanged handler and the device's
 * NotifyCMDExcuted handler. The device-change handler moves the NotifyCMDExcuted subscription from
 * the old device to the new one.
 */
using Seltedex.SmartDevice;
using System.Windows;
using System.Windows.Controls;
using CMDKey = System.String;

namespace DeviceConfigTool.UI.Pages
{
    /// <summary>
    /// IdentificationSettingsPage.xaml 的交互逻辑
    /// </summary>
    public partial class IdentificationSettingsPage : Page
    {
        public IdentificationSettingsPage()
        {
            InitializeComponent();

            // Starts disabled so that no control can be used before Page_Loaded has checked for a
            // current device.
            this.IsEnabled = false;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ((App)(Application.Current)).CurrentDeviceChanged += Application_NotifyCurrentDeviceChanged;

            // Re-reads the current device on each load, because device changes raised while the
            // page was unloaded reach no handler here.
            this.IsEnabled = ((App)(Application.Current)).m_currentDevice != null;
            if (((App)(Application.Current)).m_currentDevice != null)
            {
                ((App)(Application.Current)).m_currentDevice.NotifyCMDExcuted += CurrentDevice_NotifyCMDExcuted;
                InitParameter(((App)(Application.Current)).m_currentDevice);
            }
        }


        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            ((App)(Application.Current)).CurrentDeviceChanged -= Application_NotifyCurrentDeviceChanged;
            if (((App)(Application.Current)).m_currentDevice != null)
            {
                ((App)(Application.Current)).m_currentDevice.NotifyCMDExcuted -= CurrentDevice_NotifyCMDExcuted;
            }
        }

        private void Application_NotifyCurrentDeviceChanged(SeltedexDevice oldDevice, SeltedexDevice newDevice)
        {
            this.IsEnabled = (newDevice != null);
            if (oldDevice != null)
            {
                // Detaching from the old device keeps its command notifications from reaching this
                // page after the switch. InitParameter(null) returns at once, so the tab
                // visibility stays as it was until a new device sets it.
                oldDevice.NotifyCMDExcuted -= CurrentDevice_NotifyCMDExcuted;
                InitParameter(null);
            }
            if (newDevice != null)
            {
                newDevice.NotifyCMDExcuted += CurrentDevice_NotifyCMDExcuted;
                InitParameter(newDevice);
            }
        }

        private void CurrentDevice_NotifyCMDExcuted(object sender, DeviceCommand cmd, bool result)
        {
            CMDKey cmdKey = cmd.CommandKey;
        }

        private void InitParameter(SeltedexDevice newDevice)
        {
            if (newDevice == null)
                return;

            if (newDevice.isOverseas)
            {
                tabSpecialLPR.Visibility = Visibility.Collapsed;
            }
            else
            {
                tabSpecialLPR.Visibility = Visibility.Visible;
            }
        }
    }
}
