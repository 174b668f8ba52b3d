/*
 * Shows a modal message box and reports whether OK was pressed. Show resolves the text from
 * resources unless the caller passes a raw string, then picks an owner and blocks in ShowDialog.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace DeviceConfigTool.UI.Dialogs
{
    public partial class MessageDlg: Window
    {
        public enum DialogType 
        { 
            Info, 
            Warning, 
            Error 
        }

        // 接收已经处理好的文本直接显示
        private MessageDlg(string message, bool showCancel, DialogType type)
        {
            InitializeComponent();
            TxtMessage.Text = message;
            // With showCancel false only OK remains, so Show returns false only if the dialog
            // closes without OK.
            BtnCancel.Visibility = showCancel ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, so the check keeps it from being called
            // otherwise.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// 查找文本，创建对话框，绑定父窗口
        /// </summary>
        public static bool Show(string msgKey, bool showCancel = true, DialogType type = DialogType.Info, bool isRawString = false)
        {
            // 如果外部直接传 true，不走国际化翻译，直接展示文字
            string messageText = isRawString ? msgKey : Application.Current.TryFindResource(msgKey)?.ToString() ?? msgKey;
            var dlg = new MessageDlg(messageText, showCancel, type);

            // 终极锚点获取方案
            var activeWindow = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
                             ?? Application.Current.Windows.OfType<Window>().LastOrDefault(w => w.IsVisible)
                             ?? Application.Current.MainWindow;

            // Owner order is the active window, else the last visible window, else MainWindow; it
            // is set only when that window is visible and is not the dialog itself.
            if (activeWindow != null && activeWindow.IsVisible && activeWindow != dlg)
            {
                dlg.Owner = activeWindow;
            }

            // Only a DialogResult of true from OK yields true; Cancel or closing the window gives
            // false.
            return dlg.ShowDialog() == true;
        }
    }
}
