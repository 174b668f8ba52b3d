/*
 * Holds one row of the list as bindable data: setting Plate, TypeName or ExpireDate raises
 * PropertyChanged so a bound view refreshes, while Type is a plain auto-property that changes
 * without any notification.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DeviceConfigTool.UI.Dialogs.DlgPage
{
    /// <summary>
    /// 数据模型：代表列表中的一行
    /// </summary>
    public class FixedCarItem : INotifyPropertyChanged
    {
        private string _plate;
        private string _typeName;
        private string _expireDate;

        public string Plate
        {
            get => _plate;
            set { _plate = value; OnPropertyChanged(); }
        }

        public int Type { get; set; }

        public string TypeName
        {
            get => _typeName;
            set { _typeName = value; OnPropertyChanged(); }
        }

        public string ExpireDate
        {
            get => _expireDate;
            set { _expireDate = value; OnPropertyChanged(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter raises the event
        /// for itself without passing a string.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
