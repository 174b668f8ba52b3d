/*
 * Draws two draggable lane lines and a red trigger line on a canvas from percentage configs, and
 * converts their positions back into percentages. Configs arrive through the constructor or
 * SetLaneConfig and are drawn only once the canvas has a nonzero size; SizeChanged reapplies the
 * stored configs so the lines scale with the window. While a lane line is dragged, its endpoints
 * are read back into m_LaneConfig; while the trigger line is dragged, only its Y percentages are
 * kept. In both cases UpdateTriggerLine puts the trigger endpoints back onto the lane lines.
 * Releasing the mouse ends every drag and raises the bubbling LineChanged event.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace DeviceConfigTool.UI.Dialogs
{
    public partial class OverlayWindow : Window
    {
        /// <summary>
        /// These hold the last applied configs, in percent of the canvas size (0-100); the
        /// constructor replaces these initializers.
        /// </summary>
        private LaneConfig m_LaneConfig = new LaneConfig();
        private PercentageConfig m_PercentageConfig = new PercentageConfig();

        public static readonly RoutedEvent LineChangedEvent =
            EventManager.RegisterRoutedEvent("LineChanged", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(OverlayWindow));

        public event RoutedEventHandler LineChanged
        {
            add { AddHandler(LineChangedEvent, value); }
            remove { RemoveHandler(LineChangedEvent, value); }
        }

        public OverlayWindow(PercentageConfig PercentageConfig, LaneConfig config)
        {
            InitializeComponent();

            // 保存变量即可
            m_LaneConfig = config;
            // The passed objects are kept by reference, so the Y writes in OverlayWindow_MouseMove
            // also change the caller's PercentageConfig.
            m_PercentageConfig = PercentageConfig;
            // This is handled on the window in the preview phase, so a release anywhere over it
            // ends the drag; all three lines are stopped and LineChanged is raised once per
            // release.
            this.PreviewMouseLeftButtonUp += (s, e) =>
            {
                if (LaneLine1.IsDragging || LaneLine2.IsDragging || ExitLine.IsDragging)
                {
                    LaneLine1.ManualStop();
                    LaneLine2.ManualStop();
                    ExitLine.ManualStop();
                    NotifyLineChanged();
                }
            };
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// 鼠标移动事件
        /// </summary>
        private void OverlayWindow_MouseMove(object sender, MouseEventArgs e)
        {
            // 只有触发线拖动时，才反向更新配置
            if (ExitLine.IsDragging)
            {
                double canvasH = MainCanvas.ActualHeight;
                double canvasW = MainCanvas.ActualWidth;
                if (canvasH <= 0 || canvasW <= 0) return;

                // Pixels become percent here: CurrentStart.Y = 150 on a 300 px canvas gives LeftY
                // = 50. X is not stored, because UpdateTriggerLine derives it from the lane lines.
                m_PercentageConfig.LeftY = ExitLine.CurrentStart.Y / canvasH * 100;
                m_PercentageConfig.RightY = ExitLine.CurrentEnd.Y / canvasH * 100;

                UpdateTriggerLine(m_PercentageConfig, m_LaneConfig, canvasW, canvasH);
            }

            if (LaneLine1.IsDragging || LaneLine2.IsDragging)
            {
                // The lane config is rebuilt from the dragged line positions, and then the trigger
                // line is recomputed so its ends stay on the moved lanes.
                m_LaneConfig = GetLaneConfig();
                UpdateTriggerLine(m_PercentageConfig, m_LaneConfig, MainCanvas.ActualWidth, MainCanvas.ActualHeight);
            }
            if (ExitLine.IsDragging)
            {                
                m_PercentageConfig.LeftY = ExitLine.CurrentStart.Y / MainCanvas.ActualHeight * 100;
                m_PercentageConfig.RightY = ExitLine.CurrentEnd.Y / MainCanvas.ActualHeight * 100;
                
                UpdateTriggerLine(m_PercentageConfig, m_LaneConfig, MainCanvas.ActualWidth, MainCanvas.ActualHeight);
            }
        }

        private void NotifyLineChanged()
        {
            var args = new RoutedEventArgs(LineChangedEvent);
            RaiseEvent(args);
        }

        /// <summary>
        /// 更新传进来的车道线配置
        /// </summary>
        /// <param name="config"></param>
        public void SetLaneConfig(PercentageConfig PercentageConfig, LaneConfig config)
        {
            // Null configs are ignored and leave the current lines unchanged.
            if (PercentageConfig == null) { return; }
            if (config == null) {  return; }
            {
                Tag = config;
            }
            double w = MainCanvas.ActualWidth;
            double h = MainCanvas.ActualHeight;

            // Before layout the size is zero, so the call returns without storing the new configs;
            // the next SizeChanged then redraws from the configs stored earlier, and only Tag has
            // taken the new lane config.
            if (w <= 0 || h <= 0)
            {
                return;
            }
            m_PercentageConfig = PercentageConfig;
            m_LaneConfig = config;
            // 更新车道线
            UpdateLines(config, w, h);
            // 更新触发线
            UpdateTriggerLine(PercentageConfig, config, w, h);
        }

        /// <summary>
        /// 获取车道线的车道线配置
        /// </summary>
        public LaneConfig GetLaneConfig()
        {
            double w = MainCanvas.ActualWidth;
            double h = MainCanvas.ActualHeight;

            // With no layout the stored config is returned as is.
            if (w <= 0 || h <= 0)
            {
                return m_LaneConfig;
            }

            // Pixels become percent rounded to two decimals; for example, X = 192 on a 640 px
            // canvas gives 30.
            return new LaneConfig
            {
                LeftTopX = Math.Round(LaneLine1.CurrentStart.X / w * 100, 2),
                LeftTopY = Math.Round(LaneLine1.CurrentStart.Y / h * 100, 2),
                LeftBottomX = Math.Round(LaneLine1.CurrentEnd.X / w * 100, 2),
                LeftBottomY = Math.Round(LaneLine1.CurrentEnd.Y / h * 100, 2),
                RightTopX = Math.Round(LaneLine2.CurrentStart.X / w * 100, 2),
                RightTopY = Math.Round(LaneLine2.CurrentStart.Y / h * 100, 2),
                RightBottomX = Math.Round(LaneLine2.CurrentEnd.X / w * 100, 2),
                RightBottomY = Math.Round(LaneLine2.CurrentEnd.Y / h * 100, 2)
            };
        }

        /// <summary>
        /// 获取触发线百分比配置
        /// </summary>
        public PercentageConfig GetPercentageConfig()
        {
            double w = MainCanvas.ActualWidth;
            double h = MainCanvas.ActualHeight;

            if (w <= 0 || h <= 0)
            {
                return m_PercentageConfig;
            }

            return new PercentageConfig
            {
                LeftX = Math.Round(ExitLine.CurrentStart.X / w * 100, 2),
                LeftY = Math.Round(ExitLine.CurrentStart.Y / h * 100, 2),
                RightX = Math.Round(ExitLine.CurrentEnd.X / w * 100, 2),
                RightY = Math.Round(ExitLine.CurrentEnd.Y / h * 100, 2)
            };
        }

        /// <summary>
        /// 将触发线连线延长至全宽（1% 和 99%）
        /// </summary>
        public PercentageConfig GetExtendedBoundaryConfig()
        {
            var config = GetPercentageConfig();
            double x1 = config.LeftX;
            double y1 = config.LeftY;
            double x2 = config.RightX;
            double y2 = config.RightY;

            // A near-vertical trigger line has no usable slope, so the unextended config is
            // returned.
            if (Math.Abs(x2 - x1) < 0.001) return config;

            double slope = (y2 - y1) / (x2 - x1);

            // 延长至 1% 和 99%
            double minX = 1.0;
            double maxX = 99.0;

            // Example: (20,40) to (80,60) has slope 1/3, so Y at 1% is 40 + (1-20)/3 = 33.67 and Y
            // at 99% is 40 + 79/3 = 66.33.
            double yAtMin = y1 + (minX - x1) * slope;
            double yAtMax = y1 + (maxX - x1) * slope;

            // 简单约束，防止超出图片 0-100% 边界导致导出截断
            yAtMin = Math.Max(0, Math.Min(100, yAtMin));
            // Clamping changes only Y, so a clamped endpoint no longer lies on the original line.
            yAtMax = Math.Max(0, Math.Min(100, yAtMax));

            return new PercentageConfig
            {
                LeftX = minX,
                LeftY = Math.Round(yAtMin, 2),
                RightX = maxX,
                RightY = Math.Round(yAtMax, 2)
            };
        }

        /// <summary>
        /// 更新车道线位置
        /// </summary>
        private void UpdateLines(LaneConfig config, double w, double h)
        {
            double width = MainCanvas.ActualWidth;
            double height = MainCanvas.ActualHeight;

            if (w <= 0 || h <= 0)
            {
                return;
            }

            // Percent becomes pixels using the canvas's actual size; w and h only decide whether
            // the lines are drawn.
            Point p1 = new Point(config.LeftTopX * width / 100, config.LeftTopY * height / 100);
            Point p2 = new Point(config.LeftBottomX * width / 100, config.LeftBottomY * height / 100);
            Point p3 = new Point(config.RightTopX * width / 100, config.RightTopY * height / 100);
            Point p4 = new Point(config.RightBottomX * width / 100, config.RightBottomY * height / 100);

            // 更新车道线
            LaneLine1.ShowLaneText = true;
            LaneLine1.StartNumber = "1";
            LaneLine1.EndNumber = "2";
            LaneLine1.UpdateLine(p1, p2, true);

            //  更新车道线
            LaneLine2.ShowLaneText = true;
            LaneLine2.StartNumber = "3";
            LaneLine2.EndNumber = "4";
            LaneLine2.UpdateLine(p3, p4, true);

            // 初始化触发线，等于p2,p4,默认画的时候不显示文字
            ExitLine.ShowLaneText = false;
            ExitLine.StartNumber = "";
            ExitLine.EndNumber = "";
            ExitLine.LineColor = Brushes.Red;
            // The trigger line starts by joining the two lane bottoms; SetLaneConfig replaces it
            // right away through UpdateTriggerLine.
            ExitLine.UpdateLine(p2, p4, false);
        }

        /// <summary>
        /// 根据百分比更新触发线
        /// </summary>
        /// <param name="config">百分比</param>
        /// <param name="lane">车道线</param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        private void UpdateTriggerLine(PercentageConfig config, LaneConfig lane, double w, double h)
        {
            // 左侧点 X 按 LeftY 在左车道线上插值
            double leftX = lane.LeftTopX + (lane.LeftBottomX - lane.LeftTopX) * ((config.LeftY - lane.LeftTopY) / (lane.LeftBottomY - lane.LeftTopY));
            // 右侧点 X 按 RightY 在右车道线上插值
            double rightX = lane.RightTopX + (lane.RightBottomX - lane.RightTopX) * ((config.RightY - lane.RightTopY) / (lane.RightBottomY - lane.RightTopY));
            // 车道线两端 Y 相同（水平）时无法插值，取上端点 X
            if (double.IsNaN(leftX) || double.IsInfinity(leftX)) leftX = lane.LeftTopX;
            if (double.IsNaN(rightX) || double.IsInfinity(rightX)) rightX = lane.RightTopX;

            // 左侧线 Y 取 LeftY 百分比
            // 右侧线 Y 取 RightY 百分比
            Point p2 = new Point(leftX * w / 100, config.LeftY * h / 100);
            // Example with the default lanes and LeftY = RightY = 50: t = (50-20)/60 = 0.5, so
            // leftX = 30 - 10*0.5 = 25 and rightX = 75, and on an 800x600 canvas the line runs
            // from (200,300) to (600,300). The config's LeftX and RightX are ignored, and a Y
            // outside a lane's Y range extends that lane line past its ends.
            Point p4 = new Point(rightX * w / 100, config.RightY * h / 100);

            // 更新触发线
            ExitLine.LineColor = Brushes.Red;
            ExitLine.ShowLabelBorder = true;
            ExitLine.StartNumber = "";
            ExitLine.EndNumber = "";
            ExitLine.UpdateLine(p2, p4, false);
        }

        /// <summary>
        /// 窗口大小
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // e.NewSize is the window's new size, which sizes the debug rectangle and the centre
            // crosshair; the stored percentage configs are then reapplied so the lines scale to
            // the new canvas.
            double actualW = e.NewSize.Width;
            double actualH = e.NewSize.Height;

            DebugRect.Width = actualW;
            DebugRect.Height = actualH;

            CenterV.X1 = actualW / 2;
            CenterV.Y1 = 0;
            CenterV.X2 = actualW / 2;
            CenterV.Y2 = actualH;

            CenterH.X1 = 0;
            CenterH.Y1 = actualH / 2;
            CenterH.X2 = actualW;
            CenterH.Y2 = actualH / 2;

            // 重新应用车道线
            SetLaneConfig(m_PercentageConfig, this.m_LaneConfig);
        }
    }
}
