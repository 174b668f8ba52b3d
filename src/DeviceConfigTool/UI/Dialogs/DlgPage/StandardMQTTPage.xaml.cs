using Seltedex.SmartDevice;

namespace DeviceConfigTool.UI.Dialogs.DlgPage
{
    /// <summary>
    /// 标准MQTT平台参数
    /// </summary>
    public partial class StandardMQTTPage : CustomPlatformPage
    {
        /// <summary>
        /// There is no enable box, so the base InitParameter refresh is enough. All four keys come
        /// from the FXPro branch.
        /// </summary>
        public ParameterKey MQTTAddr => Key("CloudSpace//FXPro//MQTTAddr");
        public ParameterKey MQTTPort => Key("CloudSpace//FXPro//MQTTPort");
        public ParameterKey MQTTUser => Key("CloudSpace//FXPro//MQTTUser");
        public ParameterKey MQTTPassword => Key("CloudSpace//FXPro//MQTTPassword");

        public StandardMQTTPage(string strCustomName = "") : base(strCustomName)
        {
            InitializeComponent();
        }
    }
}
