/*
 * Shows an image in a window owned by the main window, placed at the main window's screen position
 * and given its ActualWidth and ActualHeight, and closes it on a mouse press or Escape. The
 * constructor converts the owner's device-pixel position into WPF units with the owner's DPI
 * transform, then loads the image. If loading fails, the window closes itself once it has loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace DeviceConfigTool.UI.UIControl
{
    /// <summary>
    /// ShowResImage.xaml 的交互逻辑
    /// </summary>
    public partial class ShowResImage : Window
    {
        // 构造函数需要：图片路径 和 主窗口引用
        public ShowResImage(string imagePath, Window mainWindow)
        {
            InitializeComponent();

            // 1. 设置主从关系：这会让 ShowResImage 永远显示在 mainWindow 的上面
            this.Owner = mainWindow;

            // 2. 核心：取消系统自动布局，我们要手动控制位置
            this.WindowStartupLocation = WindowStartupLocation.Manual;

            // 3. 不显示任务栏图标，更像弹窗
            this.ShowInTaskbar = false;

            // 获取主窗口当前的物理坐标 (相对于整个屏幕的位置)
            // 这是解决多显示器/副屏弹出位置不准的关键
            var point = mainWindow.PointToScreen(new Point(0, 0));

            // 处理屏幕缩放比例 (DPI问题)，防止在 Windows 设置 150% 缩放时位置偏移
            var source = PresentationSource.FromVisual(mainWindow);
            // The 1.0 defaults apply when the owner has no presentation source yet, so the screen
            // coordinates pass through unchanged.
            double dpiX = 1.0, dpiY = 1.0;
            if (source != null && source.CompositionTarget != null)
            {
                dpiX = source.CompositionTarget.TransformToDevice.M11;
                dpiY = source.CompositionTarget.TransformToDevice.M22;
            }

            // 4. 精确设置位置和大小，使其与 mainWindow 的客户端区域完美重合
            this.Left = point.X / dpiX;
            this.Top = point.Y / dpiY;
            // ActualWidth and ActualHeight are already in device-independent units, so they are
            // not divided by the DPI factor.
            this.Width = mainWindow.ActualWidth;
            this.Height = mainWindow.ActualHeight;

            // 5. 加载图片
            LoadImage(imagePath);

            // 6. 确保窗口获得焦点，以便接收 ESC 键盘事件
            this.Focusable = true;
            // Focus is requested on Loaded because the window is not yet shown inside the
            // constructor.
            this.Loaded += (s, e) => this.Focus();
        }

        private void LoadImage(string path)
        {
            try
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                // 相对路径按当前目录补全，调用方的 File.Exists 也是这样判断的
                bitmap.UriSource = new Uri(System.IO.Path.GetFullPath(path), UriKind.Absolute);
                // OnLoad decodes the whole file during EndInit, so a bad path or bad data throws
                // inside this try.
                bitmap.CacheOption = BitmapCacheOption.OnLoad; // 立即加载
                bitmap.EndInit();
                ImgFull.Source = bitmap;
            }
            catch (Exception)
            {
                // 图片加载失败则在窗口显示后关闭；构造中关闭会使调用方随后的 Show 抛出异常
                this.Loaded += (s, e) => this.Close();
            }
        }

        // 点击关闭
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.Close();
            }
        }
    }
}
