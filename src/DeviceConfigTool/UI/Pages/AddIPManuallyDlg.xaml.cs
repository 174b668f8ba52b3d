/*
 * Collects an IP address from the ucAddrIP control and submits it as an "AddIPManually" command to
 * the application's shared manager. It then waits for the manager's completion event to report the
 * outcome. The confirm button stays disabled from submission until the reply arrives. A successful
 * reply closes the window; a failed one re-enables the button so the user can try again.
 */
using DeviceConfigTool.UI.Dialogs;
using DeviceConfigTool.UI.UIControl;
using Seltedex.SmartDevice;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace DeviceConfigTool.UI.Pages
{
    /// <summary>
    /// AddIPManuallyDlg.xaml 的交互逻辑
    /// </summary>
    public partial class AddIPManuallyDlg : Window
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public AddIPManuallyDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 窗口加载
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            //监听执行命令执行完成
            App app = (App)App.Current;
            // The manager raises this event for every command it runs, so the handler has to
            // filter by command key.
            app.m_Manager.NotifyCMDExcuted += Manager_NotifyCMDExcuted;
        }

        /// <summary>
        /// 窗口关闭
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            App app = (App)App.Current;
            // Detaching here stops the manager from calling into this window after it has
            // unloaded.
            app.m_Manager.NotifyCMDExcuted -= Manager_NotifyCMDExcuted;
        }

        /// <summary>
        /// 命令执行完成通知委托实现-处理手动添加IP命令返回
        /// </summary>
        /// <param name="cmd">执行成功的命令</param>
        /// <param name="result">执行结果</param>
        private void Manager_NotifyCMDExcuted(DeviceCommand cmd, bool result)
        {
            //手动添加IP命令返回
            if (cmd.CommandKey == "AddIPManually")
            {
                // Queued on this window's dispatcher so the result window and the button are only
                // touched on its UI thread. The outcome is read from cmd.IsSuccess, not from the
                // result argument.
                this.Dispatcher.BeginInvoke(new ParameterizedThreadStart((res) =>
                {
                    ExecuteResultWindow.Show(cmd.SuccessMessage, cmd.IsSuccess);
                    Btn_Confirm.IsEnabled = true; // 确认按钮可点击

                    // 成功执行后关闭窗口
                    if (cmd.IsSuccess)
                    {
                        Close();
                    }
                }), System.Windows.Threading.DispatcherPriority.Normal, cmd);
            }
        }

        /// <summary>
        /// 确认按钮点击
        /// </summary>
        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            //获取IP
            string strIP = ucAddrIP.Value.ToString();

            //执行手动添加IP命令
            DeviceCommand cmd = new DeviceCommand();
            // Must match the key tested in Manager_NotifyCMDExcuted. Otherwise the reply is never
            // picked up and the confirm button stays disabled.
            cmd.CommandKey = "AddIPManually";
            cmd.Parameters = strIP;
            cmd.SuccessMessage = cmd.FailMessage = App.GetResourceText("手动添加IP");
            App app = (App)App.Current;
            app.m_Manager.ExcuteCommand(cmd);
            Btn_Confirm.IsEnabled = false; // 执行命令后按钮不可点击
        }

        /// <summary>
        /// 取消按钮点击
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // 关闭当前窗口
            this.Close();
        }
    }
}
