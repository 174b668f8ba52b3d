/*
 * Shows a paged list of fixed vehicles and a list of pass rules for the application's current
 * device. On load the page subscribes to the app's device-change event and to the device's command
 * notification, then InitParameter stores the device, starts a background fetch of car page 1 and
 * reads the pass rules synchronously. Car pages come from GetCarInfo on a worker thread as JSON
 * whose "rows" are comma-separated strings; they are applied to FixedCarList on the dispatcher
 * only when the request is still the latest. The previous, next, search and jump controls all
 * reload cars through LoadFixedCarsAsync with the trimmed search text.
 */
using DeviceConfigTool.SmartDevice;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seltedex.SmartDevice;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace DeviceConfigTool.UI.Dialogs.DlgPage
{
    /// <summary>
    /// PassRulePage.xaml 的交互逻辑
    /// </summary>
    public partial class PassRulePage : System.Windows.Controls.Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by InitParameter and cleared on unload; both loaders cast it to ParkingDevice.
        /// </summary>
        private Seltedex.SmartDevice.SeltedexDevice _device = null;
        public event PropertyChangedEventHandler PropertyChanged;
        public ObservableCollection<FixedCarItem> FixedCarList { get; set; } = new ObservableCollection<FixedCarItem>();
        public ObservableCollection<PassRuleItem> PassRulesList { get; set; } = new ObservableCollection<PassRuleItem>();

        /// <summary>
        /// Paging state: _currentPage is 1-based and is set when a request starts, so the display
        /// shows the requested page even if that request fails.
        /// </summary>
        private int _currentPage = 1;
        private int _pageSize = 50;
        private int _totalPage = 1;
        private int _totalCount = 0;
        /// <summary>
        /// Each call increments this, and each dispatcher callback compares its captured copy with
        /// it, so an older response that finishes late is dropped.
        /// </summary>
        private int _loadSeq = 0;   // 查询序号，只显示最后一次查询的结果

        private bool m_isExit = true;

        public PassRulePage()
        {
            m_isExit = false;
            InitializeComponent();
        }
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #region 事件

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            m_isExit = false;
            var app = (App)System.Windows.Application.Current;
            // Subscribes before initializing so that a later device switch re-runs InitParameter
            // for the new device.
            app.CurrentDeviceChanged += Application_NotifyCurrentDeviceChanged;
            if (app.m_currentDevice != null)
            {
                app.m_currentDevice.NotifyCMDExcuted += new Seltedex.SmartDevice.SeltedexDevice.NotifyCMDExcute(CurrentDevice_NotifyCMDExcuted);
                InitParameter(app.m_currentDevice);
            }
            // Set after InitParameter, so bindings attach to lists that are already filled or
            // loading.
            this.DataContext = this;
        }
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            m_isExit = true;
            var app = (App)System.Windows.Application.Current;
            app.CurrentDeviceChanged -= Application_NotifyCurrentDeviceChanged;
            if (app.m_currentDevice != null)
            {
                // Removal with a new delegate instance works because delegate equality compares
                // target and method.
                app.m_currentDevice.NotifyCMDExcuted -= new Seltedex.SmartDevice.SeltedexDevice.NotifyCMDExcute(CurrentDevice_NotifyCMDExcuted);
                _device = null;
            }
            this.DataContext = null;
        }
        private void Application_NotifyCurrentDeviceChanged(SeltedexDevice oldDevice, SeltedexDevice newDevice)
        {
            if (oldDevice != null)
            {
                oldDevice.NotifyCMDExcuted -= new Seltedex.SmartDevice.SeltedexDevice.NotifyCMDExcute(CurrentDevice_NotifyCMDExcuted);
                // Passing null clears the page: the car query yields no result and the rule list
                // is emptied, before the new device, if any, reloads both.
                InitParameter(null);
            }
            if (newDevice != null)
            {
                newDevice.NotifyCMDExcuted += new Seltedex.SmartDevice.SeltedexDevice.NotifyCMDExcute(CurrentDevice_NotifyCMDExcuted);
                InitParameter(newDevice);
            }
        }
        private void CurrentDevice_NotifyCMDExcuted(object sender, DeviceCommand cmd, bool result)
        {
        }
        #endregion

        private void InitParameter(Seltedex.SmartDevice.SeltedexDevice? newDevice)
        {            
            _device = newDevice;

            // Returns at once; the car rows arrive later on the UI thread, while the pass rules
            // below load on the calling thread.
            LoadFixedCarsAsync(1);
            LoadPassRuleData();           
            // An empty property name tells WPF bindings that every property of this page may have
            // changed.
            NotifyPropertyChanged(string.Empty);
        }


        /// <summary>
        /// 加载列表数据
        /// </summary>
        private void LoadFixedCarData()
        {
            FixedCarList.Clear();
            FixedCarList.Add(new FixedCarItem { Plate = "粤B88888", TypeName = "月租车", ExpireDate = "20261231" });
            FixedCarList.Add(new FixedCarItem { Plate = "沪A66666", TypeName = "内部车", ExpireDate = "20280101" });
        }

        /// <summary>
        /// pageIndex is 1-based and searchPlate is passed unchanged to the device query; an empty
        /// string is the default.
        /// </summary>
        private void LoadFixedCarsAsync(int pageIndex, string searchPlate = "")
        {
            _currentPage = pageIndex;
            int seq = ++_loadSeq;

            Task.Run(() =>
            {
                string carInfoJson = string.Empty;
                try
                {
                    // When _device is null the null-conditional call yields a null result, handled
                    // below as an empty page; a device that is not a ParkingDevice makes the cast
                    // throw, which the catch reports.
                    ResultInfo result = ((ParkingDevice)_device)?.GetCarInfo(pageIndex, searchPlate, ref carInfoJson);

                    if (result == null || !result.Success || string.IsNullOrEmpty(carInfoJson))
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            // A newer request has started since this one, so its result is
                            // ignored.
                            if (seq != _loadSeq) return;
                            FixedCarList.Clear();
                            _totalPage = 1;
                            UpdatePageDisplay(0);
                        });
                        return;
                    }

                    var json = JObject.Parse(carInfoJson);

                    _totalCount = (int?)json["total"] ?? 0;
                    // Example: a total of 120 with page size 50 gives ceil(2.4) = 3 pages; a total
                    // of 0 gives 0, raised to 1 below so paging always has at least one page.
                    _totalPage = (int)Math.Ceiling((double)_totalCount / _pageSize);

                    if (_totalPage == 0)
                    {
                        _totalPage = 1;
                    }

                    // A missing "rows" gives null; the list is then cleared and only the total is
                    // shown.
                    var rows = (JArray)json["rows"];

                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (seq != _loadSeq) return;
                        FixedCarList.Clear();

                        if (rows != null)
                        {
                            foreach (var item in rows)
                            {
                                // Example: the row "ABC,1,Monthly,20261231" becomes Plate ABC,
                                // Type 1, TypeName Monthly, ExpireDate 20261231; rows with fewer
                                // than four fields are skipped, extra fields are ignored, and a
                                // non-numeric second field makes int.Parse throw.
                                string rowStr = item.ToString();

                                string[] columns = rowStr.Split(',');

                                if (columns.Length >= 4) 
                                {
                                    FixedCarList.Add(new FixedCarItem
                                    {
                                        Plate = columns[0],
                                        Type = int.Parse(columns[1]),
                                        TypeName = columns[2],
                                        ExpireDate = columns[3].Replace("\r", " ")
                                    });
                                }
                            }
                        }

                        UpdatePageDisplay(_totalCount);
                    });
                }
                catch (Exception ex)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        ExecuteResultWindow.Show($"加载列表异常:{ex.Message}", true);
                    });
                }
            });
        }

        /// <summary>
        /// Must run on the UI thread because it writes to controls. Uses the "PageInfoFormat"
        /// resource when found, otherwise the built-in text; page 2 of 3 with 120 cars gives "Page
        /// 2 / 3 (Total 120)". Also resets the jump box to the current page.
        /// </summary>
        private void UpdatePageDisplay(int total)
        {
            string format = TryFindResource("PageInfoFormat") as string;
            if (string.IsNullOrEmpty(format)) format = "Page {0} / {1} (Total {2})";
            tbPageInfo.Text = string.Format(format, _currentPage, _totalPage, total);
            tbJumpPage.Text = _currentPage.ToString();
        }

        private void BtnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // _totalPage comes from the last completed load, so these bounds reflect that
            // response.
            if (_currentPage > 1)
            {
                LoadFixedCarsAsync(_currentPage - 1, tbSearchPlate.Text.Trim());
            }
        }

        private void BtnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (_currentPage < _totalPage)
            {
                LoadFixedCarsAsync(_currentPage + 1, tbSearchPlate.Text.Trim());
            }
        }

        private void FixCarSreach_Click(object sender, RoutedEventArgs e)
        {
            // A new search always restarts at page 1.
            LoadFixedCarsAsync(1, tbSearchPlate.Text.Trim());
        }




        /// <summary>
        /// Runs synchronously on the caller's thread. Without a device it clears the list silently;
        /// on a failed or empty reply it shows a message and leaves the current list unchanged.
        /// </summary>
        private void LoadPassRuleData()
        {
            if (_device == null)
            {
                PassRulesList.Clear();
                return;
            }
            string ruleJson = string.Empty;
            ResultInfo result = ((ParkingDevice)_device).GetPassRuler(1, ref ruleJson);
            if (!result.Success || ruleJson.Length == 0) 
            {
                ExecuteResultWindow.Show("执行失败", false);
                return;
            }

            ParsePassRuleJson(ruleJson);
        }

        /// <summary>
        /// Clears the list first, so a parse error part-way leaves only the rows added before it.
        /// Each row is split on '~' and needs at least six fields; extra fields are ignored, e.g.
        /// "A~1~T01~Welcome~Hello~Open" fills all six properties in order.
        /// </summary>
        private void ParsePassRuleJson(string jsonStr)
        {
            try
            {
                this.PassRulesList.Clear();
                var json = JObject.Parse(jsonStr);
                JArray? rowsArray = (JArray)json["rows"];
                if (rowsArray == null) return;

                foreach (var item in rowsArray)
                {
                    string rowStr = item.ToString();
                    if (string.IsNullOrEmpty(rowStr)) continue;

                    string[] columns = rowStr.Split('~');

                    if (columns.Length >= 6)
                    {
                        var ruleItem = new PassRuleItem();

                        ruleItem.TypeName = columns[0];         
  
                        ruleItem.IsEnableText = columns[1];

                        ruleItem.TemplateId = columns[2];        
                   
                        ruleItem.DisplayContent = columns[3];    

                        ruleItem.VoiceContent = columns[4];      

                        ruleItem.GateActionText = columns[5];

                        this.PassRulesList.Add(ruleItem);

                    }
                }
            }
            catch (Exception)
            {
                ExecuteResultWindow.Show("Str_ExecuteFailed",false);
            }
        }

        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbers rows from 1 using their position in the grid; recycled rows raise this event
            // again and get renumbered.
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }


        // 限制只能输入数字
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Matches any run of non-digit characters; marking the event handled stops that typed
            // text from reaching the box.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }


        private void BtnJump_Click(object sender, RoutedEventArgs e)
        {
            ExecuteJump();
        }

        private void TbJumpPage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) 
            {
                ExecuteJump();
            }
        }

        /// <summary>
        /// Clamps the typed page into 1.._totalPage, so with 3 pages an input of 7 loads page 3 and
        /// 0 loads page 1; the current page reloads nothing. Text that is not a valid int,
        /// including a number too large for int, shows a message.
        /// </summary>
        private void ExecuteJump() 
        {
            string inputText = tbJumpPage.Text.Trim();
            if (string.IsNullOrEmpty(inputText)) return;
            if (int.TryParse(inputText, out int targetPage))
            {
                if (targetPage < 1) targetPage = 1;
                if (targetPage > _totalPage) targetPage = _totalPage;

                if (targetPage == _currentPage) return;

                LoadFixedCarsAsync(targetPage, tbSearchPlate.Text.Trim());
                // Shows the clamped value at once; UpdatePageDisplay writes it again when the load
                // finishes.
                tbJumpPage.Text = targetPage.ToString();
            }
            else
            {
                ExecuteResultWindow.Show("请输入正确的页码数字", true);
            }
        }
    }
}
