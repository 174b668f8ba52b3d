/*
 * Shows a small topmost toast with a message looked up in the application resources, then fades it
 * out. The static Show runs on the UI thread and keeps at most one window in _currentInstance: a
 * loaded window gets its text replaced, and any other window is closed and rebuilt. A
 * DispatcherTimer starts the close through CloseWithAnimation. A message that arrives during the
 * fade brings the window back, while messages more than 1.5 s after the window was created close
 * it instead of updating it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace DeviceConfigTool.UI.Dialogs
{
    public partial class ExecuteResultWindow: Window
    {
        // 全局唯一实例（静态引用 + 线程安全）
        private static ExecuteResultWindow _currentInstance;

        // ========== 批量类消息停留配置 ==========
        private DispatcherTimer _timer;          // 自动关闭定时器
        /// <summary>
        /// Set only in the constructor and never reset by UpdateContent, so the 1.5 s cap counts
        /// from when the window was created, not from the latest message.
        /// </summary>
        private DateTime _startTime;             // 首次弹出时间
        private const double MAX_STAY_SECONDS = 1.5; // 最大停留时间（1.5秒）
        private DateTime? _firstShowTime;
        /// <summary>
        /// Set when the hide storyboard starts and cleared by UpdateContent or the Completed
        /// handler; the handler closes the window only while this is still true.
        /// </summary>
        private bool _hiding;                    // 隐藏动画播放中
        // ====================================================

        private ExecuteResultWindow(string messageKey, bool isSuccess)
        {
            InitializeComponent();
             _startTime = DateTime.Now; // 记录开始时间

            // 安全获取国际化字典资源
            // 如果找不到字典，直接显示 key
            TxtMessage.Text = Application.Current?.TryFindResource(messageKey)?.ToString() ?? messageKey;

            // 初始化定时器
            _timer = new DispatcherTimer(DispatcherPriority.Send)
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            _timer.Tick += (s, e) =>
            {
                _timer.Stop();
                CloseWithAnimation();
            };

            // 播放显示动画
            Loaded += (s, e) =>
            {
                if (FindResource("ShowAnimation") is Storyboard showAnim)
                {
                    showAnim.Begin();
                }
                // The timer starts only after load, so the first 1 s stay is measured from when
                // the window appears.
                _timer.Start();
            };
        }
        public static void Show(string msgKey, bool isSuccess = true)
        {
            // Invoke runs the body synchronously on the UI thread, so the window and
            // _currentInstance are handled there whichever thread calls Show.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    // 如果已存在窗口，更新内容
                    if (_currentInstance != null)
                    {
                        // A loaded instance, including one that is mid-fade, is reused; an
                        // instance that is not loaded is closed and replaced.
                        if (_currentInstance.IsLoaded)
                        {
                            _currentInstance.UpdateContent(msgKey, isSuccess);
                            return;
                        }
                        else
                        {
                            _currentInstance.Close();
                            _currentInstance = null;
                        }
                    }

                    // 创建新窗口
                    _currentInstance = new ExecuteResultWindow(msgKey, isSuccess);

                    // 找不到活动窗口时回退到 MainWindow
                    var activeWindow = Application.Current.Windows.OfType<Window>()
                                        .FirstOrDefault(x => x.IsActive && x != _currentInstance);

                    // The active window is preferred as owner so that CenterOwner centres the
                    // toast over it; the new toast itself is excluded from the search.
                    _currentInstance.Owner = activeWindow ?? Application.Current.MainWindow;

                    _currentInstance.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    _currentInstance.Topmost = true;
                    _currentInstance.Show();
                }
                catch (Exception ex)
                {
                    _currentInstance = null;
                }
            });
        }

        /// <summary>
        /// 判断窗口是否已经加载并且可见
        /// </summary>
        private bool IsIsLoadedConfirmed()
        {
            return this.IsLoaded && this.IsVisible;
        }

        /// <summary>
        /// 更新已显示窗口的内容
        /// </summary>
        public void UpdateContent(string messageKey, bool isSuccess)
        {
            // ========== 批量消息超1.5秒直接关闭 ==========
            // 如果距离第一次弹出已经超过1.5秒，直接关闭，不再更新内容
            if ((DateTime.Now - _startTime).TotalSeconds > MAX_STAY_SECONDS)
            {
                // Example: the window is created at t=0 and updated at 0.4 s and 1.0 s; a message
                // at 1.6 s exceeds 1.5 s, so its text is never shown and the fade starts.
                CloseWithAnimation();
                return;
            }
            // ====================================================

            TxtMessage.Text = Application.Current?.TryFindResource(messageKey)?.ToString() ?? messageKey;
            // 隐藏动画播放中来了新消息：取消关闭，重新显示
            if (_hiding)
            {
                // Clearing the flag before replaying the show storyboard makes the pending
                // Completed handler return without closing.
                _hiding = false;
                (FindResource("ShowAnimation") as Storyboard)?.Begin();
            }

            // Each update restarts the countdown, so after the first message the window stays 0.7
            // s past the latest update instead of 1 s.
            _timer.Stop();
            // 重置定时器为 0.7 秒
            _timer.Interval = TimeSpan.FromSeconds(0.7);
            _timer.Start();
        }

        /// <summary>
        /// 带动画的关闭操作
        /// </summary>
        private void CloseWithAnimation()
        {
            _timer?.Stop();

            if (FindResource("HideAnimation") is Storyboard hideAnim)
            {
                // _currentInstance is cleared only when the animation finishes. A Show during the
                // 0.3 s fade still finds the loaded instance and updates it, which cancels the close.
                _hiding = true;
                hideAnim.Completed += (s, e) =>
                {
                    // 取消过的隐藏留下的处理者不再关闭；只关闭一次
                    if (!_hiding) return;
                    _hiding = false;
                    Close();
                    // Cleared after Close so that the next Show creates a new window rather than
                    // updating a closed one.
                    _currentInstance = null;
                };
                hideAnim.Begin();
            }
            else
            {
                Close();
                _currentInstance = null;
            }
        }
    }
}
