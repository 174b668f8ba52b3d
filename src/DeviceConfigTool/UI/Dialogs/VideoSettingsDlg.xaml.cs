using System.ComponentModel;
using System.Linq;
using System.Windows;
using Seltedex.SmartDevice;

namespace DeviceConfigTool.UI.Dialogs
{
    /// <summary>
    /// 视频设置：图像、视频与字符叠加参数，改动在窗口关闭后由主窗口保存
    /// </summary>
    public partial class VideoSettingsDlg : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private SeltedexDevice _device;

        /// <summary>
        /// Looked up on every read and never cached. Null with no device or no key at exactly this
        /// path.
        /// </summary>
        private ParameterKey Key(string path)
        {
            return _device?.Keys.FirstOrDefault(r => r.Path == path);
        }

        public ParameterKey AGCEnable => Key("CamApp//AGCEnable");
        public ParameterKey AGCTh => Key("CamApp//AGCTh");
        public ParameterKey AGCShutterLOri => Key("CamApp//AGCShutterLOri");
        public ParameterKey AGCShutterHOri => Key("CamApp//AGCShutterHOri");
        public ParameterKey AGCGainLOri => Key("CamApp//AGCGainLOri");
        public ParameterKey AGCGainHOri => Key("CamApp//AGCGainHOri");
        public ParameterKey AGCScene => Key("CamApp//AGCScene");
        public ParameterKey AutoControlAll => Key("CamApp//AutoControlAll");
        public ParameterKey Shutter => Key("CamApp//Shutter");
        public ParameterKey Gain => Key("CamApp//Gain");
        public ParameterKey AWBEnable => Key("CamApp//AWBEnable");
        public ParameterKey AWBWorkMode => Key("CamApp//AWBWorkMode");
        public ParameterKey GainR => Key("CamApp//GainR");
        public ParameterKey GainG => Key("CamApp//GainG");
        public ParameterKey GainB => Key("CamApp//GainB");
        public ParameterKey Resolution => Key("CamApp//Resolution");
        public ParameterKey CVBSMode => Key("CamApp//CVBSMode");
        public ParameterKey TargetBitRate => Key("CamApp//TargetBitRate");
        public ParameterKey TargetBitRateSecond => Key("CamApp//TargetBitRateSecond");
        public ParameterKey JpegAutoCompressEnable => Key("CamApp//JpegAutoCompressEnable");
        public ParameterKey JpegExpectSize => Key("CamApp//JpegExpectSize");
        public ParameterKey JpegCompressRate => Key("CamApp//JpegCompressRate");
        public ParameterKey JpegCompressRateLow => Key("CamApp//JpegCompressRateLow");
        public ParameterKey JpegCompressRateHigh => Key("CamApp//JpegCompressRateHigh");
        public ParameterKey OverlayH264Enable => Key("Overlay//H264//Enable");
        public ParameterKey OverlayH264DateTime => Key("Overlay//H264//DateTime");
        public ParameterKey OverlayH264String => Key("Overlay//H264//String");
        public ParameterKey OverlayH264Size => Key("Overlay//H264//Size");
        public ParameterKey OverlayH264X => Key("Overlay//H264//X");
        public ParameterKey OverlayH264Y => Key("Overlay//H264//Y");
        public ParameterKey OverlayH264R => Key("Overlay//H264//R");
        public ParameterKey OverlayH264G => Key("Overlay//H264//G");
        public ParameterKey OverlayH264B => Key("Overlay//H264//B");
        public ParameterKey OverlayH264SecondEnable => Key("Overlay//H264Second//Enable");
        public ParameterKey OverlayH264SecondDateTime => Key("Overlay//H264Second//DateTime");
        public ParameterKey OverlayH264SecondString => Key("Overlay//H264Second//String");
        public ParameterKey OverlayH264SecondSize => Key("Overlay//H264Second//Size");
        public ParameterKey OverlayH264SecondX => Key("Overlay//H264Second//X");
        public ParameterKey OverlayH264SecondY => Key("Overlay//H264Second//Y");
        public ParameterKey OverlayH264SecondR => Key("Overlay//H264Second//R");
        public ParameterKey OverlayH264SecondG => Key("Overlay//H264Second//G");
        public ParameterKey OverlayH264SecondB => Key("Overlay//H264Second//B");
        public ParameterKey OverlayJPEGEnable => Key("Overlay//JPEG//Enable");
        public ParameterKey OverlayJPEGDateTime => Key("Overlay//JPEG//DateTime");
        public ParameterKey OverlayJPEGString => Key("Overlay//JPEG//String");
        public ParameterKey OverlayJPEGSize => Key("Overlay//JPEG//Size");
        public ParameterKey OverlayJPEGX => Key("Overlay//JPEG//X");
        public ParameterKey OverlayJPEGY => Key("Overlay//JPEG//Y");
        public ParameterKey OverlayJPEGR => Key("Overlay//JPEG//R");
        public ParameterKey OverlayJPEGG => Key("Overlay//JPEG//G");
        public ParameterKey OverlayJPEGB => Key("Overlay//JPEG//B");

        /// <summary>
        /// 测光区域 AGC1~AGC16
        /// </summary>
        public ParameterKey[] AGCZones => Enumerable.Range(1, 16).Select(i => Key("CamApp//AGCZone//AGC" + i)).ToArray();

        public VideoSettingsDlg()
        {
            InitializeComponent();
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Subscribes before initialising. With no device, InitParameter disables MainPanel.
        /// DataContext is set last so the first binding pass sees the device.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var app = (App)Application.Current;
            app.CurrentDeviceChanged += Application_NotifyCurrentDeviceChanged;
            InitParameter(app.m_currentDevice);
            this.DataContext = this;
        }

        /// <summary>
        /// With _device cleared, every key property and every AGCZones entry is null.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            ((App)Application.Current).CurrentDeviceChanged -= Application_NotifyCurrentDeviceChanged;
            _device = null;
            this.DataContext = null;
        }

        /// <summary>
        /// A null new device disables MainPanel.
        /// </summary>
        private void Application_NotifyCurrentDeviceChanged(SeltedexDevice oldDevice, SeltedexDevice newDevice)
        {
            InitParameter(newDevice);
        }

        private void InitParameter(SeltedexDevice newDevice)
        {
            _device = newDevice;
            MainPanel.IsEnabled = _device != null;
            // An empty name rereads every property, so AGCZones yields a fresh array.
            NotifyPropertyChanged(string.Empty);
        }
    }
}
