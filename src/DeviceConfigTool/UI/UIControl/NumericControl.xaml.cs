/*
 * A numeric up/down control that keeps its value as text in a two-way Value property. The plus and
 * minus buttons step the parsed integer by one, and refuse any step that would pass the Max or Min
 * limits read by reflection from ParameterData. Typed text is committed on focus loss or Return
 * and clamped to those limits. Commits go through CommitExplicitValue, which writes Value and the
 * text box and then pushes Value to its binding source. Each Value change runs
 * RefreshButtonStates, and bubbling routed events report clicks and typed changes.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DeviceConfigTool.UI.UIControl
{
    /// <summary>
    /// Логика взаимодействия для NumericControl.xaml
    /// </summary>
    public partial class NumericControl : UserControl
    {
        /// <summary>
        /// ParameterData can be any object; its public Max and Min properties are read by
        /// reflection and parsed as integers, and a limit that is missing or unparsable is ignored.
        /// </summary>
        public static readonly DependencyProperty ParameterDataProperty =
       DependencyProperty.Register("ParameterData", typeof(object), typeof(NumericControl), new PropertyMetadata(null));
        /// <summary>
        /// Value defaults to "0" and binds two-way by default, so a commit flows back to the bound
        /// source; every change re-checks which buttons are enabled.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
       DependencyProperty.Register("Value", typeof(string), typeof(NumericControl),
           new FrameworkPropertyMetadata("0",
               FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
               new PropertyChangedCallback(OnValueChanged)));

        /// <summary>
        /// Raised after every click, whether or not the step was applied.
        /// </summary>
        public static readonly RoutedEvent IncrementClickedEvent = EventManager.RegisterRoutedEvent(
            "IncrementClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NumericControl));

        public static readonly RoutedEvent DecrementClickedEvent = EventManager.RegisterRoutedEvent(
            "DecrementClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NumericControl));

        /// <summary>
        /// Raised only from the typed-text path, never from a button step.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NumericControl));

        public NumericControl()
        {
            InitializeComponent();
        }
        public object ParameterData
        {
            get { return GetValue(ParameterDataProperty); }
            set { SetValue(ParameterDataProperty, value); }
        }
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (NumericControl)d;
            control.RefreshButtonStates();
        }

        public string Value
        {
            get => (string)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public event RoutedEventHandler IncrementClicked
        {
            add => AddHandler(IncrementClickedEvent, value);
            remove => RemoveHandler(IncrementClickedEvent, value);
        }

        public event RoutedEventHandler DecrementClicked
        {
            add => AddHandler(DecrementClickedEvent, value);
            remove => RemoveHandler(DecrementClickedEvent, value);
        }

        public event RoutedEventHandler ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        // Единая приватная логика для изменения значения на +1 или -1
        private void UpdateValueWithRangeCheck(int step)
        {
            // If the current text is not an integer, a click changes nothing.
            if (!int.TryParse(Value, out int currentVal)) return;

            int nextVal = currentVal + step;

            // Example: Value "9" and Max "10": a +1 step gives 10 and is committed; the next gives
            // 11, which is above 10, so it returns with no change.
            if (ParameterData != null)
            {
                // Using a helper to access properties defensively
                string maxStr = GetPropertyValue(ParameterData, "Max");
                string minStr = GetPropertyValue(ParameterData, "Min");

                if (int.TryParse(maxStr, out int maxLimit))
                {
                    if (nextVal > maxLimit) return;
                }

                if (int.TryParse(minStr, out int minLimit))
                {
                    if (nextVal < minLimit) return;
                }
            }

            CommitExplicitValue(nextVal.ToString());
        }

        private void CommitExplicitValue(string newValue)
        {
            // Without a binding expression on the text box, the commit is abandoned and Value is
            // left unchanged.
            var bindingExpr = ValueInput.GetBindingExpression(TextBox.TextProperty);
            if (bindingExpr == null) return;

            // The defaults mean no clamping on a side whose limit is absent.
            int max = int.MaxValue;
            int min = int.MinValue;

            // Pull reflective thresholds from ParameterData if available
            if (ParameterData != null)
            {
                if (int.TryParse(GetReflectedProperty(ParameterData, "Max"), out int parsedMax)) max = parsedMax;
                if (int.TryParse(GetReflectedProperty(ParameterData, "Min"), out int parsedMin)) min = parsedMin;
            }

            string validatedText = newValue;

            // Example: typed "150" with Max 100 becomes "100". Text like "-", "5-3" or a number
            // beyond the int range fails to parse, and UpdateTarget restores the text box from its
            // source.
            if (int.TryParse(newValue, out int typedInt))
            {
                // Clamp to numeric boundaries
                if (typedInt > max) validatedText = max.ToString();
                else if (typedInt < min) validatedText = min.ToString();
            }
            else
            {
                // Revert to source state if input string is invalid
                bindingExpr.UpdateTarget();
                return;
            }

            // Update models deterministically
            Value = validatedText;
            ValueInput.Text = validatedText;
            GetBindingExpression(ValueProperty)?.UpdateSource();
        }

        /// <summary>
        /// Returns an empty string when the property is missing or null, which int.TryParse
        /// rejects, so that limit is skipped; callers check ParameterData for null first.
        /// </summary>
        private string GetPropertyValue(object target, string propName)
        {
            return target.GetType().GetProperty(propName)?.GetValue(target)?.ToString() ?? string.Empty;
        }
        // --- Event Handlers ---
        private void OnIncrement(object sender, RoutedEventArgs e)
        {
            UpdateValueWithRangeCheck(1);
            RaiseEvent(new RoutedEventArgs(IncrementClickedEvent));
        }

        private void OnDecrement(object sender, RoutedEventArgs e)
        {
            UpdateValueWithRangeCheck(-1);
            RaiseEvent(new RoutedEventArgs(DecrementClickedEvent));
        }

        private void ValueInput_LostFocus(object sender, RoutedEventArgs e)
        {
            // Skipping equal text avoids a redundant commit and a spurious ValueChanged event.
            if (ValueInput.Text != Value)
            {
                CommitExplicitValue(ValueInput.Text);
                RaiseEvent(new RoutedEventArgs(ValueChangedEvent));
            }
        }

        private void ValueInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // After a commit the text equals Value, so the LostFocus that may follow
                // ClearFocus finds no difference and does not commit again.
                ValueInput_LostFocus(null, null);
                Keyboard.ClearFocus();
            }
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any character other than a digit or minus, and marking the event
            // handled blocks that typed input.
            Regex regex = new Regex("[^0-9-]+"); // Allow numbers and minus sign
            e.Handled = regex.IsMatch(e.Text);
        }
        private void RefreshButtonStates()
        {
            if (ParameterData == null || !int.TryParse(Value, out int current)) return;

            string maxStr = GetReflectedProperty(ParameterData, "Max");
            string minStr = GetReflectedProperty(ParameterData, "Min");

            // Example: with Value 10 and Max 10 the plus button is disabled, and at 9 it is
            // enabled again; a button is left as it is when its limit is absent.
            if (int.TryParse(maxStr, out int max)) BtnPlus.IsEnabled = current < max;
            if (int.TryParse(minStr, out int min)) BtnMinus.IsEnabled = current > min;
        }
        private string GetReflectedProperty(object target, string propName)
        {
            // Same lookup as GetPropertyValue, but a null target yields an empty string.
            return target?.GetType().GetProperty(propName)?.GetValue(target)?.ToString() ?? string.Empty;
        }
    }
}
