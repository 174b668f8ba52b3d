/*
 * Holds application-wide state: the device manager, the current device and the interface language.
 * Startup registers code-page encodings, loads the dictionary for the default language and creates
 * the manager. Each command the manager reports hooks any device not yet seen, so its Status
 * changes are re-raised, and a successful manual add makes that device current. Language
 * dictionaries are swapped in the WPF resources and copied to a plain string table for
 * GetResourceText. Devices are disposed on exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using Seltedex.SmartDevice;

namespace DeviceConfigTool
{
    /// <summary>
    /// 程序入口：当前设备、设备管理、界面语言
    /// </summary>
    public partial class App : Application
    {
        public delegate void CurrentDeviceChangedPtr(SeltedexDevice oldDevice, SeltedexDevice newDevice);
        public delegate void DeviceStatusChangedPtr(SeltedexDevice device);
        public delegate void CurrentLanguageChangedPtr(LanguageType type);

        /// <summary>
        /// 当前设备改变（每次设置都触发，在界面线程上）
        /// </summary>
        public event CurrentDeviceChangedPtr CurrentDeviceChanged;
        /// <summary>
        /// 任一已添加设备的状态改变（在设备的工作线程上）
        /// </summary>
        public event DeviceStatusChangedPtr DeviceStatusChanged;
        /// <summary>
        /// 语言字典切换之后
        /// </summary>
        public event CurrentLanguageChangedPtr CurrentLanguageChanged;

        public DeviceManage m_Manager { get; private set; }

        public static LanguageType CurrentLanguage { get; private set; } = LanguageType.CN;

        /// <summary>
        /// These are parallel arrays: a language's name and resource file share an index, and that
        /// index is cast to LanguageType. Example: "English" maps to index 1 and
        /// "Language/en-US.xaml".
        /// </summary>
        private static readonly string[] LanguageNames = { "中文", "English" };
        private static readonly string[] LanguageFiles = { "Language/zh-CN.xaml", "Language/en-US.xaml" };
        /// <summary>
        /// ChangeLanguage replaces this table as a whole rather than editing it, so readers on
        /// other threads see either the old table or the new one.
        /// </summary>
        private static Dictionary<string, string> m_LanguageTexts = new Dictionary<string, string>();

        /// <summary>
        /// Holds the devices already given a PropertyChanged handler, so a device reported again by
        /// later commands is not hooked twice.
        /// </summary>
        private readonly HashSet<SeltedexDevice> m_HookedDevices = new HashSet<SeltedexDevice>();
        private SeltedexDevice m_currentDeviceValue;

        public SeltedexDevice m_currentDevice
        {
            get { return m_currentDeviceValue; }
            set
            {
                SeltedexDevice oldDevice = m_currentDeviceValue;
                m_currentDeviceValue = value;
                // oldDevice is captured before the assignment. The event fires even when the same
                // device is assigned again.
                Action notify = () => CurrentDeviceChanged?.Invoke(oldDevice, value);
                if (Dispatcher.CheckAccess())
                {
                    notify();
                }
                else
                {
                    // Off the UI thread the event is queued, so the property already holds the new
                    // value before handlers run.
                    Dispatcher.BeginInvoke(notify);
                }
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Makes GB2312 available to Encoding.GetEncoding, which CharsetUtil depends on; this
            // must run before any such decoding.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            ChangeLanguage(LanguageNames[(int)CurrentLanguage]);
            m_Manager = new DeviceManage();
            m_Manager.NotifyCMDExcuted += Manager_NotifyCMDExcuted;
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The loop iterates over a copy, so it does not walk the manager's live collection
            // while devices are disposed.
            foreach (SeltedexDevice device in m_Manager.Devices.ToList())
            {
                device.Dispose();
            }
            base.OnExit(e);
        }

        /// <summary>
        /// 新添加的设备：状态改变转发到 DeviceStatusChanged；手动添加的设备成为当前设备
        /// </summary>
        private void Manager_NotifyCMDExcuted(DeviceCommand cmd, bool result)
        {
            foreach (SeltedexDevice device in m_Manager.Devices.ToList())
            {
                // The lock keeps concurrent notifications from racing on the hooked set.
                lock (m_HookedDevices)
                {
                    if (m_HookedDevices.Add(device))
                    {
                        device.PropertyChanged += Device_PropertyChanged;
                    }
                }
            }
            if (cmd.CommandKey == "AddIPManually" && result)
            {
                // The command's parameter is matched against each device's IP as a string. With no
                // match, the current device stays unchanged.
                SeltedexDevice device = m_Manager.Devices.FirstOrDefault(r => r.IP == cmd.Parameters as string);
                if (device != null)
                {
                    m_currentDevice = device;
                }
            }
        }

        private void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Status")
            {
                DeviceStatusChanged?.Invoke((SeltedexDevice)sender);
            }
        }

        /// <summary>
        /// 切换界面语言：language 为语言名（设置对话框中的选项文字）
        /// </summary>
        public static void ChangeLanguage(string language)
        {
            // An unknown name returns early, leaving the resources, CurrentLanguage and the event
            // untouched.
            int index = Array.IndexOf(LanguageNames, language);
            if (index < 0)
            {
                return;
            }
            ResourceDictionary dict = new ResourceDictionary { Source = new Uri(LanguageFiles[index], UriKind.Relative) };
            Dictionary<string, string> texts = new Dictionary<string, string>();
            foreach (DictionaryEntry entry in dict)
            {
                // Non-string values are stored as null, which GetResourceText treats as missing.
                texts[entry.Key.ToString()] = entry.Value as string;
            }
            var merged = Current.Resources.MergedDictionaries;
            // Every earlier dictionary loaded from a Language/ path is removed first, so only the
            // new one supplies these keys.
            foreach (ResourceDictionary old in merged.Where(r => r.Source != null && r.Source.OriginalString.StartsWith("Language/")).ToList())
            {
                merged.Remove(old);
            }
            merged.Add(dict);
            m_LanguageTexts = texts;
            CurrentLanguage = (LanguageType)index;
            ((App)Current).CurrentLanguageChanged?.Invoke(CurrentLanguage);
        }

        /// <summary>
        /// 当前语言中 key 对应的文字，没有时返回 key 本身（可在任意线程调用）
        /// </summary>
        public static string GetResourceText(string key)
        {
            string text;
            // A key that is absent, or mapped to null, comes back unchanged as the text.
            return m_LanguageTexts.TryGetValue(key, out text) && text != null ? text : key;
        }
    }
}
