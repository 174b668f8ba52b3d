/*
 * Bindable model of one LED display entry, where every setting raises PropertyChanged when
 * assigned. The increment and decrement commands pass a property name and a step of +1 or -1 into
 * ModifyValue, which clamps the result at zero and writes it back through the normal setter so the
 * view updates. The defaults here (font tag "3", color and mode tag "0", stay time 5, speed 1)
 * hold only until a loader assigns other values.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace DeviceConfigTool.UI.Dialogs.DlgPage
{
    public class IdleItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Index has no change notification; GetConfigJson uses it as the key the entry is stored
        /// under.
        /// </summary>
        public int Index { get; set; }


        private bool _isEnabled;
        public bool IsEnabled
        {
            get => _isEnabled;
            set { _isEnabled = value; OnPropertyChanged(); }
        }

        private string _textContent;
        public string TextContent
        {
            get => _textContent;
            set { _textContent = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Tags are kept as strings so they compare equal to the Tag strings of the combo box
        /// options.
        /// </summary>
        private string _fontTag = "3";
        public string FontTag
        {
            get => _fontTag;
            set { _fontTag = value; OnPropertyChanged(); }
        }

        private string _colorTag = "0";
        public string ColorTag
        {
            get => _colorTag;
            set { _colorTag = value; OnPropertyChanged(); }
        }

        private string _displayModeTag = "0";
        public string DisplayModeTag
        {
            get => _displayModeTag;
            set { _displayModeTag = value; OnPropertyChanged(); }
        }

        private int _stayTime = 5;
        public int StayTime
        {
            get => _stayTime;
            set { _stayTime = value; OnPropertyChanged(); }
        }

        private int _showCount;    // 显示次数
        public int ShowCount
        {
            get => _showCount;
            set { _showCount = value; OnPropertyChanged(); }
        }
        private int _speed = 1;
        public int Speed
        {
            get => _speed;
            set { _speed = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The command parameter must carry the property name, and each read of these properties
        /// builds a new RelayCommand.
        /// </summary>
        public ICommand IncrementCommand => new RelayCommand(param => ModifyValue(param.ToString(), 1));
        public ICommand DecrementCommand => new RelayCommand(param => ModifyValue(param.ToString(), -1));

        /// <summary>
        /// Names other than StayTime, ShowCount and Speed fall through the switch and change
        /// nothing; e.g. StayTime 0 decremented gives Math.Max(0, -1) = 0.
        /// </summary>
        private void ModifyValue(string propertyName, int delta)
        {
            switch (propertyName)
            {
                case nameof(StayTime):
                    StayTime = Math.Max(0, StayTime + delta);
                    break;
                case nameof(ShowCount):
                    ShowCount = Math.Max(0, ShowCount + delta);
                    break;
                case nameof(Speed):
                    Speed = Math.Max(0, Speed + delta);
                    break;
            }
        }


        #region ICommand & INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public class RelayCommand : ICommand
        {
            private readonly Action<object> _execute;
            private readonly Predicate<object> _canExecute;
            public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
            {
                _execute = execute ?? throw new ArgumentNullException(nameof(execute));
                _canExecute = canExecute;
            }
            public RelayCommand(Action execute) : this(param => execute()) { }
            /// <summary>
            /// With no predicate the command can always run.
            /// </summary>
            public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);
            public void Execute(object parameter) => _execute(parameter);
            /// <summary>
            /// Subscribers are handed to WPF's CommandManager, which raises RequerySuggested when
            /// it re-checks commands.
            /// </summary>
            public event EventHandler CanExecuteChanged { add => CommandManager.RequerySuggested += value; remove => CommandManager.RequerySuggested -= value; }
        }

        #endregion

    }
}
