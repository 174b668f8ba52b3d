using Seltedex.SmartDevice;

namespace DeviceConfigTool.UI.Dialogs.DlgPage
{
    /// <summary>
    /// 标准HTTP推送参数
    /// </summary>
    public partial class StandardHTTPPage : CustomPlatformPage
    {
        public ParameterKey HttpEnable => Key("CloudSpace//IsEnableHttp");
        public ParameterKey HttpServerUrl => Key("CloudSpace//StdPro//HttpServerUrl");

        public StandardHTTPPage(string strCustomName = "") : base(strCustomName)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Base first so HttpEnable resolves against the new device. The box is then set without
        /// writing back.
        /// </summary>
        protected override void InitParameter(SeltedexDevice newDevice)
        {
            base.InitParameter(newDevice);
            ShowEnable(cbEnableHttp, HttpEnable);
        }

        /// <summary>
        /// Also raised when ShowEnable sets the box; ApplyEnable ignores that case.
        /// </summary>
        private void cbEnableHttp_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            ApplyEnable(cbEnableHttp, HttpEnable);
        }
    }
}
