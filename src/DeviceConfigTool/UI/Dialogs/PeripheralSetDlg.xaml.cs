using System.Windows;
using DeviceConfigTool.UI.Pages;

namespace DeviceConfigTool.UI.Dialogs
{
    /// <summary>
    /// 外设设定：外设、串口、输出口测试、主从机各一页，改动在窗口关闭后由主窗口保存
    /// </summary>
    public partial class PeripheralSetDlg : Window
    {
        public PeripheralSetDlg()
        {
            InitializeComponent();
            // Each frame gets a fresh page instance, created with the dialog.
            FramePeriph.Navigate(new PeriphConfigPage());
            FrameSerialPort.Navigate(new SerialPortConfigPage());
            FrameOutputPort.Navigate(new OutputPortTestPage());
            FrameMasterSub.Navigate(new MasterSubPage());
        }
    }
}
