/*
 * Holds the state of a device validity-period page for WPF binding, and each property setter
 * raises PropertyChanged so bound controls refresh. ValidDays and ExpireDate keep each other in
 * step. LoadDataToModelFromJson fills the read-back fields from a device JSON reply, and
 * BuildConfigJson turns the editable fields into JSON. The two commands built in the constructor
 * set fixed values after a short delay or show a success message. Texts are looked up in
 * application resources by key, falling back to the key itself.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RelayCommand = DeviceConfigTool.UI.Dialogs.DlgPage.IdleItem.RelayCommand;

namespace DeviceConfigTool.UI.ViewModels
{
    // INotifyPropertyChanged 实现
    public class ValidityPeriodViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// IsEnabled is the switch the user edits and sends, while IsEnabledGet holds the state
        /// read back from the device JSON.
        /// </summary>
        private bool _isEnabled;
        private bool _isEnabledGet;
        private int _validDays;
        private string _message = "";
        private string _password;
        private TimeSpan _remainingTime;
        private DateTime? _expireDate;//可空类型（允许为空）
        private string _currentStatusText = "{DynamicResource Validity_Disabled}";
        private string _usedSecondsText = "0";
        private string _totalSecondsText = "0";
        private string _expireDateText = "0000 00-00";

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills name with the calling property's name, so the setters pass no
        /// argument.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        // 属性（带通知）
        public bool IsEnabled
        {
            get => _isEnabled;
            set { _isEnabled = value; OnPropertyChanged(); }
        }

        public bool IsEnabledGet
        {
            get => _isEnabledGet;
            set { _isEnabledGet = value; OnPropertyChanged(); }
        }
        public int ValidDays
        {
            get => _validDays;
            set
            {
                // The equality check ends the mutual update with ExpireDate. Setting 5 sets
                // ExpireDate to today plus 5, whose setter computes 5 again and finds no change.
                if (_validDays != value)
                {
                    _validDays = value;
                    OnPropertyChanged();

                    // ✅ 同步更新过期日期
                    ExpireDate = DateTime.Today.AddDays((double)value);
                }
            }
        }
        public string Password
        {
            get => _password;
            set { _password = value; OnPropertyChanged(); }
        }
        public string Message
        {
            get => _message;
            set { _message = value; OnPropertyChanged(); }
        }

        public string CurrentStatusText
        {
            get => _currentStatusText;
            set { _currentStatusText = value; OnPropertyChanged(); }
        }

        public string UsedSecondsText
        {
            get => _usedSecondsText;
            set { _usedSecondsText = value; OnPropertyChanged(); }
        }

        public string TotalSecondsText
        {
            get => _totalSecondsText;
            set { _totalSecondsText = value; OnPropertyChanged(); }
        }

        public string ExpireDateText
        {
            get => _expireDateText;
            set { _expireDateText = value; OnPropertyChanged(); }
        }

        public TimeSpan RemainingTime
        {
            get => _remainingTime;
            set { if (_remainingTime != value) { _remainingTime = value; OnPropertyChanged(); } }
        }
        // ExpireDate 属性（处理可空类型）
        public DateTime? ExpireDate
        {
            get => _expireDate;
            set
            {
                // Returning early on an unchanged value is what stops the round trip between this
                // setter and ValidDays.
                if (_expireDate == value) return;

                _expireDate = value;
                OnPropertyChanged();

                // ✅ 反向更新ValidDays（如果value有值）
                if (value.HasValue)
                {
                    // Only dates are compared, so a time of day is ignored. A past date clamps to
                    // 0: setting ValidDays to -3 gives today minus 3, which sets ValidDays to 0
                    // and then ExpireDate to today.
                    var daysDiff = (value.Value.Date - DateTime.Today).Days;
                    ValidDays = daysDiff > 0 ? daysDiff : 0;
                }
            }
        }

        // 命令
        public ICommand LoadDeviceInfoCommand { get; }
        public ICommand ApplyConfigCommand { get; }

        public ValidityPeriodViewModel()
        {
            LoadDeviceInfoCommand = new RelayCommand(async () => await LoadDeviceInfoAsync());
            ApplyConfigCommand = new RelayCommand(ApplyConfiguration);
        }

        public string GetResourceString(string key)
        {
            // Returns the key itself when there is no running application, the key is absent, or
            // the resource is not a string.
            if (Application.Current?.TryFindResource(key) is string str) return str;
            return key;
        }

        public bool LoadDataToModelFromJson(string strJson)
        {
            try
            {
                var obj = JObject.Parse(strJson);
                if (obj == null) return false;
                // A missing or non-boolean "enabled" value throws here, so the later fields keep
                // their old values and the catch still returns true.
                IsEnabledGet = (bool)obj["enabled"];

                // 解析秒级时间
                long remainingSec = obj["remaining_seconds"]?.Value<long>() ?? 0;
                RemainingTime = TimeSpan.FromSeconds(remainingSec);
                // Holds whole days despite the property name, so 172800 seconds gives 2 and any
                // remainder is truncated.
                var totalDays = (int)(obj["total_seconds"].Value<long>() / 86400);
                TotalSecondsText = totalDays.ToString();

                // Expiry is the current local time plus the remaining seconds, so 3600 read at
                // 10:00 shows 11:00 that day.
                DateTime now = DateTime.Now.AddSeconds((double)remainingSec);
                ExpireDateText = now.ToString("yyyy-MM-dd HH:mm");
                Message = GetResourceString("Validity_Get_Ok");
            }
            catch (Exception)
            {
                return true;//跳过,兼容没有valid的测试用
            }
            return true;
        }
        public string BuildConfigJson()
        {
            string psd = Password ?? string.Empty; ;
            // For example, disabled with an empty password and ValidDays 0 yields
            // {"enabled":false,"days":0,"password":"#*"}.
            if (IsEnabled == false && psd.Length < 2)
            {
                psd = "#*";    //兼容使能的密码为空时，表示为时间为解锁后的，变更为“#*”
            }

            var configObj = new JObject
            {
                ["enabled"] = IsEnabled,
                ["days"] = ValidDays,
                ["password"] = psd
            };
            // Formatting.None gives compact single-line JSON with no indentation.
            return configObj.ToString(Formatting.None);
        }
        private async Task LoadDeviceInfoAsync()
        {

            try
            {
                // After the delay, fixed values are assigned; any exception is shown through
                // Message instead of propagating.
                await Task.Delay(800);

                UsedSecondsText = "120";
                TotalSecondsText = "365";
                IsEnabled = true;
                UpdateExpireDate();
            }
            catch (Exception ex)
            {
                Message = $"连接失败: {ex.Message}";
            }
        }

        private void UpdateExpireDate()
        {
            // Adds days to the current time but formats only the date part.
            if (ValidDays > 0)
            {
                var expireDate = DateTime.Now.AddDays(ValidDays);
                ExpireDateText = expireDate.ToString("yyyy-MM-dd");
            }
            else
            {
                ExpireDateText = "未设置或已过期";
            }
        }

        /// <summary>
        /// Only sets the success message, since the JSON to send is produced separately by
        /// BuildConfigJson.
        /// </summary>
        private void ApplyConfiguration()
        {
            // 显示结果
            Message = GetResourceString("Validity_Set_Ok");
        }
    }
}
