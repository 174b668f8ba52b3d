using Seltedex.SmartDevice;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DeviceConfigTool.UI.ViewModel
{
    /// <summary>
    /// 批量设备页的一行：一台在线设备及其执行结果
    /// </summary>
    public class DevConStatus : INotifyPropertyChanged
    {
        private bool _isSelected;
        private string _ipAddress;
        private string _deviceName;
        private string _loginStatus;
        private string _macAddr;
        private string _deviceSN;
        private string _subnetMask;
        private string _gateway;
        private string _cmdResMsg;
        private DeviceStatus _status;

        public bool IsSelected
        {
            get => _isSelected;
            set { _isSelected = value; OnPropertyChanged(); }
        }

        public string IPAddress
        {
            get => _ipAddress;
            set { _ipAddress = value; OnPropertyChanged(); }
        }

        public string DeviceName
        {
            get => _deviceName;
            set { _deviceName = value; OnPropertyChanged(); }
        }

        public string LoginStatus
        {
            get => _loginStatus;
            set { _loginStatus = value; OnPropertyChanged(); }
        }

        public string MACAddr
        {
            get => _macAddr;
            set { _macAddr = value; OnPropertyChanged(); }
        }

        public string DeviceSN
        {
            get => _deviceSN;
            set { _deviceSN = value; OnPropertyChanged(); }
        }

        public string SubnetMask
        {
            get => _subnetMask;
            set { _subnetMask = value; OnPropertyChanged(); }
        }

        public string Gateway
        {
            get => _gateway;
            set { _gateway = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// 最近一次命令的执行结果
        /// </summary>
        public string CmdResMsg
        {
            get => _cmdResMsg;
            set { _cmdResMsg = value; OnPropertyChanged(); }
        }

        public DeviceStatus Status
        {
            get => _status;
            set { _status = value; OnPropertyChanged(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
