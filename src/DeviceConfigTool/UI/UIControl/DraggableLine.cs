/*
 * A draggable line segment drawn on a Canvas, with a handle at each end and an optional centre
 * label. Dragging a handle moves that endpoint, clamped to the parent's size. Dragging the label
 * shifts the whole line vertically. The handle or label captures the mouse on press, OnMouseMove
 * updates the geometry through UpdateLine, and release or lost capture ends the drag in StopDrag,
 * which raises OverlayWindow.LineChangedEvent. The logical endpoints are kept apart from the drawn
 * VisualLine, which UpdateLine can extend down to the parent's bottom edge.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DeviceConfigTool.UI.UIControl
{
    public partial class DraggableLine : UserControl
    {
        /// <summary>
        /// Logical endpoints as last passed to UpdateLine. VisualLine's end may differ when
        /// extension is on.
        /// </summary>
        private Point _logicalStart;
        private Point _logicalEnd;
        /// <summary>
        /// Remembered so that handle drags keep the extension mode set by the last UpdateLine call.
        /// </summary>
        private bool _extendEnabled;

        private bool _isDraggingStart = false;
        private bool _isDraggingEnd = false;
        private bool _isDraggingCenter = false;
        /// <summary>
        /// Used only by label drags, to turn each move into a vertical delta.
        /// </summary>
        private Point _lastMousePosition;

        public bool IsDragging => _isDraggingStart || _isDraggingEnd || _isDraggingCenter;
        public bool IsDraggingStart => _isDraggingStart;
        public bool IsDraggingEnd => _isDraggingEnd;
        public Point CurrentStart => _logicalStart;
        public Point CurrentEnd => _logicalEnd;

        public string CenterLabel
        {
            get => TxtLabel.Text;
            // A null or empty label hides its border; any text shows it.
            set 
            { 
                TxtLabel.Text = value;
                LabelBorder.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public bool ShowLabelBorder
        {
            get => LabelBorder.Visibility == Visibility.Visible;
            set => LabelBorder.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The getter reads only the start handle's fill; the setter paints both handles.
        /// </summary>
        public Brush HandleColor
        {
            get => StartHandle.Fill;
            set => StartHandle.Fill = EndHandle.Fill = value;
        }

        /// <summary>
        /// 起点控制柄颜色
        /// </summary>
        public Brush StartColor
        {
            get => StartHandle.Fill;
            set => StartHandle.Fill = value;
        }

        /// <summary>
        /// 终点控制柄颜色
        /// </summary>
        public Brush EndColor
        {
            get => EndHandle.Fill;
            set => EndHandle.Fill = value;
        }

        public string StartNumber
        {
            get => TxtStart.Text;
            set => TxtStart.Text = value;
        }

        public string EndNumber
        {
            get => TxtEnd.Text;
            set => TxtEnd.Text = value;
        }

        public bool ShowLaneText
        {
            get => LaneLabelBorder.Visibility == Visibility.Visible;
            set => LaneLabelBorder.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public static readonly DependencyProperty LineColorProperty =
            DependencyProperty.Register("LineColor", typeof(Brush), typeof(DraggableLine), 
                new PropertyMetadata(Brushes.Yellow, OnLineColorChanged));

        public Brush LineColor
        {
            get => (Brush)GetValue(LineColorProperty);
            set => SetValue(LineColorProperty, value);
        }

        /// <summary>
        /// Keeps VisualLine's stroke in step with the dependency property, including values set
        /// through bindings or styles.
        /// </summary>
        private static void OnLineColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DraggableLine)d).VisualLine.Stroke = (Brush)e.NewValue;
        }

        public DraggableLine()
        {
            InitializeComponent();

            // 事件绑定
            StartHandleGrid.MouseLeftButtonDown += (s, e) => StartDrag_Start(e);
            EndHandleGrid.MouseLeftButtonDown += (s, e) => StartDrag_End(e);
            
            this.MouseMove += OnMouseMove;
            // Mouse-up and lost capture both end a drag and raise the change event, only while a
            // drag is in progress.
            this.MouseLeftButtonUp += (s, e) => StopDrag();
            
            // 双重保险：如果鼠标捕获丢失（比如按了下方的按钮），强制结束拖拽
            this.LostMouseCapture += (s, e) => StopDrag();
            
            // Pressing the label starts a vertical whole-line drag. Handled stops the press from
            // reaching the handle or parent handlers.
            LabelBorder.MouseLeftButtonDown += (s, e) => {
                _isDraggingCenter = true;
                _lastMousePosition = e.GetPosition(this);
                LabelBorder.CaptureMouse();
                e.Handled = true;
            };
        }

        /// <summary>
        /// Places the line with extension off.
        /// </summary>
        public void InitializePoints(Point start, Point end)
        {
            UpdateLine(start, end);
        }

        private void StartDrag_Start(MouseButtonEventArgs e) 
        { 
            _isDraggingStart = true; 
            // Capture sends all later moves and the release to the handle even outside it. These
            // events bubble to this control's MouseMove and MouseLeftButtonUp handlers.
            StartHandleGrid.CaptureMouse(); 
            e.Handled = true; 
        }

        private void StartDrag_End(MouseButtonEventArgs e) 
        { 
            _isDraggingEnd = true; 
            EndHandleGrid.CaptureMouse(); 
            e.Handled = true; 
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDraggingStart && !_isDraggingEnd && !_isDraggingCenter) return;

            var parent = VisualTreeHelper.GetParent(this) as FrameworkElement;
            // The parent's size is the drag boundary. A parent that is not a FrameworkElement
            // gives 0, which turns clamping off.
            double w = parent?.ActualWidth ?? 0;
            double h = parent?.ActualHeight ?? 0;
            Point mouse = e.GetPosition(this);

            // Only Y changes, and each end is clamped to [0, h] on its own. Example: h 300, Y1
            // 290, Y2 200, delta +20 gives Y1 300 and Y2 220. The drawn coordinates become the new
            // logical points, with extension off.
            if (_isDraggingCenter)
            {
                double deltaY = mouse.Y - _lastMousePosition.Y;
                double newY1 = VisualLine.Y1 + deltaY;
                double newY2 = VisualLine.Y2 + deltaY;
                
                if (h > 0)
                {
                    if (newY1 < 0) newY1 = 0; if (newY1 > h) newY1 = h;
                    if (newY2 < 0) newY2 = 0; if (newY2 > h) newY2 = h;
                }
                UpdateLine(new Point(VisualLine.X1, newY1), new Point(VisualLine.X2, newY2));
                _lastMousePosition = mouse;
                return;
            }

            double clampedX = mouse.X;
            double clampedY = mouse.Y;
            // Handle drags are clamped only when both dimensions are known. Example: in a 640x480
            // parent, a mouse at (700, -5) gives (640, 0).
            if (w > 0 && h > 0)
            {
                clampedX = Math.Max(0, Math.Min(mouse.X, w));
                clampedY = Math.Max(0, Math.Min(mouse.Y, h));
            }

            UpdateDrag(new Point(clampedX, clampedY));
        }

        private void UpdateDrag(Point newPos)
        {
            // The endpoint not being dragged stays at its logical position.
            if (_isDraggingStart) UpdateLine(newPos, _logicalEnd, _extendEnabled);
            else if (_isDraggingEnd) UpdateLine(_logicalStart, newPos, _extendEnabled);
        }

        /// <summary>
        /// 外部手动结束拖拽
        /// </summary>
        public void ManualStop()
        {
            // Like mouse release, this raises the change event only while a drag is active.
            if (_isDraggingStart || _isDraggingEnd || _isDraggingCenter) StopDrag();
        }

        private void StopDrag()
        {
            // Flags are cleared before capture is released, because the release raises
            // LostMouseCapture, which calls this method again; that call returns here, so the
            // change event is raised once per drag.
            if (!IsDragging) return;
            _isDraggingStart = false;
            _isDraggingEnd = false;
            _isDraggingCenter = false;
            
            // Only one element holds capture per drag, but each is checked, since a drag may start
            // from a handle or from the label.
            if (StartHandleGrid.IsMouseCaptured) StartHandleGrid.ReleaseMouseCapture();
            if (EndHandleGrid.IsMouseCaptured) EndHandleGrid.ReleaseMouseCapture();
            if (LabelBorder.IsMouseCaptured) LabelBorder.ReleaseMouseCapture();
            
            // 发出“拖拽最终结束”信号
            var routedEvent = new RoutedEventArgs(DeviceConfigTool.UI.Dialogs.OverlayWindow.LineChangedEvent);
            // Raised on this control, but using the event registered by OverlayWindow, so that
            // window's handlers for it are reached.
            this.RaiseEvent(routedEvent);
        }

        /// <summary>
        /// Stores the logical points, centres the 16px handle grids on them, draws VisualLine, and
        /// repositions the label.
        /// </summary>
        public void UpdateLine(Point start, Point end, bool extendToBottom = false)
        {
            _extendEnabled = extendToBottom;
            _logicalStart = start;
            _logicalEnd = end;

            double gridHalf = 8.0; // 控制总共为16px
            
            Canvas.SetLeft(StartHandleGrid, start.X - gridHalf); 
            Canvas.SetTop(StartHandleGrid, start.Y - gridHalf);
            Canvas.SetLeft(EndHandleGrid, end.X - gridHalf); 
            Canvas.SetTop(EndHandleGrid, end.Y - gridHalf);

            double drawEndX = end.X, drawEndY = end.Y;
            // Extends only when the end lies more than 5 units below the start, which avoids a
            // near-zero divisor. The line is extrapolated to the parent's bottom. Example: start
            // (100,0), end (150,100), parent height 400: drawEndX = 100 + 400*50/100 = 300,
            // drawEndY = 400.
            if (extendToBottom && (end.Y - start.Y) > 5)
            {
                var parent = VisualTreeHelper.GetParent(this) as FrameworkElement;
                double currentH = parent?.ActualHeight ?? 0;
                
                if (currentH > 0)
                {
                    drawEndY = currentH;
                    drawEndX = start.X + (currentH - start.Y) * (end.X - start.X) / (end.Y - start.Y);
                }
            }

            VisualLine.X1 = start.X; VisualLine.Y1 = start.Y;
            VisualLine.X2 = drawEndX; VisualLine.Y2 = drawEndY;

            UpdateLabels(start, end);
        }

        private void UpdateLabels(Point start, Point end)
        {
            // The label is centred on the drawn line's midpoint, not the logical one.
            if (LabelBorder.Visibility == Visibility.Visible)
            {
                // Forces a layout pass so ActualWidth and ActualHeight reflect the current label
                // text before the label is centred.
                LabelBorder.UpdateLayout();
                double cx = (VisualLine.X1 + VisualLine.X2) / 2;
                double cy = (VisualLine.Y1 + VisualLine.Y2) / 2;
                Canvas.SetLeft(LabelBorder, cx - LabelBorder.ActualWidth / 2);
                Canvas.SetTop(LabelBorder, cy - LabelBorder.ActualHeight / 2);
            }
        }
    }
}
