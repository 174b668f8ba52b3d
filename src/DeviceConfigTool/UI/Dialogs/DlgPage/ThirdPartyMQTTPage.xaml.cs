using Seltedex.SmartDevice;

namespace DeviceConfigTool.UI.Dialogs.DlgPage
{
    /// <summary>
    /// 第三方MQTT推送参数
    /// </summary>
    public partial class ThirdPartyMQTTPage : CustomPlatformPage
    {
        public ParameterKey MqttEnable => Key("ExternalMqtt//Enable");

        public ThirdPartyMQTTPage(string strCustomName = "") : base(strCustomName)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Base first so MqttEnable resolves against the new device. The box is then set without
        /// writing back.
        /// </summary>
        protected override void InitParameter(SeltedexDevice newDevice)
        {
            base.InitParameter(newDevice);
            ShowEnable(cbEnableMqtt, MqttEnable);
        }

        /// <summary>
        /// Also raised when ShowEnable sets the box; ApplyEnable ignores that case.
        /// </summary>
        private void cbEnableMqtt_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            ApplyEnable(cbEnableMqtt, MqttEnable);
        }
    }
}
