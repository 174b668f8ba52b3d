/*
 * Holds one plate recognition result for display. The PlateName setter rewrites any plate
 * containing Arabic-script characters so each character shows separately in left-to-right order,
 * and stores other values unchanged.
 */
using System;
using System.Linq;

namespace DeviceConfigTool.UI.ViewModel
{
    public class PlateResultModel
    {
        public DateTime AddDate { get; set; }
        
        private string _plateName;
        public string PlateName
        {
            get => _plateName;
            set
            {
                // 检测是否为阿拉伯语
                if (string.IsNullOrEmpty(value)) 
                {
                    // Null or empty input is stored as is, without scanning for Arabic characters.
                    _plateName = value;
                    return;
                }

                // Any single character in the Arabic block U+0600–U+06FF makes the whole plate
                // take the rewrite path.
                bool isArabic = value.Any(c => c >= 0x0600 && c <= 0x06FF);

                if (isArabic)
                {
                    // 插入左到右标记 (LRM, U+200E) 强制每个字符独立并从左向右顺序显示
                    string cleaned = new string(value.Where(c => (c >= 0x0600 && c <= 0x06FF) || char.IsLetterOrDigit(c)).ToArray());
                    // Spaces and punctuation are dropped and an LRM follows every kept character,
                    // so "ب 12" becomes "ب", LRM, "1", LRM, "2", LRM.
                    _plateName = string.Join("\u200E", cleaned.ToCharArray()) + "\u200E";
                }
                else
                {
                    _plateName = value;
                }
            }
        }
        public string PlateColor { get; set; }
        public string AllowDenyLists { get; set; }
        public string TriggerMethod { get; set; } // 触发方式：视频/线圈
        public string AlertMessage { get; set; }  // 报警信息
        public string ImagePath { get; set; }     // 图片路径
    }
}
