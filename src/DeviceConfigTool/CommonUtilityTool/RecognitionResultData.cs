using System;
using System.Collections.Generic;

namespace DeviceConfigTool.CommonUtilityTool
{
    /// <summary>
    /// 图像类型名称映射
    /// </summary>
    public static class PicIDType
    {
        // 字典映射：数值 -> 名称
        public static Dictionary<uint, string> ValueNameD = new Dictionary<uint, string>
        {
            [0] = "第1张大图",
            [1] = "第2张大图",
            [2] = "第1张抓拍图",
            [3] = "第2张抓拍图",
            [4] = "第3张抓拍图",
            [5] = "车牌小图",
            [6] = "车牌二值图",
            [7] = "异常"
        };

       
    }


    /// <summary>
    /// 单条识别结果数据模型（用于结果列表与JSON存储）
    /// </summary>
    public class RecognitionResultData
    {
        /// <summary>车牌号码</summary>
        public string Plate { get; set; } = "无车牌";
        /// <summary>识别时间</summary>
        public string Time { get; set; } = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        /// <summary>设备ID</summary>
        public string DeviceID { get; set; } = "0";
        /// <summary>车牌颜色</summary>
        public int Color { get; set; }
        /// <summary>图片URL（如果有的话）</summary>
        public string ImageUrl { get; set; } = string.Empty;
        /// <summary>原始XML记录</summary>
        public string RawXml { get; set; } = string.Empty;
    }
}
