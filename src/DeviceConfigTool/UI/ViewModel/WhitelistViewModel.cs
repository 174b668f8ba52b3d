/*
 * Backs a whitelist screen with three observable collections: whitelist rows, control modes per
 * vehicle category, and temporary-plate display rows. The constructor fills all three with fixed
 * sample data. WhiteListResponse groups a list of entries with two counts.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DeviceConfigTool.UI.ViewModel
{
    public class WhitelistViewModel
    {
        public ObservableCollection<WhitelistEntry> WhitelistData { get; set; }
        public ObservableCollection<ControlModeItem> ControlModes { get; set; }
        public ObservableCollection<DisplayRowModel> DisplayRows { get; set; }

        /// <summary>
        /// The collections are created before LoadInitialData runs, because it adds to them. The
        /// class does not raise property-change events, so a collection added to later notifies the
        /// UI but a replaced one does not.
        /// </summary>
        public WhitelistViewModel()
        {
            WhitelistData = new ObservableCollection<WhitelistEntry>();
            ControlModes = new ObservableCollection<ControlModeItem>();
            DisplayRows = new ObservableCollection<DisplayRowModel>();

            LoadInitialData();
        }

        /// <summary>
        /// This is called only from the constructor, so every new instance starts with two entries,
        /// three modes and four rows.
        /// </summary>
        private void LoadInitialData()
        {
            // --- 表格 1: 白名单管理 (Index, endTime, pl) ---
            WhitelistData.Add(new WhitelistEntry { Index = 1, Plate = "桂A12345", EndTime = "2025-11-02 23:59:59", CarType = "月租车" });
            WhitelistData.Add(new WhitelistEntry { Index = 2, Plate = "粤B88888", EndTime = "2026-12-28 08:00:00", CarType = "白名单" });

            // --- 表格 2: 其他设置 (Mode) ---
            ControlModes.Add(new ControlModeItem { TypeName = "白名单", Mode = 2 });
            // Each Mode number is stored as given for its type name, and the list order does not
            // follow Mode order.
            ControlModes.Add(new ControlModeItem { TypeName = "黑名单", Mode = 0 });
            ControlModes.Add(new ControlModeItem { TypeName = "新能源", Mode = 1 });

            // --- 表格 3: 临牌 (Rows 1-4) ---
            DisplayRows.Add(new DisplayRowModel { RowName = "第1行", ShowTime = true });
            DisplayRows.Add(new DisplayRowModel { RowName = "第2行", ShowType = true });
            DisplayRows.Add(new DisplayRowModel { RowName = "第3行", ShowPlate = true });
            // Only this row sets two flags, and every flag left unset stays false.
            DisplayRows.Add(new DisplayRowModel { RowName = "第4行", ShowDays = true, ShowCustom = true });
        }
    }

    // --- 白名单响应模型 ---
    public class WhiteListResponse
    {
        /// <summary>
        /// The counts are separate values and are not derived from this list, which stays null
        /// unless it is assigned.
        /// </summary>
        public List<WhitelistEntry> WhiteList { get; set; }
        public int TotalCnt { get; set; }
        public int WhiteListCnt { get; set; }
    }

    // --- 白名单表格的一行 ---
    public class WhitelistEntry
    {
        /// <summary>
        /// Index is assigned explicitly, starting at 1 in the sample data, and is not tied to the
        /// row's position in the collection.
        /// </summary>
        public int Index { get; set; }
        public string Plate { get; set; }
        /// <summary>
        /// The end time is kept as text in year-month-day hour:minute:second form and is not parsed
        /// here.
        /// </summary>
        public string EndTime { get; set; }
        public string CarType { get; set; }
    }

    // --- 控制模式 ---
    public class ControlModeItem
    {
        public string TypeName { get; set; }
        public int Mode { get; set; }
    }

    // --- 临牌显示行 ---
    public class DisplayRowModel
    {
        public string RowName { get; set; }
        public bool ShowTime { get; set; }
        public bool ShowType { get; set; }
        public bool ShowPlate { get; set; }
        public bool ShowDays { get; set; }
        public bool ShowCustom { get; set; }
    }
}
