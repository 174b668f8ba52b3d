/*
 * Modal rename dialog: it shows the current name preselected, rejects blank input on confirm, and
 * otherwise exposes the trimmed text through NewDeviceName and closes with a true result.
 */
using System;
using System.Windows;
using DeviceConfigTool.UI.Dialogs;

namespace DeviceConfigTool.UI.Pages
{
    /// <summary>
    /// ModifyDevNamePage.xaml 的交互逻辑
    /// </summary>
    public partial class ModifyDevNamePage : Window
    {
        /// <summary>
        /// 新设备名称，只读属性，供外部访问
        /// </summary>
        public string NewDeviceName { get; private set; }

        public ModifyDevNamePage(string currentName)
        {
            InitializeComponent();
            TxtNewName.Text = currentName;
            // Focus comes before SelectAll so the first keystroke replaces the whole prefilled
            // name.
            TxtNewName.Focus();
            TxtNewName.SelectAll();
        }

        /// <summary>
        /// 确认按钮点击事件
        /// </summary>
        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // 校验名称非空
            if (string.IsNullOrWhiteSpace(TxtNewName.Text))
            {
                MessageDlg.Show("设备名称不能为空", false, MessageDlg.DialogType.Warning, false);
                return;
            }

            // 保存输入结果，关闭弹窗
            NewDeviceName = TxtNewName.Text.Trim();
            // NewDeviceName is set before DialogResult because setting DialogResult closes a
            // ShowDialog window, and the caller reads the name once true comes back.
            this.DialogResult = true;
        }

        /// <summary>
        /// 取消按钮点击事件
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
