/*
 * Connects this page to the application's current device, shows either the overseas or the
 * domestic plate-recognition rows, and writes the user's choices back into the device's
 * ParameterKey values. Page_Loaded, the device-change handler and InitParameter attach the page to
 * a device, set row visibility and fill the plate-type, region and country selectors from the
 * device's values. The InitPlateTags and TagOutPlateType_TagSelectionChanged pair converts between
 * tag selections and the newline-separated filter value. The region and country code converts to
 * and from the pipe-separated PriorCountry value. The three priority combo boxes share the
 * _lastValues cache and the _isInternalUpdating guard so that no two of them keep the same value.
 */
using DeviceConfigTool.UI.UIControl;
using Newtonsoft.Json.Linq;
using Seltedex.SmartDevice;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static Seltedex.SmartDevice.SeltedexDevice;

namespace DeviceConfigTool.UI.Pages
{
    /// <summary>
    /// LPRSettingsPage.xaml 的交互逻辑
    /// </summary>
    public partial class LPRSettingsPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Last accepted value of each priority combo box; index 0, 1 and 2 match CmbPriority1,
        /// CmbPriority2 and CmbPriority3. Priority_SelectionChanged reads the old value here to
        /// hand it to whichever combo held the newly chosen value.
        /// </summary>
        private readonly string[] _lastValues = new string[3];

        // 状态位：防止程序修改值时触发递归循环
        private bool _isInternalUpdating = false;

        /// <summary>
        /// Device whose Keys the properties and handlers read and write; null before a device is
        /// attached, after InitParameter(null), or after unloading while a device is current.
        /// </summary>
        private SeltedexDevice _device;

        /// <summary>
        /// Raw JSON region list from the last successful GetOverseasSelectRegion call; the region
        /// handler parses it again on every change and does nothing while it is null or blank.
        /// </summary>
        public string _strOverseasSelectRegion;

        #region Prop
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each key property searches the device's Keys by path on every read and returns null when
        /// there is no device or no key with that path; bindings read them again after
        /// NotifyPropertyChanged(string.Empty).
        /// </summary>
        public ParameterKey keyTriggerMode => _device?.Keys.FirstOrDefault(r => r.Path == "Recognize//OutputResultMode");

        public ParameterKey keySensitivity => _device?.Keys.FirstOrDefault(r => r.Path == "Tracker//ALG//PLATE//Detect//FastOutLineOffSet");

        public ParameterKey keyNoPlateDetect => _device?.Keys.FirstOrDefault(r => r.Path == "Tracker//ALG//PLATE//Detect//NoPlateEnable");

        public ParameterKey keyFakePlateJudge => _device?.Keys.FirstOrDefault(r => r.Path == "Tracker//ALG//PLATE//Detect//EnablePhoneFakePlateFilter");

        public ParameterKey keyFakePlateHandle => _device?.Keys.FirstOrDefault(r => r.Path == "Recognize//ProcessFakePlate");

        public ParameterKey keyStructOutput => _device?.Keys.FirstOrDefault(r => r.Path == "Tracker//ALG//COMMON//EnableStructureRecog");

        public ParameterKey keyExhibitionMode => _device?.Keys.FirstOrDefault(r => r.Path == "Tracker//ALG//COMMON//EnableDebugMode");

        public ParameterKey keyPlateOutputPriority1 => _device?.Keys.FirstOrDefault(r => r.Path == "Tracker//ALG//PLATE//Recog//PlateOutputPriority1");

        public ParameterKey keyPlateOutputPriority2 => _device?.Keys.FirstOrDefault(r => r.Path == "Tracker//ALG//PLATE//Recog//PlateOutputPriority2");

        public ParameterKey keyPlateOutputPriority3 => _device?.Keys.FirstOrDefault(r => r.Path == "Tracker//ALG//PLATE//Recog//PlateOutputPriority3");

        public ParameterKey keyCustomPlateExEnable => _device?.Keys.FirstOrDefault(r => r.Path == "Tracker//ALG//PLATE//Recog//CustomPlateExEnable");

        public ParameterKey keyMinBlockHeight => _device?.Keys.FirstOrDefault(r => r.Path == "Tracker//ALG//PLATE//Recog//MinBlockHeight");

        public ParameterKey keyMinPlateWidth => _device?.Keys.FirstOrDefault(r => r.Path == "Tracker//ALG//PLATE//Recog//MinPlateWidth");

        public ParameterKey keyBlockTwinsTimeout => _device?.Keys.FirstOrDefault(r => r.Path == "Recognize//BlockTwinsTimeout");

