using System.Windows;

namespace DeviceConfigTool
{
    /// <summary>
    /// 程序入口
    /// </summary>
    public partial class App : Application
    {
    }
}
