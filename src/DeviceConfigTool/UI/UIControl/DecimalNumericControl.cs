/*
 * A numeric up/down box for decimal values kept as a string. The Value property is reformatted to
 * Precision decimals on every change. The plus/minus buttons and the text box both go through
 * CommitValue, which clamps the value to the Min and Max read from ParameterData and pushes the
 * result back through the bindings. RefreshButtons then enables each button only while the value
 * can still move in that direction.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DeviceConfigTool.UI.UIControl
{
    public partial class DecimalNumericControl : UserControl
    {
        /// <summary>
        /// Amount added or subtracted per button press; UpdateValue multiplies it by +1 or -1.
        /// </summary>
        public decimal Step { get; set; } = 0.1m;

        public DecimalNumericControl()
        {
            InitializeComponent();
            
            // 在初始化时确保读取到了 ParameterData 依赖属性
            this.Loaded += (s, e) => RefreshButtons();
        }

        /// <summary>
        /// May hold any object; only its public properties named Max and Min are read, by
        /// reflection, to set the bounds.
        /// </summary>
        public object ParameterData
        {
            get { return GetValue(ParameterDataProperty); }
            set { SetValue(ParameterDataProperty, value); }
        }
        public static readonly DependencyProperty ParameterDataProperty =
            DependencyProperty.Register("ParameterData", typeof(object), typeof(DecimalNumericControl), new PropertyMetadata(null));

        /// <summary>
        /// Stored as a string with default "0.0", and binds two-way by default, so a plain binding
        /// writes edits back to its source.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(DecimalNumericControl),
                new FrameworkPropertyMetadata("0.0", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        /// <summary>
        /// Example with Precision 1: "2" parses to 2 and is formatted as "2.0", which differs from
        /// the input, so Value is set again. Unparsable text is left as it is.
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (DecimalNumericControl)d;
            if (decimal.TryParse(e.NewValue?.ToString(), out decimal val))
            {
                string formatted = val.ToString($"F{ctrl.Precision}");
                if (e.NewValue?.ToString() != formatted)
                {
                    // This assignment re-enters OnValueChanged with an already formatted string,
                    // so the second pass does not set Value again.
                    ctrl.Value = formatted;
                }
            }
            ctrl.RefreshButtons();
        }

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// No change callback is registered, so a new Precision only takes effect at the next Value
        /// change or commit.
        /// </summary>
        public static readonly DependencyProperty PrecisionProperty =
            DependencyProperty.Register("Precision", typeof(int), typeof(DecimalNumericControl), new PropertyMetadata(1));

        public int Precision
        {
            get { return (int)GetValue(PrecisionProperty); }
            set { SetValue(PrecisionProperty, value); }
        }

        /// <summary>
        /// Example: Value "1.0", Step 0.1, direction -1 gives 0.9, committed as "0.9". Nothing
        /// happens when Value does not parse.
        /// </summary>
        private void UpdateValue(decimal direction)
        {
            if (decimal.TryParse(Value, out decimal currentVal))
            {
                decimal newVal = currentVal + (Step * direction);
                // 直接在这里进行范围校验并赋值
                CommitValue(newVal.ToString($"F{Precision}"));
            }
        }

        /// <summary>
        /// Clamps the value to [Min, Max] (0..10 when ParameterData is null), formats it with
        /// Precision, and resyncs both bindings even when the value is unchanged.
        /// </summary>
        private void CommitValue(string newValue)
        {
            var bindingExpr = ValueInput.GetBindingExpression(TextBox.TextProperty);
            
            // 1. 从数据源获取最大最小值
            decimal maxVal = 10.0m;
            decimal minVal = 0.0m;
            if (ParameterData != null)
            {
                decimal.TryParse(GetReflectProp(ParameterData, "Max"), out maxVal);
                decimal.TryParse(GetReflectProp(ParameterData, "Min"), out minVal);
            }

            // 2. 自动校验：如果输入值超出范围，直接拉回边界，不报警告
            if (decimal.TryParse(newValue, out decimal parsedVal))
            {
                if (parsedVal > maxVal) parsedVal = maxVal;
                // The Min check runs last, so if Min exceeds Max the value ends at Min.
                if (parsedVal < minVal) parsedVal = minVal;
                
                Value = parsedVal.ToString($"F{Precision}");
            }
            
            // 3. 强制同步依赖属性和绑定源
            bindingExpr?.UpdateTarget();
            // Refreshing the TextBox target first and then pushing Value to its source lets both
            // show the clamped string. If the text did not parse, only the refresh runs.
            this.GetBindingExpression(ValueProperty)?.UpdateSource();
            
            RefreshButtons();
        }

        private void OnIncrement(object sender, RoutedEventArgs e) => UpdateValue(1);
        private void OnDecrement(object sender, RoutedEventArgs e) => UpdateValue(-1);

        private void ValueInput_LostFocus(object sender, RoutedEventArgs e)
        {
            CommitValue(ValueInput.Text);
        }

        private void ValueInput_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter ends editing by clearing keyboard focus.
            if (e.Key == Key.Return) Keyboard.ClearFocus();
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Rejects typed text containing anything but digits, '.' or '-'. Where those
            // characters appear is not checked here.
            e.Handled = new Regex("[^0-9.-]+").IsMatch(e.Text);
        }

        /// <summary>
        /// Only runs when Value parses. The "10.0" and "0.0" defaults apply when ParameterData is
        /// null or lacks Max/Min.
        /// </summary>
        private void RefreshButtons()
        {
            if (decimal.TryParse(Value, out decimal curr))
            {
                decimal.TryParse(GetReflectProp(ParameterData, "Max") ?? "10.0", out decimal max);
                decimal.TryParse(GetReflectProp(ParameterData, "Min") ?? "0.0", out decimal min);
                
                BtnPlus.IsEnabled = curr < max;
                BtnMinus.IsEnabled = curr > min;
            }
        }

        private string GetReflectProp(object target, string name)
        {
            // Returns null when the target is null, has no such public property, or the property
            // value is null.
            return target?.GetType().GetProperty(name)?.GetValue(target)?.ToString();
        }
    }
}