        public ParameterKey keyMiniPlateCharLen => _device?.Keys.FirstOrDefault(r => r.Path == "Tracker//ALG//PLATE//Recog//MiniPlateCharLen");

        public ParameterKey keyReplaceI1Handle => _device?.Keys.FirstOrDefault(r => r.Path == "Recognize//ReplaceI21");

        public ParameterKey keyReplaceO0Handle => _device?.Keys.FirstOrDefault(r => r.Path == "Recognize//ReplaceO20");

        public ParameterKey keyLPRArabFilterHandle => _device?.Keys.FirstOrDefault(r => r.Path == "Tracker//ALG//PLATE//Recog//FilterArabicModel");

        public ParameterKey keyTranslateArabic => _device?.Keys.FirstOrDefault(r => r.Path == "Tracker//ALG//PLATE//Recog//TransArabic");

        public LPRSettingsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised with an empty name by InitParameter, which tells WPF bindings that every property
        /// of this page may have changed.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region View
        /// <summary>
        /// Subscribes to device switches first, then to the current device's command notifications,
        /// and loads its values; DataContext is set last, so the first binding pass already sees
        /// _device.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            (Application.Current as App).CurrentDeviceChanged += new App.CurrentDeviceChangedPtr(Application_NotifyCurrentDeviceChanged);
            if ((Application.Current as App).m_currentDevice != null)
            {
                (Application.Current as App).m_currentDevice.NotifyCMDExcuted += new SeltedexDevice.NotifyCMDExcute(CurrentDevice_NotifyCMDExcuted);
                InitParameter((Application.Current as App).m_currentDevice);
            }
            this.DataContext = this;
        }

        /// <summary>
        /// Undoes the Loaded subscriptions; removing a freshly created delegate works because
        /// delegate equality compares target and method, and clearing DataContext detaches every
        /// binding.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            (Application.Current as App).CurrentDeviceChanged -= new App.CurrentDeviceChangedPtr(Application_NotifyCurrentDeviceChanged);
            if ((Application.Current as App).m_currentDevice != null)
            {
                (Application.Current as App).m_currentDevice.NotifyCMDExcuted -= new SeltedexDevice.NotifyCMDExcute(CurrentDevice_NotifyCMDExcuted);
                _device = null;
            }
            this.DataContext = null;
        }

        /// <summary>
        /// InitParameter(null) leaves row visibility as it is but clears _device and refreshes
        /// bindings, so nothing stays bound to the old device before the new one is loaded.
        /// </summary>
        private void Application_NotifyCurrentDeviceChanged(SeltedexDevice oldDevice, SeltedexDevice newDevice)
        {
            if (oldDevice != null)
            {
                oldDevice.NotifyCMDExcuted -= new SeltedexDevice.NotifyCMDExcute(CurrentDevice_NotifyCMDExcuted);
                InitParameter(null);
            }
            if (newDevice != null)
            {
                newDevice.NotifyCMDExcuted += new SeltedexDevice.NotifyCMDExcute(CurrentDevice_NotifyCMDExcuted);
                InitParameter(newDevice);
            }
        }

        /// <summary>
        /// Receives command-completion notifications from the subscribed device and takes no action
        /// on them.
        /// </summary>
        private void CurrentDevice_NotifyCMDExcuted(object sender, DeviceCommand cmd, bool result)
        {

        }
        /// <summary>
        /// Chooses the overseas or domestic layout from isOverseas and loads only that layout's
        /// data. The helpers receive newDevice directly because _device is assigned only at the
        /// end.
        /// </summary>
        private void InitParameter(SeltedexDevice newDevice)
        {
            if (newDevice != null)
            {
                if (newDevice.isOverseas)
                {
                    Row_Sensitivity.Visibility = Visibility.Collapsed;
                    Group_Priority.Visibility = Visibility.Collapsed;
                    Row_CustomPlate.Visibility = Visibility.Collapsed;
                    Row_OutputOptions.Visibility = Visibility.Collapsed;

                    Row_ReplaceI1Handle.Visibility = Visibility.Visible;
                    Row_ReplaceO0Handle.Visibility = Visibility.Visible;
                    Row_selectRegionHandle.Visibility = Visibility.Visible;
                    Row_seletCountryHandle.Visibility = Visibility.Visible;
                    Row_LPRArabFilterHandle.Visibility = Visibility.Visible;
                    Row_TranslateArabic.Visibility = Visibility.Visible;

                    InitSelectRegion(newDevice);
                }
                else
                {
                    Row_Sensitivity.Visibility = Visibility.Visible;
                    Group_Priority.Visibility = Visibility.Visible;
                    // The custom plate row is collapsed in both layouts.
                    Row_CustomPlate.Visibility = Visibility.Collapsed;
                    Row_OutputOptions.Visibility = Visibility.Visible;

                    Row_ReplaceI1Handle.Visibility = Visibility.Collapsed;
                    Row_ReplaceO0Handle.Visibility = Visibility.Collapsed;
                    Row_selectRegionHandle.Visibility = Visibility.Collapsed;
                    Row_seletCountryHandle.Visibility = Visibility.Collapsed;
                    Row_LPRArabFilterHandle.Visibility = Visibility.Collapsed;
                    Row_TranslateArabic.Visibility = Visibility.Collapsed;

                    InitOutputOptions(newDevice);
                    InitPriorityState();
                }
            }

            // Assigned after the controls are filled, then one empty-name notification makes every
            // key binding read the new device.
            _device = newDevice;
            NotifyPropertyChanged(string.Empty);
        }

        // 初始化车牌输出选项，更新选择菜单并设置已选中值
        private void InitOutputOptions(SeltedexDevice newDevice)
        {
            // Without this filter key the tag menu is not filled and keeps whatever it held
            // before.
            ParameterKey keyLeach = newDevice?.Keys.FirstOrDefault(r => r.Path == "HvDsp//FilterRule//Leach");
            if (keyLeach != null)
            {
                // Each Value is the exact line stored in the filter parameter, while Name is only
                // localized display text; the list at 216 must use the same values in the same
                // order.
                var lstOutPlateType = new List<TagSelectControlModel>
                {
                    new TagSelectControlModel { Name = App.GetResourceText("蓝牌"), Value = "蓝*=1" },
                    new TagSelectControlModel { Name = App.GetResourceText("绿牌"), Value = "绿*=1" },
                    new TagSelectControlModel { Name = App.GetResourceText("黄牌"), Value = "黄*=1" },
                    new TagSelectControlModel { Name = App.GetResourceText("白牌"), Value = "白*=1" },
                    new TagSelectControlModel { Name = App.GetResourceText("黑牌"), Value = "黑*=1" }
                };

                TagOutPlateType.UpdateAddSelectMenu(lstOutPlateType);

                // 同步显示已选项
                string strkeyLeach = keyLeach.Value;
                InitPlateTags(strkeyLeach, lstOutPlateType);
            }
        }

        // 将接口返回的换行分隔过滤数据解析为已选中车牌类型
        private void InitPlateTags(string strkeyLeach, List<TagSelectControlModel> allPossibleCountries)
        {
            // Starts with every plate type selected and removes each one whose value appears as a
            // line of the parameter, so the parameter lists the excluded types. For example, a
            // value holding the green and black lines leaves the blue, yellow and white entries
            // selected. A null or empty value selects all five, and unknown lines are ignored.
            var finalList = allPossibleCountries.ToList();

            if (!string.IsNullOrEmpty(strkeyLeach))
            {
                // Accepts both CRLF and LF separators; trimming also drops stray spaces or
                // carriage returns before the exact match at 200.
                var apiItems = strkeyLeach.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in apiItems)
                {
                    string trimmedLine = line.Trim();
                    var existingInList = finalList.FirstOrDefault(r => r.Value == trimmedLine);

                    if (existingInList != null)
                    {
                        finalList.Remove(existingInList);
                    }
                }
            }

            TagOutPlateType.SetSelectedItems(finalList);
        }

        // 处理车牌输出选择变化并拼接返回换行格式字符串
        private void TagOutPlateType_TagSelectionChanged(object sender, TagSelectControl.TagChangedEventArgs e)
        {
            // Inverse of InitPlateTags: writes every unselected predefined value, in predefined
            // order, joined by CRLF. Selecting blue and green writes the yellow, white and black
            // lines. Selecting all five writes an empty string, and a null tag list counts as none
            // selected, so all five are written.
            var selectedList = e.SelectedTags ?? new List<TagSelectControlModel>();
            var predefinedValues = new List<string> { "蓝*=1", "绿*=1", "黄*=1", "白*=1", "黑*=1" };

            // 未选中的车牌类型
            var customItemsInOrder = predefinedValues
                .Where(val =>
                    !selectedList.Any(s => s.Value == val))
                .ToList();

            string pathValue = string.Join("\r\n", customItemsInOrder);

            // Looked up on _device at the time of the event; with no device or no key the
            // selection is not stored.
            ParameterKey keyLeach = _device?.Keys.FirstOrDefault(r => r.Path == "HvDsp//FilterRule//Leach");
            if (keyLeach != null)
                keyLeach.Value = pathValue;
        }

        // 根据接口返回的区域和国家填充下拉菜单及已选项
        private void InitSelectRegion(SeltedexDevice newDevice)
        {
            ParameterKey keyPriorCountry = newDevice?.Keys.FirstOrDefault(r => r.Path == "Tracker//ALG//PLATE//Recog//PriorCountry");

            // Called even when the PriorCountry key is missing; the rows are then hidden in the
            // else branch.
            var result = newDevice.GetOverseasSelectRegion();

            if (result.Success && keyPriorCountry != null)
            {
                // Stored before parsing so the region handler can rebuild the country menu from
                // the same text.
                this._strOverseasSelectRegion = result.Message;
                try
                {
                    // Expects an array of region objects, each with name, nameEN and a country
                    // array whose entries carry name and algName; any shape or parse error ends in
                    // the catch below.
                    var items = JArray.Parse(result.Message);
                    var strPriorCountry = keyPriorCountry.Value;
                    InitSelectRegionItem(items, strPriorCountry);
                }
                catch (Exception ex)
                {
                    // 区域数据无法解析时与读取失败一样隐藏两行，不留空的下拉框
                    Row_selectRegionHandle.Visibility = Visibility.Collapsed;
                    Row_seletCountryHandle.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                Row_selectRegionHandle.Visibility = Visibility.Collapsed;
                Row_seletCountryHandle.Visibility = Visibility.Collapsed;
            }
        }

        // 填充区域下拉框与国家多选列表并处理默认选中逻辑
        private void InitSelectRegionItem(JArray items, string strPriorCountry, int iselectedIndex = 0)
        {
            // PriorCountry holds algName values separated by '|'. The first loop fills the region
            // combo with one item per region and collects every selected country from all regions.
            // The second loop puts only the chosen region's countries into the menu, so selected
            // countries can come from other regions. With "A|B", where A first appears in region
            // 2, the chosen region is 2.
            var priorCountries = strPriorCountry
            .Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
            .ToHashSet();
            this.cbSelectRegionHandle.Items.Clear();
            var lstAllCountries = new List<TagSelectControlModel>();
            var lstSelectedCountries = new List<TagSelectControlModel>();
            int selectedRegionIndex = iselectedIndex;
            for (int i = 0; i < items.Count; i++)
            {
                // A non-object element throws here, which InitSelectRegion catches and answers by
                // hiding both rows.
                var item = (JObject)items[i];
                var name = item["name"]?.ToString();
                var nameEN = item["nameEN"]?.ToString();

                ComboBoxItem cbi = new ComboBoxItem
                {
                    Content = name,
                    Tag = i.ToString(),
                    Height = 26,
                    VerticalContentAlignment = VerticalAlignment.Center
                };
                this.cbSelectRegionHandle.Items.Add(cbi);

                var countries = item["country"] as JArray;
                if (countries != null)
                {
                    foreach (JObject country in countries)
                    {
                        var countryName = country["name"]?.ToString();
                        var countryAlgName = country["algName"]?.ToString();

                        if (priorCountries.Contains(countryAlgName))
                        {
                            // 第一个已选国家所在的区域为准（区域 0 也算）
                            if (selectedRegionIndex == 0 && lstSelectedCountries.Count == 0)
                                selectedRegionIndex = i;
                            lstSelectedCountries.Add(new TagSelectControlModel { Name = country["name"]?.ToString(), Value = country["algName"]?.ToString() });
                        }
                    }
                }
            }
            for (int i = 0; i < items.Count; i++)
            {
                var item = (JObject)items[i];
                var countries = item["country"] as JArray;
                if (countries != null)
                {
                    foreach (JObject country in countries)
                    {
                        var countryName = country["name"]?.ToString();
                        var countryAlgName = country["algName"]?.ToString();

                        // Only the chosen region contributes its countries to the menu.
                        if (selectedRegionIndex == i)
                        {
                            lstAllCountries.Add(new TagSelectControlModel { Name = country["name"]?.ToString(), Value = country["algName"]?.ToString() });
                        }
                    }
                }
            }

            if (this.cbSelectRegionHandle.Items.Count > 0)
            {
                // Points the combo at the region of the first selected country, or at
                // iselectedIndex when none matched.
                this.cbSelectRegionHandle.SelectedIndex = selectedRegionIndex;
            }
            // The menu is filled before the selection is applied so the selected tags have menu
            // entries to match.
            TagSeletCountry.UpdateAddSelectMenu(lstAllCountries);
            TagSeletCountry.SetSelectedItems(lstSelectedCountries);
        }

        // 区域下拉框变更时重新加载并刷新国家列表
        private void cbSelectRegionHandle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rebuilds only the country menu for the newly chosen region; selected countries and
            // PriorCountry are left unchanged.
            if (string.IsNullOrWhiteSpace(_strOverseasSelectRegion))
            {
                return;
            }

            int selectedIndex = this.cbSelectRegionHandle.SelectedIndex;
            if (selectedIndex < 0)
            {
                return;
            }

            var lstAllCountries = new List<TagSelectControlModel>();
            try
            {

                // On a parse error the list stays empty and is still applied at 371, which empties
                // the menu.
                var items = JArray.Parse(_strOverseasSelectRegion);
                for (int i = 0; i < items.Count; i++)
                {
                    var countries = (items[i] as JObject)["country"] as JArray;
                    if (countries != null)
                    {
                        foreach (JObject country in countries)
                        {
                            var countryName = country["name"]?.ToString();
                            var countryAlgName = country["algName"]?.ToString();

                            if (selectedIndex == i)
                            {
                                lstAllCountries.Add(new TagSelectControlModel { Name = country["name"]?.ToString(), Value = country["algName"]?.ToString() });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            TagSeletCountry.UpdateAddSelectMenu(lstAllCountries);
        }

        // 处理国家多选变更并拼接国家列表
        private void TagSeletCountry_TagSelectionChanged(object sender, TagSelectControl.TagChangedEventArgs e)
        {
            // An empty selection returns before writing, so PriorCountry keeps its previous value
            // rather than becoming empty.
            var selectedList = e.SelectedTags;
            if (selectedList == null || selectedList.Count == 0)
            {
                Console.WriteLine("当前没有选中的项");
                return;
            }

            // Produces the same '|' format that InitSelectRegionItem parses; selecting A and B
            // writes "A|B".
            string pathValue = string.Join("|", selectedList.Select(r=>r.Value));

            Console.WriteLine("拼接后的字符串: " + pathValue);

            // 更新设备参数
            ParameterKey keyPriorCountry = _device?.Keys.FirstOrDefault(r => r.Path == "Tracker//ALG//PLATE//Recog//PriorCountry");
            if (keyPriorCountry != null)
                keyPriorCountry.Value = pathValue;
        }

        // 初始化优先级下拉框的上次值缓存
        private void InitPriorityState()
        {
            // Records the combos' current values so the first user change has an old value to swap
            // with.
            _lastValues[0] = CmbPriority1.SelectedValue?.ToString();
            _lastValues[1] = CmbPriority2.SelectedValue?.ToString();
            _lastValues[2] = CmbPriority3.SelectedValue?.ToString();
        }

        // 优先级下拉变化时交换冲突值
        private void Priority_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedValue at 438 raises this handler again for another combo; the flag
            // makes that nested call return at once.
            if (_isInternalUpdating) return;

            // 强转
            if (!(sender is ComboBox changedCombo)) return;

            // 组件初始化
            if (CmbPriority1 == null || CmbPriority2 == null || CmbPriority3 == null) return;

            // 匹配对应组件位置
            int changedIndex = -1;
            // Maps the sender to its slot in _lastValues; any other sender is ignored.
            if (changedCombo == CmbPriority1) changedIndex = 0;
            else if (changedCombo == CmbPriority2) changedIndex = 1;
            else if (changedCombo == CmbPriority3) changedIndex = 2;

            if (changedIndex == -1) return;

            // 获取数据
            string newValue = changedCombo.SelectedValue?.ToString();
            string oldValue = _lastValues[changedIndex];

            // A cleared selection or the same value again needs no swap.
            if (string.IsNullOrEmpty(newValue) || newValue == oldValue) return;

            // 开启并锁定互斥锁
            _isInternalUpdating = true;
            try
            {
                // Swaps to keep the three values distinct. Example: P1=A, P2=B, P3=C, and the user
                // sets P1 to B; oldValue is A, so P2 becomes A, the cache becomes B, A, C, and the
                // loop stops at the first holder because distinct values leave at most one.
                var combos = new[] { CmbPriority1, CmbPriority2, CmbPriority3 };

                // 互斥
                for (int i = 0; i < 3; i++)
                {
                    if (i != changedIndex && combos[i].SelectedValue?.ToString() == newValue)
                    {
                        combos[i].SelectedValue = oldValue;
                        _lastValues[i] = oldValue;
                        break;
                    }
                }

                // 更新状态
                _lastValues[changedIndex] = newValue;
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Resetting in finally lets later user changes through even if a swap throws.
                _isInternalUpdating = false;
            }
        }
        #endregion
    }
}
