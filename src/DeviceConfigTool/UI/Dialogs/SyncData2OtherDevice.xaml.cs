using System.Threading.Tasks;
using System.Windows;
using DeviceConfigTool.UI.ViewModel;

namespace DeviceConfigTool.UI.Dialogs
{
    /// <summary>
    /// 把源设备的参数或白名单同步到勾选的其他设备
    /// </summary>
    public partial class SyncData2OtherDevice : Window
    {
        private BatchDeviceViewModel m_BatchDeviceViewModel = new BatchDeviceViewModel();
        private string m_srcIp;
        /// <summary>
        /// Passed unchanged to the sync methods.
        /// </summary>
        private bool m_isOverseas;
        // true 同步白名单，false 同步参数
        private bool m_isWhitelist;

        /// <summary>
        /// srcIp is the source device; it is left out of the search results.
        /// </summary>
        public SyncData2OtherDevice(string srcIp, bool isOverseas, bool isWhitelist)
        {
            InitializeComponent();
            m_srcIp = srcIp;
            m_isOverseas = isOverseas;
            m_isWhitelist = isWhitelist;
            Title = m_isWhitelist ? "同步白名单" : "同步参数";
            this.DataContext = m_BatchDeviceViewModel;
            tbUsername.Text = "admin";
            pbPassword.Password = "admin";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            m_BatchDeviceViewModel.OnLoaded();
            // 列表不含源设备
            m_BatchDeviceViewModel.SearchDevice(m_srcIp);
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            m_BatchDeviceViewModel.OnUnloaded();
        }

        /// <summary>
        /// The button stays disabled until the search ends, so a second search cannot overlap.
        /// Finally re-enables it even when the search throws.
        /// </summary>
        private async void BtSearch_Click(object sender, RoutedEventArgs e)
        {
            btSearch.IsEnabled = false;
            try
            {
                await m_BatchDeviceViewModel.SearchDeviceAsync(m_srcIp);
            }
            finally
            {
                btSearch.IsEnabled = true;
            }
        }

        private async void BtSync_Click(object sender, RoutedEventArgs e)
        {
            // Credentials are taken from the fields at click time, so edits made after opening are
            // used.
            m_BatchDeviceViewModel.Username = tbUsername.Text;
            m_BatchDeviceViewModel.Password = pbPassword.Password;
            // Stays disabled until the background sync finishes or throws.
            btSync.IsEnabled = false;
            try
            {
                // 同步方法逐台发送并用 Dispatcher.Invoke 弹出提示，须在后台线程执行
                await Task.Run(() =>
                {
                    if (m_isWhitelist)
                        m_BatchDeviceViewModel.SyncWhitelist2Device(m_srcIp, m_isOverseas);
                    else
                        m_BatchDeviceViewModel.SyncParam2Device(m_srcIp, m_isOverseas);
                });
            }
            finally
            {
                btSync.IsEnabled = true;
            }
        }
    }
}
