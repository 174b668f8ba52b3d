/*
 * Settings window bound to the application's shared manager object; it shows the current language
 * in a combo box, applies a new choice by passing the chosen item's text to ChangeLanguage, and
 * opens two child dialogs modally with itself as owner.
 */
using System.Windows;
using System.Windows.Controls;
using static DeviceConfigTool.App;

namespace DeviceConfigTool.Dialogs
{
    /// <summary>
    /// SettingDlg.xaml 的交互逻辑
    /// </summary>
    public partial class SettingDlg : Window
    {
        public SettingDlg()
        {
            InitializeComponent();
            this.DataContext = ((App)Application.Current).m_Manager;
            // The item order in the combo box must follow the numeric values of the language enum,
            // because the enum value is used directly as the index.
            SwitchLanguage.SelectedIndex = (int)CurrentLanguage;
        }

        private void SwitchLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the selection change raised by the constructor's initial assignment, so only a
            // user's choice switches the language.
            if (!SwitchLanguage.IsLoaded) return;

            if (SwitchLanguage.SelectedItem is ComboBoxItem item)
            {
                string language = item.Content?.ToString();
                if (string.IsNullOrEmpty(language)) return;
                ChangeLanguage(language);
            }
        }

        private void BtAddIPManually_Click(object sender, RoutedEventArgs e)
        {
            new UI.Pages.AddIPManuallyDlg { Owner = this }.ShowDialog();
        }

        private void BtBatchDevice_Click(object sender, RoutedEventArgs e)
        {
            new UI.Pages.BatchDevicePage { Owner = this }.ShowDialog();
        }
    }
}
