/*
 * Enables the whole page only while the application has a current device: it is disabled at
 * construction, set from the current device on load, and updated on each device-change event until
 * unload removes the handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace DeviceConfigTool.UI.Pages
{
    /// <summary>
    /// Interaction logic for PeriphConfigPage.xaml
    /// </summary>
    public partial class PeriphConfigPage : Page
    {
        public PeriphConfigPage()
        {
            InitializeComponent();
            this.IsEnabled = false;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ((App)Application.Current).CurrentDeviceChanged += Application_NotifyCurrentDeviceChanged;
            this.IsEnabled = ((App)Application.Current).m_currentDevice != null;
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            ((App)Application.Current).CurrentDeviceChanged -= Application_NotifyCurrentDeviceChanged;
        }

        private void Application_NotifyCurrentDeviceChanged(Seltedex.SmartDevice.SeltedexDevice oldDevice, Seltedex.SmartDevice.SeltedexDevice newDevice)
        {
            // Only the new device matters here, because this page keeps no device reference that
            // would need clearing.
            this.IsEnabled = newDevice != null;

        }
    }
}
