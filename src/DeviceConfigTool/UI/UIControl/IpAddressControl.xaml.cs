/*
 * A WPF user control edits a dotted address in four text boxes and keeps them in step with a
 * string Value property that binds two-way by default. When Value changes, it is split on dots
 * into the boxes. When a box is edited, its text is reduced to digits, capped at 255, stripped of
 * leading zeros and joined back into Value. A shared _isUpdating flag keeps each direction from
 * feeding back into the other. The key handler moves focus forward on a dot and back on Backspace
 * in an empty box.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace DeviceConfigTool.UI.UIControl
{
    public partial class IpAddressControl : UserControl
    {
        /// <summary>
        /// True while code is writing to the boxes or to Value, so that TextChanged events raised
        /// by those writes return early instead of rebuilding Value.
        /// </summary>
        private bool _isUpdating;

        public IpAddressControl()
        {
            InitializeComponent();
        }


        public string Value
        {
            get => (string)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }


        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                nameof(Value),
                typeof(string),
                typeof(IpAddressControl),
                new FrameworkPropertyMetadata(
                    string.Empty,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnValueChanged
                )
            );


        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(
                nameof(IsReadOnly),
                typeof(bool),
                typeof(IpAddressControl),
                new PropertyMetadata(false)
            );


        //值改变
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The named boxes are created by InitializeComponent, so a change that arrives while
            // Part1 is still null is dropped and the boxes stay unfilled.
            if (d is not IpAddressControl control || control.Part1 == null)
            {
                return;
            }


            var newValue = e.NewValue as string;

            //是否在更新
            control._isUpdating = true;

            //拆分
            try
            {
                if (string.IsNullOrWhiteSpace(newValue))
                {
                    control.Part1.Text = string.Empty;
                    control.Part2.Text = string.Empty;
                    control.Part3.Text = string.Empty;
                    control.Part4.Text = string.Empty;
                    return;
                }

                // Only a split into exactly four parts is copied, with no digit or range check;
                // "10.0.0" or "1.2.3.4.5" leaves the boxes showing their previous text.
                var parts = newValue.Split('.');
                if (parts.Length == 4)
                {
                    control.Part1.Text = parts[0];
                    control.Part2.Text = parts[1];
                    control.Part3.Text = parts[2];
                    control.Part4.Text = parts[3];
                }
            }

            //无论是否异常，最后都会执行
            finally
            {
                control._isUpdating = false;
            }
        }


        private void OnPartTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_isUpdating)
            {
                return;
            }

            if (sender is not TextBox textBox) return;

            _isUpdating = true;
            try
            {
                //只保留输入框文本中的数字
                var input = new string(textBox.Text.Where(char.IsDigit).ToArray());

                if (!string.IsNullOrEmpty(input) && int.TryParse(input, out var value))
                {
                    //最大值
                    if (value > 255)
                    {
                        input = "255";
                    }

                    //去掉0
                    if (input.Length > 1 && input.StartsWith("0"))
                    {
                        input = value.ToString();
                    }
                }

                //更新输入框文本
                if (textBox.Text != input)
                {
                    textBox.Text = input;
                    //光标移动到最后一个字符
                    textBox.SelectionStart = input.Length;
                }

                //同步到Value对象
                Value = $"{Part1.Text}.{Part2.Text}.{Part3.Text}.{Part4.Text}";

                //当前输入框的长度是3且光标在末尾时，自动跳转到下一个输入框
                if (input.Length == 3 && textBox.SelectionStart == 3)
                {
                    textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
            finally
            {
                _isUpdating = false;
            }

        }


        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is not TextBox textBox)
            {
                return;
            }


            //是点
            if (e.Key == Key.OemPeriod || e.Key == Key.Decimal)
            {
                // A dot key never reaches the box, and focus moves on only from a non-empty box,
                // so pressing the dot twice does not skip a box.
                e.Handled = true;
                //跳转到下一
                if (textBox.Text.Length > 0)
                {
                    textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
            //退格键且为空
            else if (e.Key == Key.Back && textBox.Text.Length == 0)
            {
                // Backspace in an empty box moves focus to the previous box and is marked handled.
                textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                //自定义处理
                e.Handled = true;

            }
        }


    }
}
