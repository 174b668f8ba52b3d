/*
 * Code-behind for a window that finds devices and runs batch operations on them, handing each
 * action to a BatchDeviceViewModel that is also the window's DataContext. Each row's IsSelected
 * flag on DevConStatus marks it for a batch action, and the checkbox, row-click and selection
 * handlers keep that flag in step with the grid's own row selection. A shared flag stops
 * SelectionChanged from reacting to a selection change made by the row-click handler. Every batch
 * button except IP modification first copies the PasswordBox text into the view model.
 */
using DeviceConfigTool.UI.ViewModel;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DeviceConfigTool.UI.Pages
{
    public partial class BatchDevicePage : Window
    {
        private MainWindow m_MainWindow;
        /// <summary>
        /// Set only around the programmatic deselection in the row-click handler, so that removal
        /// is not treated as a user selection change.
        /// </summary>
        private bool _isInternalSelectionChange;
        private BatchDeviceViewModel m_BatchDevcieViewModel = new BatchDeviceViewModel();

        public BatchDevicePage()
        {
            InitializeComponent();
            m_MainWindow = Window.GetWindow(this) as MainWindow;

            this.DataContext = m_BatchDevcieViewModel;
            tbUsername.Text = "admin";
            pbPasswordBox.Password = "admin";
        }


        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts an initial device search as soon as the window loads, so the grid is filled
            // without pressing refresh.
            m_BatchDevcieViewModel.OnLoaded();
            m_BatchDevcieViewModel.SearchDevice(null);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            m_BatchDevcieViewModel.OnUnloaded();
        }

        private async void Btn_SearchDevice_Click(object sender, RoutedEventArgs e)
        {
            // The refresh button stays disabled while the search runs; the finally block turns it
            // back on even if the search throws.
            btnRefresh.IsEnabled = false;
            try
            {
                await m_BatchDevcieViewModel.SearchDeviceAsync(null);
            }
            finally
            {
                btnRefresh.IsEnabled = true;
            }
        }

        private void OnDeviceCheckBoxClick(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            bool isChecked = checkBox.IsChecked ?? false;
            object currentItem = checkBox.DataContext;
            // The clicked box's state spreads to the other rows only when its own row is part of a
            // selection of two or more rows; otherwise only that box's row is affected.
            if (DevOnlineDataGrid2.SelectedItems.Count > 1 && DevOnlineDataGrid2.SelectedItems.Contains(currentItem))
            {
                // 修改所有选中项的 IsSelected 属性
                foreach (var item in DevOnlineDataGrid2.SelectedItems)
                {
                    if (item is DevConStatus devItem)
                    {
                        devItem.IsSelected = isChecked;
                    }
                }
            }
        }

        private void DevOnlineDataGrid2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips selection changes caused by the row-click handler removing an item.
            if (_isInternalSelectionChange) return;

            var selectedItems = DevOnlineDataGrid2.SelectedItems;

            // A multi-row selection only ever sets IsSelected to true here; deselecting rows does
            // not clear the flag.
            if (selectedItems.Count > 1)
            {
                // 同步所有选中项的 IsSelected 属性
                foreach (var item in selectedItems)
                {
                    if (item is DevConStatus devItem)
                    {
                        devItem.IsSelected = true;
                    }
                }
            }
        }

        private void DevOnlineDataGrid2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // With exactly one selected row, each click toggles that row's flag: a row at false
            // becomes true and stays selected, and a second click sets it back to false and drops
            // it from the grid selection.
            if (DevOnlineDataGrid2.SelectedItems.Count == 1)
            {
                object item = DevOnlineDataGrid2.SelectedItem;
                DevConStatus devItem = item as DevConStatus;

                if (devItem != null)
                {
                    // 切换 IsSelected 属性
                    devItem.IsSelected = !devItem.IsSelected;

                    if (!devItem.IsSelected)
                    {
                        // The flag is raised before Remove because Remove raises SelectionChanged
                        // right away.
                        _isInternalSelectionChange = true;
                        DevOnlineDataGrid2.SelectedItems.Remove(item);
                        _isInternalSelectionChange = false;
                    }
                }

                return;
            }
        }

        private void DevOnlineDataGrid_CopyingRowClipboardContent(object sender, DataGridRowClipboardEventArgs e)
        {
            // 获取当前单击的单元格
            var cell = DevOnlineDataGrid2.CurrentCell;
            // Picks the cell under the grid's current column, so a copy yields that single cell
            // instead of the whole row.
            var currentCellContent = e.ClipboardRowContent.FirstOrDefault(c => c.Column == cell.Column);

            // 替换复制内容，仅保留当前单击的单元格内容
            e.ClipboardRowContent.Clear();
            e.ClipboardRowContent.Add(currentCellContent);
        }

        private void OnSelectAllClick(object sender, RoutedEventArgs e)
        {
            bool isChecked = (sender as CheckBox).IsChecked ?? false;

            // 假设 ItemsSource 是 Devs 的集合
            var items = DevOnlineDataGrid2.ItemsSource as IEnumerable<DevConStatus>;
            // Nothing changes if ItemsSource is not a sequence of DevConStatus.
            if (items != null)
            {
                foreach (var item in items)
                {
                    // 修改每个项的 IsSelected 属性，但不手动更新复选框状态
                    item.IsSelected = isChecked;
                }
            }
        }

        private void Btn_BatchModifyIp_Click(object sender, RoutedEventArgs e)
        {
            m_BatchDevcieViewModel.ModifyIP();
        }

        private void Btn_Import_WhiteNameList_Click(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password cannot be data-bound in WPF, so the current text is copied into
            // the view model before each operation that needs it.
            m_BatchDevcieViewModel.Password = pbPasswordBox.Password;

            m_BatchDevcieViewModel.ImportWhiteNameList();
        }

        private void Btn_UploadIni_Click(object sender, RoutedEventArgs e)
        {
            m_BatchDevcieViewModel.Password = pbPasswordBox.Password;

            m_BatchDevcieViewModel.UploadIni();
        }

        private void Btn_DownloadIni_Click(object sender, RoutedEventArgs e)
        {
            m_BatchDevcieViewModel.Password = pbPasswordBox.Password;

            m_BatchDevcieViewModel.DownloadIni();
        }

        private void Btn_ResetDefault_Click(object sender, RoutedEventArgs e)
        {
            m_BatchDevcieViewModel.Password = pbPasswordBox.Password;

            m_BatchDevcieViewModel.ResetDefault();
        }

        private void Btn_ResetFactory_Click(object sender, RoutedEventArgs e)
        {
            m_BatchDevcieViewModel.Password = pbPasswordBox.Password;

            m_BatchDevcieViewModel.ResetFactory();
        }

        private void Btn_Reboot_Click(object sender, RoutedEventArgs e)
        {
            m_BatchDevcieViewModel.Password = pbPasswordBox.Password;

            m_BatchDevcieViewModel.RebootDevice();
        }

        private void Btn_SyncTime_Click(object sender, RoutedEventArgs e)
        {
            m_BatchDevcieViewModel.Password = pbPasswordBox.Password;

            m_BatchDevcieViewModel.SyncTime();
        }

    }
}
