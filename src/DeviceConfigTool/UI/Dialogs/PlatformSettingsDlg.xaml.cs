/*
 * Hosts one protocol configuration tab per platform kind for the app's current device and loads
 * each tab's page only when the tab is first selected. On Loaded it subscribes to the app's
 * device-change event and to the device's command-executed event, sets tab visibility from the
 * device's overseas flag and the constructor flag, then sends a GetCustomPlatformList command. The
 * reply comes back through the command-executed event, is posted to the UI dispatcher and parsed
 * into a name-to-type dictionary. Typing two or more characters in the platform box opens a popup
 * of matching names. Confirming one switches to the tab for its type and reloads that tab with the
 * name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seltedex.SmartDevice;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DeviceConfigTool.UI.Dialogs.DlgPage;

namespace DeviceConfigTool.UI.Dialogs
{
    /// <summary>
    /// PlatformSettingsDlg.xaml 的交互逻辑
    /// </summary>
    public partial class PlatformSettingsDlg : Window
    {
        /// <summary>
        /// When true, InitParameter collapses every tab it controls except PassRule on domestic
        /// devices, where PassRule is already collapsed, so TabMQTT, which it never touches, is the
        /// only tab left.
        /// </summary>
        private bool OnlyShowStMQTT = false;
        /// <summary>
        /// Platform name to type string from the last parsed reply; the search popup filters its
        /// keys and ConfirmSelection looks the type up here.
        /// </summary>
        private Dictionary<string, string> _platformDict = new Dictionary<string, string>();
        public PlatformSettingsDlg(bool onlyShowStMQTT = false)
        {
            InitializeComponent();
            // Only read by InitParameter, which first runs from Loaded, so the flag is in place
            // before it is used.
            OnlyShowStMQTT = onlyShowStMQTT;
        }

        /// <summary>
        /// Subscriptions are made before the list command is sent so that a reply raised through
        /// NotifyCMDExcuted reaches this dialog; with no current device, nothing is requested and
        /// the tabs keep their XAML visibility.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ((App)Application.Current).CurrentDeviceChanged += Application_NotifyCurrentDeviceChanged;
            if (((App)Application.Current).m_currentDevice != null)
            {
                ((App)Application.Current).m_currentDevice.NotifyCMDExcuted += CurrentDevice_NotifyCMDExcuted;
                InitParameter(((App)Application.Current).m_currentDevice);
            }
            // Bindings resolve against the dialog itself; Unloaded clears this again.
            DataContext = this;

            App appObj = (App)Application.Current;
            if (appObj.m_currentDevice != null)
            {
                // The key must match the string CurrentDevice_NotifyCMDExcuted compares against,
                // and the reply's Parameters is read there as a JSON array string.
                DeviceCommand cmdPro = new DeviceCommand();
                cmdPro.CommandKey = "GetCustomPlatformList";
                cmdPro.SuccessMessage = App.GetResourceText("执行成功");
                cmdPro.FailMessage = App.GetResourceText("执行失败");
                appObj.m_currentDevice.SendCommand(cmdPro);
            }
        }

        /// <summary>
        /// Unsubscribes from whichever device is current now, which matches the subscription
        /// because the device-change handler moves it from the old device to the new one.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            ((App)Application.Current).CurrentDeviceChanged -= Application_NotifyCurrentDeviceChanged;
            if (((App)Application.Current).m_currentDevice != null)
            {
                ((App)Application.Current).m_currentDevice.NotifyCMDExcuted -= CurrentDevice_NotifyCMDExcuted;
            }
            DataContext = null;
        }

        /// <summary>
        /// Keeps the command-executed subscription on exactly one device, the current one, and
        /// reapplies tab visibility for the new device.
        /// </summary>
        private void Application_NotifyCurrentDeviceChanged(SeltedexDevice oldDevice, SeltedexDevice newDevice)
        {
            if (oldDevice != null)
            {
                oldDevice.NotifyCMDExcuted -= CurrentDevice_NotifyCMDExcuted;
                InitParameter(null);
            }
            if (newDevice != null)
            {
                newDevice.NotifyCMDExcuted += CurrentDevice_NotifyCMDExcuted;
                InitParameter(newDevice);
            }
        }

        /// <summary>
        /// Device events may be raised off the UI thread, so all control access is queued with
        /// BeginInvoke; only the platform list reply is acted on, and other commands are ignored.
        /// </summary>
        private void CurrentDevice_NotifyCMDExcuted(object sender, DeviceCommand cmd, bool result)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            
            // 检查 Dispatcher 是否有效且未处于关闭过程中
            if (dispatcher == null || dispatcher.HasShutdownStarted)
                return;

            // 如果确实需要跨线程调用，使用 BeginInvoke
            if (cmd != null)
            {
                dispatcher.BeginInvoke(new System.Action(() =>
                {
                    // The queued delegate can run after the application has begun closing, so it
                    // checks again.
                    if (System.Windows.Application.Current == null) return;
                    if (cmd.CommandKey == "GetCustomPlatformList")
                    {
                        if (cmd.IsSuccess)
                        {
                            this.gdPlatformCode.IsEnabled = true;
                            // The search row is hidden again for an overseas sender even on
                            // success; a sender that is not a SeltedexDevice yields null and
                            // leaves the row visible.
                            OnUpDatePlatformDict((string)cmd.Parameters);
                            // 海外设备始终不显示平台搜索行
                            this.gdPlatformCode.Visibility = (sender as SeltedexDevice)?.isOverseas == true ? Visibility.Collapsed : Visibility.Visible;
                        }
                        else
                        {
                            // On failure the dictionary keeps whatever the previous successful
                            // reply filled in, but the row that would use it is disabled and
                            // hidden.
                            this.gdPlatformCode.IsEnabled = false;
                            this.gdPlatformCode.Visibility = Visibility.Collapsed;
                        }
                    }

                }));
            }
        }

        #region 设备初始化

        /// <summary>
        /// Only adjusts tab visibility; a null device changes nothing, and TabStandardHttp keeps
        /// its XAML visibility unless the flag collapses it.
        /// </summary>
        private void InitParameter(SeltedexDevice newDevice)
        {
            if (newDevice != null)
            {
                if (newDevice.isOverseas)
                {
                    this.TabWEBSOCKET.Visibility = Visibility.Collapsed;
                    this.TabSNT.Visibility = Visibility.Collapsed;
                    this.Tab3rdMqtt.Visibility = Visibility.Collapsed;
                    this.Tab3rdHTTP.Visibility= Visibility.Collapsed;
                    this.TabPassRule.Visibility = Visibility.Visible;
                    
                    if (OnlyShowStMQTT)
                    {
                        this.TabPassRule.Visibility = Visibility.Collapsed;
                        this.TabStandardHttp.Visibility = Visibility.Collapsed;
                    }
                    // The platform list reply leaves this row hidden for overseas devices.
                    this.gdPlatformCode.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.TabWEBSOCKET.Visibility = Visibility.Visible;
                    this.TabSNT.Visibility = Visibility.Visible;
                    this.Tab3rdMqtt.Visibility = Visibility.Visible;
                    this.Tab3rdHTTP.Visibility = Visibility.Visible;
                    this.TabPassRule.Visibility = Visibility.Collapsed;
                    if (OnlyShowStMQTT)
                    {
                        this.TabWEBSOCKET.Visibility = Visibility.Collapsed;
                        this.TabSNT.Visibility = Visibility.Collapsed;
                        this.TabStandardHttp.Visibility = Visibility.Collapsed;
                        this.Tab3rdMqtt.Visibility = Visibility.Collapsed;
                        this.Tab3rdHTTP.Visibility = Visibility.Collapsed;
                    }
                    // Shown for domestic devices before the list arrives; a failed list reply
                    // later collapses it.
                    this.gdPlatformCode.Visibility = Visibility.Visible;
                }
            }
        }
        #endregion

        #region 获取和解析平台列表
        /// <summary>
        /// Parse runs before Clear, so malformed JSON leaves the previous dictionary intact. For
        /// example, [{"name":"A","type":"MQTT"},{"name":"A","type":"WS"}] yields A→MQTT, because
        /// the first occurrence of a name wins. Items with no name are skipped, and a missing type
        /// is stored as null.
        /// </summary>
        private void OnUpDatePlatformDict(string json)
        {
            try
            {
                JArray jsonArray = JArray.Parse(json);
                _platformDict.Clear();

                // A non-object element throws a cast exception inside the loop, leaving the
                // entries added before it in place.
                foreach (JObject item in jsonArray)
                {
                    string name = item["name"]?.ToString();
                    string type = item["type"]?.ToString();

                    // 用字典存储，防止重复Key导致报错
                    if (!string.IsNullOrEmpty(name) && !_platformDict.ContainsKey(name))
                    {
                        _platformDict.Add(name, type);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Parse failures are only written to the console; the user sees no message.
                System.Console.WriteLine("JSON 解析失败: " + ex.Message);
            }
        }

        #endregion

        #region 用户操作逻辑
        /// <summary>
        /// Typing filters dictionary keys into the popup, and confirming a match drives tab
        /// selection through ExecuteBusinessLogic.
        /// </summary>
        private void TxtPlatformCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 只有当前控件拥有焦点时，文本改变（如输入、删除）才触发搜索
            if (!txtPlatformCode.IsFocused)
            {
                return;
            }

            // Example: " mq " trims to "mq", which is long enough, and matches any key containing
            // "mq" in any case, at most 10 in the dictionary's enumeration order.
            string input = txtPlatformCode.Text.Trim();
            if (input.Length >= 2)
            {
                // 从字典的 Key 中过滤
                var matches = _platformDict.Keys
                                           .Where(k => k.IndexOf(input, System.StringComparison.OrdinalIgnoreCase) >= 0)
                                           .Take(10)
                                           .ToList();

                if (matches.Any())
                {
                    lbSuggestions.ItemsSource = matches;
                    popSelection.IsOpen = true;
                }
                else
                {
                    popSelection.IsOpen = false;
                }
            }
            else
            {
                popSelection.IsOpen = false;
            }
        }

        /// <summary>
        /// Runs only while the popup is open, so arrows and Enter otherwise reach the text box
        /// normally; handled keys do not move the caret.
        /// </summary>
        private void TxtPlatformCode_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!popSelection.IsOpen) return;

            switch (e.Key)
            {
                case Key.Down:
                    // With three items, Down from index 2 wraps to 0; with nothing selected (index
                    // -1), Down goes to 0.
                    if (lbSuggestions.SelectedIndex < lbSuggestions.Items.Count - 1)
                        lbSuggestions.SelectedIndex++;
                    else
                        lbSuggestions.SelectedIndex = 0; // 到底了循环回顶部
                                                         // 确保选中项可见
                    lbSuggestions.ScrollIntoView(lbSuggestions.SelectedItem);
                    e.Handled = true;
                    break;

                case Key.Up:
                    // With nothing selected (index -1), Up takes the else branch and jumps to the
                    // last item.
                    if (lbSuggestions.SelectedIndex > 0)
                        lbSuggestions.SelectedIndex--;
                    else
                        lbSuggestions.SelectedIndex = lbSuggestions.Items.Count - 1; // 到顶了循环到底部
                                                                                     // 确保选中项可见
                    lbSuggestions.ScrollIntoView(lbSuggestions.SelectedItem);
                    e.Handled = true;
                    break;

                case Key.Enter:
                    // With no item selected, ConfirmSelection does nothing, so the popup stays
                    // open and the Enter key is still consumed.
                    ConfirmSelection();
                    e.Handled = true;
                    break;
                case Key.Escape:
                    popSelection.IsOpen = false;
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// The click has already selected the item under the mouse, so confirming uses that
        /// selection.
        /// </summary>
        private void LbSuggestions_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ConfirmSelection();
        }

        /// <summary>
        /// A selected name missing from the dictionary, for example after a newer reply rebuilt it,
        /// leaves the text and popup unchanged but still returns focus.
        /// </summary>
        private void ConfirmSelection()
        {
            // ItemsSource 绑定的是 List<string>，直接获取字符串 Key
            if (lbSuggestions.SelectedItem != null)
            {
                string selectedKey = lbSuggestions.SelectedItem.ToString();

                if (_platformDict.TryGetValue(selectedKey, out string platformType))
                {
                    txtPlatformCode.Text = selectedKey;
                    // This must follow the text assignment: while the box has focus, setting Text
                    // fires TextChanged, which reopens the popup because the chosen name matches
                    // itself.
                    popSelection.IsOpen = false;

                    // --- 执行业务逻辑 ---
                    ExecuteBusinessLogic(selectedKey, platformType);
                }
                txtPlatformCode.Focus();
                // Places the caret after the inserted name.
                txtPlatformCode.SelectionStart = txtPlatformCode.Text.Length;
            }
        }

        /// <summary>
        /// Closing is deferred at Background priority so that a click on the suggestion list can
        /// confirm before the popup disappears; the focus check is repeated when the deferred
        /// action runs.
        /// </summary>
        private void TxtPlatformCode_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!popSelection.IsKeyboardFocusWithin)
            {
                // 使用 Dispatcher 延迟执行，给点击事件（MouseUp）留出执行时间
                Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    if (!popSelection.IsKeyboardFocusWithin)
                    {
                        popSelection.IsOpen = false;
                    }
                }), DispatcherPriority.Background);
            }
        }

        #endregion

        #region tabctrl

        /// <summary>
        /// SelectionChanged bubbles up from nested selectors such as list boxes inside the pages,
        /// so only the TabControl's own events are handled. Each frame is navigated only on its
        /// first visit, to a page built with an empty string where a page takes one.
        /// </summary>
        private void MainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 确保事件是来自顶层 TabControl 的
            if (e.Source != this.MainTabControl) return;

            if (this.MainTabControl.SelectedItem is TabItem selectedTab)
            {
                switch (selectedTab.Name)
                {
                    case "TabMQTT":
                        if (FrameMQTT.Content == null)
                            FrameMQTT.Navigate(new StandardMQTTPage(""));
                        break;
                    case "TabWEBSOCKET":
                        if (FrameWS.Content == null)
                            FrameWS.Navigate(new StandardWebsocketPage(""));
                        break;
                    case "TabSNT":
                        if (FrameSNT.Content == null)
                            FrameSNT.Navigate(new SNTProtocolPage());
                        break;
                    case "TabStandardHttp":
                        if (FrameHTTP.Content == null)
                            FrameHTTP.Navigate(new StandardHTTPPage(""));
                        break;
                    case "Tab3rdMqtt":
                        if (Frame3rdMqtt.Content == null)
                            Frame3rdMqtt.Navigate(new ThirdPartyMQTTPage(""));
                        break;
                    case "Tab3rdHTTP":
                        if (Frame3rdHTTP.Content == null)
                            Frame3rdHTTP.Navigate(new ThirdPartyHTTPPage());
                        break;
                    case "TabPassRule":
                        if (FramePassRule.Content == null)
                            FramePassRule.Navigate(new PassRulePage());
                        break;
                }
            }
        }

        private void ExecuteBusinessLogic(string selectedKey, string platformType)
        {
            // Any type other than these four is ignored, so the selection fills the text box but
            // switches no tab. 当前模式隐藏的页签也不切换、不加载。
            switch (platformType)
            {
                case "MQTT":
                    // No visibility check is needed because InitParameter never collapses TabMQTT;
                    // selecting the tab may first lazily load an empty-string page, which the
                    // following Navigate replaces with one built from the selected name.
                    this.MainTabControl.SelectedItem = this.TabMQTT;
                    FrameMQTT.Navigate(new StandardMQTTPage(selectedKey));
                    break;
                case "MQTT2":
                    if (this.Tab3rdMqtt.Visibility != Visibility.Visible) break;
                    this.MainTabControl.SelectedItem = this.Tab3rdMqtt;
                    Frame3rdMqtt.Navigate(new ThirdPartyMQTTPage(selectedKey));
                    break;
                case "WS":
                    if (this.TabWEBSOCKET.Visibility != Visibility.Visible) break;
                    this.MainTabControl.SelectedItem = this.TabWEBSOCKET;
                    FrameWS.Navigate(new StandardWebsocketPage(selectedKey));
                    break;
                case "HTTP":
                    if (this.TabStandardHttp.Visibility != Visibility.Visible) break;
                    this.MainTabControl.SelectedItem = this.TabStandardHttp;
                    FrameHTTP.Navigate(new StandardHTTPPage(selectedKey));
                    break;
            }
            // Logged for every type, including ignored ones.
            System.Console.WriteLine($"准备处理 {selectedKey} Value: {platformType}");
        }
        #endregion

        private void TxtPlatformCode_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Stops the TabControl and its pages from keeping the wheel by re-raising it as a bubbling
        /// MouseWheel event on the control's logical parent, so an enclosing scroller moves
        /// instead; DataGrids are exempt so they scroll themselves.
        /// </summary>
        private void MainTabControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // 如果点击的是 DataGrid 或其内部子元素，不再捕获滚轮，让 DataGrid 自己处理
            if (this.IsTargetChild<DataGrid>(e.OriginalSource as DependencyObject))
            {
                return;
            }

            // An event already handled below is neither swallowed nor re-raised.
            if (!e.Handled)
            {
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = UIElement.MouseWheelEvent,
                    Source = sender
                };
                (((Control)sender).Parent as UIElement)?.RaiseEvent(eventArg);
            }
        }

        /// <summary>
        /// Walks the visual tree from element up to the root; a null start returns false.
        /// </summary>
        private bool IsTargetChild<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null)
            {
                if (element is T) return true;
                element = VisualTreeHelper.GetParent(element);
            }
            return false;
        }
    }
}
