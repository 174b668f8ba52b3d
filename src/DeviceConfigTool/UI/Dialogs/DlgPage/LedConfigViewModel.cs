/*
 * Backs the LED display settings dialog: it holds the list of IdleItem entries, the fixed option
 * lists the entry combo boxes draw from, and a lookup of device parameters by path. LoadFromJson
 * rebuilds Items from a JSON object whose "data" node maps index strings to entry objects.
 * GetConfigJson writes Items back into the same shape, so a load followed by a save keeps the
 * fields the two methods share. Colors travel as R/G/B values; they are folded into the three
 * color tags on load and expanded back on save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Seltedex.SmartDevice;
using Newtonsoft.Json;               // NuGet 安装: Newtonsoft.Json
using Newtonsoft.Json.Linq;          // NuGet 安装: Newtonsoft.Json
using System.Collections.ObjectModel;

namespace DeviceConfigTool.UI.Dialogs.DlgPage
{
    public class LedConfigViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// GetKey reads this field, so it must be set before LEDColorScheme is read; while it is
        /// null the lookup yields null.
        /// </summary>
        public SeltedexDevice _CurrentDevice;

        // 1. 屏幕颜色方案
        public ParameterKey LEDColorScheme => GetKey("LedDisPlayColorMode");

        // --- 辅助方法：按 Path 查找单个 Key ---
        private ParameterKey GetKey(string subPath)
        {
            // Keys must match this exact path string; e.g. "LedDisPlayColorMode" is looked up as
            // "DisPlay//LEDDisPlay//LedDisPlayColorMode", and no match gives null.
            string fullPath = "DisPlay//LEDDisPlay//" + subPath;

            // 使用 LINQ FirstOrDefault 直接查找
            // d?.Keys 防止 d 为 null
            return _CurrentDevice?.Keys.FirstOrDefault(r => r.Path == fullPath);
        }


        /// <summary>
        /// 样式页面的list项
        /// </summary>
        public ObservableCollection<IdleItem> Items { get; set; }

        /// <summary>
        /// 字体样式页面的字体下拉框
        /// </summary>
        public ObservableCollection<LedSelectModel> FontOptions { get; }

        /// <summary>
        /// 字体样式页面的颜色下拉框
        /// </summary>
        public ObservableCollection<LedSelectModel> ColorOptions { get; }


        /// <summary>
        /// 字体样式页面的显示方式下拉框
        /// </summary>
        public ObservableCollection<LedSelectModel> DisplayOptions { get; }

        // 封装一个简单的选项模型
        public class LedSelectModel
        {
            /// <summary>
            /// Name doubles as a resource key for DisplayName; Tag is the value stored in an
            /// IdleItem's matching string property.
            /// </summary>
            public string Name { get; set; }
            public string Tag { get; set; }

            /// <summary>
            /// Looks Name up in the application resources and falls back to Name itself when no
            /// resource is found.
            /// </summary>
            public string DisplayName => System.Windows.Application.Current.TryFindResource(Name)?.ToString() ?? Name;
        }

        public LedConfigViewModel()
        {
            // 初始化字体选项
            FontOptions = new ObservableCollection<LedSelectModel>
            {
                new LedSelectModel {   Name = "数字6x16",   Tag= "0" },
                new LedSelectModel {   Name = "字符6x8",   Tag= "1" },
                new LedSelectModel {   Name = "汉字16x32",   Tag= "2" },
                new LedSelectModel {   Name = "汉字16x16",   Tag= "3" },
                new LedSelectModel {   Name = "汉字24x24",   Tag= "4" },
                new LedSelectModel {   Name = "汉字32x32",   Tag= "5" },
                new LedSelectModel {   Name = "汉字48x48",   Tag= "6" },
                new LedSelectModel {   Name = "汉字64x64",   Tag= "7" },
                new LedSelectModel {   Name = "数字16x16",   Tag= "8" },
                new LedSelectModel {   Name = "数字8x16",   Tag= "9" },
                new LedSelectModel {   Name = "数字16x32",   Tag= "10" },
                new LedSelectModel {   Name = "数字32x64",   Tag= "11" }
            };

            // 初始化颜色选项
            ColorOptions = new ObservableCollection<LedSelectModel>
            {
                new LedSelectModel { Name = "红色", Tag = "0" },
                new LedSelectModel { Name = "绿色", Tag = "1" },
                new LedSelectModel { Name = "黄色", Tag = "2" }
            };

            // 初始化显示方式
            DisplayOptions = new ObservableCollection<LedSelectModel>
            {
                new LedSelectModel { Name = "静态显示", Tag = "0" },
                new LedSelectModel { Name = "从右向左移动", Tag = "1" },
                new LedSelectModel { Name = "从左向右移动", Tag = "2" },
                new LedSelectModel { Name = "从下向上移动", Tag = "3" },
                new LedSelectModel { Name = "从上向下移动", Tag = "4" },
                new LedSelectModel { Name = "向下拉窗", Tag = "5" },
                new LedSelectModel { Name = "向上拉窗", Tag = "6" },
                new LedSelectModel { Name = "向左拉窗", Tag = "7" },
                new LedSelectModel { Name = "向右拉窗", Tag = "8" },
                new LedSelectModel { Name = "逐字显示", Tag = "9" },
                new LedSelectModel { Name = "连续左移", Tag = "10" }
            };

            // Items starts empty; LoadFromJson fills it.
            Items = new ObservableCollection<IdleItem>();
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public void LoadFromJson(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString)) return;

            try
            {

                // Any failure inside the block, such as malformed JSON, a non-numeric key or a
                // value that cannot be cast, jumps to the catch.
                JObject root = JObject.Parse(jsonString);
                JObject dataNode = (JObject)root["data"];

                // Null or empty input, or a document without a "data" node, returns before Clear,
                // so the current entries stay as they were.
                if (dataNode == null) return;
                // Clearing before the loop means the list is replaced, not merged, and entries
                // appear in the order of the properties under "data".
                Items.Clear();
                // 遍历 "1", "2", "3" 等 Key
                foreach (JProperty prop in dataNode.Properties())
                {
                    // This name becomes Index through int.Parse, so keys must be integer strings
                    // such as "1".
                    string index = prop.Name;
                    // Each value must be an object. font_index and display_mode may be absent,
                    // which gives a null tag that GetConfigJson later writes as 0, while the other
                    // fields are cast directly.
                    JObject itemData = (JObject)prop.Value;

                    // 特殊处理颜色 (存的是 R:255, G:255)
                    // 解析 color 节点
                    JToken colorObj = itemData["color"];
                    // 默认值处理
                    string colorTag = "0";
                    // Only R and G are read, never B: R 255 with G 255 maps to tag "2", G 255
                    // alone to "1", R 255 alone to "0", and any other pair keeps the default "0".
                    int r = (int)colorObj["R"];
                    int g = (int)colorObj["G"];

                    if (g == 255 && r == 255) colorTag = "2";       // 黄
                    else if (g == 255) colorTag = "1";           // 绿
                    else if (r == 255) colorTag = "0";           // 红


                    // 映射回 ViewModel
                    IdleItem item = new IdleItem
                    {
                        Index = int.Parse(index),
                        IsEnabled = (int)itemData["enable"] == 1,
                        TextContent = (string)itemData["text"],

                        // 直接对应 Combo 的 Tag
                        FontTag = itemData["font_index"]?.ToString(),      // int转string匹配 Tag
                        ColorTag = colorTag,                          // 已解析
                        DisplayModeTag = itemData["display_mode"]?.ToString(),

                        StayTime = (int)itemData["duration"],

                        ShowCount = (int)itemData["repeat_count"],
                        Speed = (int)itemData["speed"],
                    };
                    Items.Add(item);
                }

            }
            catch (Exception)
            {
                // 数据不完整：告诉用户读取失败，列表只含出错前的项
                ExecuteResultWindow.Show("执行失败", false);
            }
        }


        /// <summary>
        /// 核心：底层参数 -> JSON 数据
        /// </summary>
        /// <returns></returns>
        public string GetConfigJson()
        {
            // 构建标准 JSON 结构

            JObject root = new JObject();
            // 1. 使用 JObject 作为 data 容器，而不是 List
            JObject dataNode = new JObject();

            // 遍历所有配置项
            foreach (var item in Items)
            {
                // 1. 准备颜色对象 (格式: B, G, R)
                JObject colorObj = new JObject
                {
                    { "B", 0 },
                    { "G", 0 },
                    { "R", 0 }
                };

                // 根据选择设置为 255 (纯色模式)
                switch (item.ColorTag)
                {
                    // An unmatched tag leaves all three channels at 0, which LoadFromJson reads
                    // back as tag "0".
                    case "0": // 红
                        colorObj["R"] = 255;
                        break;
                    case "1": // 绿
                        colorObj["G"] = 255;
                        break;
                    // Yellow is written as full red plus full green, the same pair LoadFromJson
                    // checks first.
                    case "2": // 黄
                        colorObj["R"] = 255;
                        colorObj["G"] = 255;
                        break;
                }

                // 2. 构建单个项目的 JSON 对象
                // 结构: { "1": { ...params... } }

                JObject itemData = new JObject
                {
                    { "color", colorObj },
                    { "display_mode", SafeParseInt(item.DisplayModeTag) },
                    { "duration", item.StayTime },
                    { "enable", item.IsEnabled ? 1 : 0 },
                    { "font_index", SafeParseInt(item.FontTag) },
                    { "repeat_count", item.ShowCount },
                    { "speed", item.Speed },
                    { "text", item.TextContent ?? "" }
                };

                // 将这个屏幕的数据加入 data
                // Key 是 Index 的字符串形式 ("1", "2")
                dataNode.Add(item.Index.ToString(), itemData);
            }


            // Each entry sits under its Index as a string key, and two items with the same Index
            // make JObject.Add throw. An empty Items list still yields an empty "data" object.
            root.Add("data", dataNode);

            // 3. 序列化返回
            return root.ToString();
        }


        // 辅助：安全转 int，防止 Tag 为 null 崩溃
        private int SafeParseInt(string tag)
        {
            // A null or non-numeric tag gives 0 instead of throwing; e.g. a null FontTag left by
            // LoadFromJson is saved as font_index 0.
            if (int.TryParse(tag, out int val)) return val;
            return 0;
        }

    }
}
