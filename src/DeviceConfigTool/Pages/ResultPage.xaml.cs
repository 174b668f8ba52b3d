/*
 * Shows plate-recognition results for the application's current device in a paged grid. When the
 * current device changes, the page moves its handlers to the new device, resets a timestamp cursor
 * and reloads all rows from that device's result database through InitParameter. After that, each
 * NewPlateResultSaveNotify property change runs RefreshFromDb, which appends only the rows newer
 * than the cursor. Both loads turn database rows into PlateResultModel items in the same way, and
 * the colour and name rules depend on whether the device is overseas. Paging state lives in the
 * view model, and the buttons and page box only ask it to show a page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Seltedex.SmartDevice;
using DBAccess;
using System.Data;
using System.IO;
using DeviceConfigTool.UI.Dialogs;
using DeviceConfigTool.UI.UIControl;
using DeviceConfigTool.UI.ViewModel;
using Color = System.Windows.Media.Color;
using System.ComponentModel;
using static DBAccess.DeviceManageDataSet;
using System.Windows.Threading;
using DeviceConfigTool.CommonUtilityTool;
using static DeviceConfigTool.App;

namespace DeviceConfigTool.Pages
{
    /// <summary>
    /// ResultPage.xaml 的交互逻辑
    /// </summary>
    public partial class ResultPage : Page
    {
        /// <summary>
        /// Assigned when the app reports a new current device. GetPlateColor and the plate-name
        /// trimming read its isOverseas flag, so it must be set before any load runs.
        /// </summary>
        public SeltedexDevice m_CurrentDevice;
        /// <summary>
        /// Holds the result list and paging state, and serves as the page's DataContext, so the
        /// grid and paging controls bind to it.
        /// </summary>
        private PlateResultViewModel m_PlateResultViewModel = new PlateResultViewModel();

        // 追踪最后加载的时间，用于增量更新
        private DateTime _lastLoadTime = DateTime.MinValue;

        public ResultPage()
        {
            InitializeComponent();
            this.DataContext = m_PlateResultViewModel;
        }

        #region 初始化界面
        /// <summary>
        /// Page_Unloaded detaches the same language and device handlers, which keeps the
        /// subscriptions paired across each load and unload.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

           ((App)Application.Current).CurrentLanguageChanged += Application_ChangeLanguage;  
           App app = Application.Current as App;

            if (app != null)
            {
                app.CurrentDeviceChanged += Application_NotifyCurrentDeviceChanged;
                if (app.m_currentDevice != null)
                {
                    app.m_currentDevice.NotifyCMDExcuted += CurrentDevice_NotifyCMDExcuted;
                }
            }
        }

        /// <summary>
        /// The command handler is removed from whichever device is current at unload time.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;

            if (app != null)
            {
                app.CurrentDeviceChanged -= Application_NotifyCurrentDeviceChanged;
                if (app.m_currentDevice != null)
                {
                    app.m_currentDevice.NotifyCMDExcuted -= CurrentDevice_NotifyCMDExcuted;
                }
            }
            ((App)Application.Current).CurrentLanguageChanged -= Application_ChangeLanguage;
        }

        /// <summary>
        /// Resetting the cursor to MinValue makes the next load treat every stored row as new. The
        /// old device's handlers are removed and the list is cleared. The new device is then stored
        /// in m_CurrentDevice before InitParameter runs, because InitParameter reads its isOverseas
        /// flag.
        /// </summary>
        private void Application_NotifyCurrentDeviceChanged(SeltedexDevice oldDevice, SeltedexDevice newDevice)
        {
            // 设备改变后，重置游标全量刷新
            _lastLoadTime = DateTime.MinValue;

            if (oldDevice != null)
            {
                oldDevice.NotifyCMDExcuted -= CurrentDevice_NotifyCMDExcuted;
                oldDevice.PropertyChanged -= CurrentDevice_PropertyChanged;
                // Clears the list even when no new device follows.
                InitParameter(null);
            }
            if (newDevice != null)
            {
                newDevice.NotifyCMDExcuted += CurrentDevice_NotifyCMDExcuted;
                newDevice.PropertyChanged += CurrentDevice_PropertyChanged;
                m_CurrentDevice = newDevice;
                InitParameter(newDevice);
            }
        }
        #endregion


        private void CurrentDevice_NotifyCMDExcuted(object sender, DeviceCommand cmd, bool result)
        {
           
        }

        /// <summary>
        /// Only the NewPlateResultSaveNotify property starts an incremental read; every other
        /// property change is ignored.
        /// </summary>
        private void CurrentDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NewPlateResultSaveNotify")
            {
                RefreshFromDb(m_CurrentDevice);
            }
        }

        /// <summary>
        /// Queued at Background priority so it runs after the grid has rendered the new language's
        /// text. Flipping each auto column to SizeToCells and back to Auto forces the width to be
        /// measured again.
        /// </summary>
        private void Application_ChangeLanguage(LanguageType type)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // 1. 先强制刷新当前已有行的布局
                PlateResultDataGrid.UpdateLayout();

                // 2. 遍历所有列：如果列设置为 auto，强制其重算宽度以匹配新文本
                foreach (var column in PlateResultDataGrid.Columns)
                {
                    if (column.Width.IsAuto)
                    {
                        // 简单粗暴的方法：手动触发一次宽度重置逻辑
                        column.Width = DataGridLength.SizeToCells;
                        column.Width = DataGridLength.Auto;
                    }
                }

            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void PlateResultDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void PlateResultDataGrid_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }

        /// <summary>
        /// Row headers show the record's number across all pages, not its index within the page.
        /// For example, on page 3 with 10 rows per page, the row at in-page index 4 gets the header
        /// (3-1)*10+4+1 = 25.
        /// </summary>
        private void PlateResultDataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // 1. 获取每页显示的数量 (必须与 ViewModel 保持一致)
            int pageSize = 10;
            
            // 2. 核心公式：((当前页 - 1) * 每页数量) + 当前行在页面中的索引 + 1
            // e.Row.GetIndex() 返回的是当前页中可见的 0-9
            int actualRowNumber = (m_PlateResultViewModel.CurrentPageIndex - 1) * pageSize + (e.Row.GetIndex() + 1);

            // 3. 设置行表头显示
            e.Row.Header = actualRowNumber.ToString();
        }

       

        /// <summary>
        /// Opens the selected record's snapshot in a modal viewer owned by this page's window. A
        /// missing file or an empty path shows a localized message instead, and with no selection
        /// nothing happens.
        /// </summary>
        private void PlateResultDataGrid_DoubldClick2ShowImage(object sender, MouseButtonEventArgs e)
        {
            PlateResultModel selectedItem = PlateResultDataGrid.SelectedItem as PlateResultModel;
            if (selectedItem != null)
            {
                  
                if (File.Exists(selectedItem.ImagePath))
                {
                    Window parent = Window.GetWindow(this);
                  
                    ShowResImage imgDlg = new ShowResImage(selectedItem.ImagePath, parent);
                    imgDlg.ShowDialog();
                }
                else
                {
                    ExecuteResultWindow.Show(GetResourceText("该记录没有关联图片"), true);
                }
            }
        }

        #region Private
        /// <summary>
        /// Full reload: clears the list, reads every stored plate result for the device, converts
        /// each row, keeps the newest 50000 by AddDate and hands them to the view model as page 1.
        /// The cursor _lastLoadTime ends at the greatest AddDate seen, so the next RefreshFromDb
        /// picks up only rows saved after this load.
        /// </summary>
        private void InitParameter(SeltedexDevice newDevice)
        {
            try
            {
                m_PlateResultViewModel.ClearLst(); 
                if (newDevice == null) return;

                using (DeviceResultDB db = new DeviceResultDB(newDevice.ResultSavePath, "", false, false))
                {
                    DeviceManageDataSet.PlateResultDataTable plateTable = db.QueryPlateResult("", "", "", "", "", "", null, null);

                    List<PlateResultModel> tempResults = new List<PlateResultModel>();

                    foreach (PlateResultRow row in plateTable)
                    {
                        string attach = row.Attach;
                        string color = GetPlateColor(row.PlateName, attach);

                        var item = new PlateResultModel
                        {
                            AddDate = row.AddDate,
                            PlateName = row.PlateName,
                            PlateColor = color,
                            AllowDenyLists = UtilityHelper.GetXmlNodeValue(attach, "NameListType"),
                            TriggerMethod = GetResultType(attach),
                            AlertMessage = UtilityHelper.GetXmlNodeValue(attach, "IsFakePlate"),
                            ImagePath = row.LastSnapshot
                        };
                        // For non-overseas devices, GetPlateColor takes the first character of the
                        // plate name as the colour, so that character is dropped from the
                        // displayed name. Names containing "无车牌" and names of one character or
                        // less stay unchanged.
                        if (!m_CurrentDevice.isOverseas && !string.IsNullOrEmpty(item.PlateName) && !item.PlateName.Contains("无车牌") && item.PlateName.Length > 1)
                        {
                            item.PlateName = item.PlateName.Substring(1);
                        }
                        tempResults.Add(item);

                        // 提前计算 MAX 时间戳，避免后面再遍历
                        if (row.AddDate > _lastLoadTime)
                            _lastLoadTime = row.AddDate;
                    }

                    // 2. 排序并限制最多 50000 条
                    var sortedList = tempResults
                        .OrderBy(x => x.AddDate)       // 按时间升序 (旧 -> 新)
                        .TakeLast(50000)               // 保留最新的：游标已在最新时间，丢掉的以后不会再补
                        .ToList();

                    // 切回 UI 线程进行批量赋值
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // 1. 将所有数据一次性推送到 ObservableCollection 中
                        m_PlateResultViewModel.LoadBatchData(sortedList);
                        // 2. 主动刷新分页 UI
                        m_PlateResultViewModel.UpdatePagination(1);

                        // 3. 滚动到第一行
                        if (m_PlateResultViewModel.PlateResults.FirstOrDefault() != null)
                        {
                            // Scrolling is queued at Background priority so the grid has built the
                            // rows for page 1 first. The count is checked again because the list
                            // can change before the queued call runs.
                            PlateResultDataGrid.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                            {
                                try
                                {
                                    if (m_PlateResultViewModel.PlateResults.Count > 0)
                                    {
                                        PlateResultDataGrid.ScrollIntoView(m_PlateResultViewModel.PlateResults[0]);
                                    }
                                }
                                catch (Exception) { }
                            }));
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // The list stays as ClearLst left it, so the user is told the load failed.
                Console.WriteLine("InitParameter Exception: {0}", ex.Message);
                ExecuteResultWindow.Show(ex.Message, false);
            }
        }

        /// <summary>
        /// Incremental read after a save notification: it queries the table again, keeps the rows
        /// strictly newer than the cursor in ascending time order, and appends each one. A row
        /// whose AddDate equals the cursor counts as already loaded. Without a device the list is
        /// just cleared, and errors are only written to the console.
        /// </summary>
        private void RefreshFromDb(SeltedexDevice device)
        {
            if (device == null)
            {
                m_PlateResultViewModel.ClearLst();
                return;
            }

            try
            {
                using (DeviceResultDB db = new DeviceResultDB(device.ResultSavePath, "", false, false))
                {
                    DeviceManageDataSet.PlateResultDataTable plateTable = db.QueryPlateResult("", "", "", "", "", "", null, null);

                    // 过滤并按时间正序排列
                    var newRows = plateTable
                        .Where(r => r.AddDate > _lastLoadTime)
                        .OrderBy(r => r.AddDate);

                 
                    // 遍历新数据并增量添加
                    foreach (PlateResultRow row in newRows)
                    {
                        string attach = row.Attach;
                        string color = GetPlateColor(row.PlateName, attach);

                        PlateResultModel item = new PlateResultModel
                        {
                            AddDate = row.AddDate,
                            PlateName = row.PlateName,
                            PlateColor = color,
                            AllowDenyLists = UtilityHelper.GetXmlNodeValue(attach, "NameListType"),
                            TriggerMethod = GetResultType(attach),
                            AlertMessage = UtilityHelper.GetXmlNodeValue(attach, "IsFakePlate"),
                            ImagePath = row.LastSnapshot
                        };
                        if (!m_CurrentDevice.isOverseas && !string.IsNullOrEmpty(item.PlateName) && !item.PlateName.Contains("无车牌") && item.PlateName.Length > 1)
                        {
                            item.PlateName = item.PlateName.Substring(1);
                        }

                        // Invoke waits until the UI thread has added the item, so the cursor below
                        // only moves past rows that are already in the view model.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            m_PlateResultViewModel.AddOneResultModel(item);

                            ScrollViewer scrollViewer = GetScrollViewer(PlateResultDataGrid);
                            // The grid follows the new row only if the view is already at the
                            // bottom (within 5 units), this is the first result, or no
                            // ScrollViewer was found. For example, an offset of 395 plus a
                            // viewport of 200 reaches an extent of 600 minus 5, so the grid
                            // scrolls; at an offset of 300 it stays where it is.
                            bool isNearBottom = (scrollViewer == null) ||
                                (scrollViewer.VerticalOffset + scrollViewer.ViewportHeight >= scrollViewer.ExtentHeight - 5 ||
                                 m_PlateResultViewModel.GetResultSize() == 1);

                            if (isNearBottom)
                            {
                                PlateResultDataGrid.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                                {
                                    try
                                    {
                                        // The item may have left PlateResults by the time this
                                        // queued call runs, so its presence is checked first.
                                        if (m_PlateResultViewModel.PlateResults.Contains(item))
                                        {
                                            PlateResultDataGrid.ScrollIntoView(item);
                                        }
                                    }
                                    catch (Exception) { }
                                }));
                            }
                        });

                        // The cursor moves forward row by row, so rows appended before an
                        // exception are not read a second time.
                        if (row.AddDate > _lastLoadTime)
                        {
                            _lastLoadTime = row.AddDate;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        #endregion

        #region UIVisualTreeHelper

        /// <summary>
        /// Depth-first search of the visual tree that returns the first ScrollViewer found, testing
        /// each child before descending into it. It returns null when there is none or when the
        /// reference is null.
        /// </summary>
        public static ScrollViewer GetScrollViewer(Visual reference)
        {
            if (reference == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(reference); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(reference, i);
                if (child is ScrollViewer viewer)
                    return viewer;

                var result = GetScrollViewer(child as Visual);
                if (result != null)
                    return result;
            }

            return null;
        }

        #endregion UIVisualTreeHelper

        /// <summary>
        /// Overseas devices read the colour from the PlateColorEN node of the attach XML. Other
        /// devices use the first character of the plate, or an empty string when the name is empty.
        /// </summary>
        private string GetPlateColor(String Plate, String atttach)
        {
            if (m_CurrentDevice.isOverseas)
            {
                return UtilityHelper.GetXmlNodeValue(atttach, "PlateColorEN");
            }
            else
            {
                if (string.IsNullOrEmpty(Plate)) return "";
                return Plate.Substring(0,1);
            }
        }

        /// <summary>
        /// Turns a Chinese colour name into its localized text through the resource lookup; any
        /// name not listed gets the unknown label.
        /// </summary>
        private string GetCNPlateColor(String Color)
        {
            switch (Color)
            {
                case "蓝":
                    return GetResourceText("蓝");
                case "黄":
                    return GetResourceText("黄");
                case "白":
                    return GetResourceText("白");
                case "黑":
                    return GetResourceText("黑");
                case "绿":
                    return GetResourceText("绿");
                case "黄绿":
                    return GetResourceText("黄绿");
                default:
                    return GetResourceText("未知");
            }
        }

        /// <summary>
        /// Maps the ResultOutType node of the attach XML to a localized label. Codes 3 and 6 give
        /// the same label, and any other value gives the unknown label.
        /// </summary>
        private string GetResultType(string AttachInfo)
        {
            switch (UtilityHelper.GetXmlNodeValue(AttachInfo, "ResultOutType"))
            {
                case "0":
                    return GetResourceText("视频触发P");
                case "1":
                    return GetResourceText("线圈触发");
                case "2":
                    return GetResourceText("抓拍触发");
                case "3":
                    return GetResourceText("跟车结果");
                case "4":
                    return GetResourceText("滞留结果");
                case "5":
                    return GetResourceText("滞留恢复");
                case "6":
                    return GetResourceText("跟车结果");
                default:
                    return GetResourceText("未知");
            }
        }

        private string GetAlertMessage(string attach)
        {
            return UtilityHelper.GetXmlNodeValue(attach, "IsFakePlate");
        }
        #region 分页支持控件操作

        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            m_PlateResultViewModel.UpdatePagination(1);
        }

        private void btnLast_Click(object sender, RoutedEventArgs e)
        {
            m_PlateResultViewModel.UpdatePagination(m_PlateResultViewModel.TotalPageCount);
        }

        /// <summary>
        /// The index is passed on without clamping, unlike in ExecutePageJump.
        /// </summary>
        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            // 上一页就是当前页-1
            m_PlateResultViewModel.UpdatePagination(m_PlateResultViewModel.CurrentPageIndex - 1);
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // 下一页就是当前页+1
            m_PlateResultViewModel.UpdatePagination(m_PlateResultViewModel.CurrentPageIndex + 1);
        }

         
        private void btnGo_Click(object sender, RoutedEventArgs e)
        {
            ExecutePageJump();
        }

           
        private void txtPageNum_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ExecutePageJump();
            }
        }

            
        /// <summary>
        /// Used by both the Go button and the Enter key. A valid number is clamped to
        /// 1..TotalPageCount and written back to the box: with 4 pages, 9 becomes 4 and 0 becomes
        /// 1. Non-numeric text brings back the current page number. With zero pages, the upper
        /// clamp runs last and gives 0.
        /// </summary>
        private void ExecutePageJump()
        {
            if (int.TryParse(txtPageNum.Text, out int targetPage))
            {
                if (targetPage < 1) targetPage = 1;
                if (targetPage > m_PlateResultViewModel.TotalPageCount) targetPage = m_PlateResultViewModel.TotalPageCount;

                m_PlateResultViewModel.UpdatePagination(targetPage);
                txtPageNum.Text = targetPage.ToString();

                // 跳页后，让 DataGrid 滚动定位到当前页的第一条数据
                if (m_PlateResultViewModel.PlateResults.Count > 0)
                {
                    PlateResultDataGrid.ScrollIntoView(m_PlateResultViewModel.PlateResults[0]);
                }
            }
            else
            {
                // 不合法输入强制还原
                txtPageNum.Text = m_PlateResultViewModel.CurrentPageIndex.ToString();
            }
        }
        #endregion
    }
}
