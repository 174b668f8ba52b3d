/*
 * Plain percentage holders for the overlay's two lane lines and its trigger line.
 */
namespace DeviceConfigTool.UI.Dialogs
{
    /// <summary>
    /// 车道线配置（百分比）
    /// </summary>
    public class LaneConfig
    {
        /// <summary>
        /// The defaults form a trapezoid: the lanes start at 30% and 70% across at 20% height and
        /// widen to 20% and 80% across at 80% height.
        /// </summary>
        public double LeftTopX { get; set; } = 30;
        public double LeftTopY { get; set; } = 20;
        public double LeftBottomX { get; set; } = 20;
        public double LeftBottomY { get; set; } = 80;
        public double RightTopX { get; set; } = 70;
        public double RightTopY { get; set; } = 20;
        public double RightBottomX { get; set; } = 80;
        public double RightBottomY { get; set; } = 80;
    }

    /// <summary>
    /// 触发线配置（百分比）
    /// </summary>
    public class PercentageConfig
    {
        public double LeftX { get; set; }
        /// <summary>
        /// By default the trigger line runs straight across the full width at half height.
        /// </summary>
        public double LeftY { get; set; } = 50;
        public double RightX { get; set; } = 100;
        public double RightY { get; set; } = 50;
    }
}
