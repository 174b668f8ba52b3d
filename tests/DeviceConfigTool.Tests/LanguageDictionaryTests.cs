/*
 * Scans the source tree for resource keys that code and XAML look up. It checks that the English
 * dictionary holds all of them and the Chinese dictionary holds the non-Chinese ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace DeviceConfigTool.Tests
{
    public class LanguageDictionaryTests
    {
        /// <summary>
        /// Five levels up from the output directory (bin/&lt;configuration&gt;/&lt;framework&gt;
        /// under the test project, then the project and tests folders), then into
        /// src/DeviceConfigTool.
        /// </summary>
        private static readonly string Src = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../src/DeviceConfigTool"));

        private static Dictionary<string, string> Load(string name)
        {
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            // Keys come from the x:Key attribute. ToDictionary throws on a null or repeated key,
            // so an entry without x:Key or a key listed twice fails the test.
            return XDocument.Load(Path.Combine(Src, "Language", name)).Root.Elements()
                .ToDictionary(e => (string)e.Attribute(x + "Key"), e => e.Value);
        }

        [Fact]
        public void Both_dictionaries_hold_every_key_the_code_looks_up()
        {
            // Group 1 takes the string literal passed first to GetResourceText, GetResourceString,
            // FindResource, MessageDlg.Show or ExecuteResultWindow.Show, optionally named msgKey:.
            // Group 2 takes the text after "DynamicResource " up to the closing brace.
            var pattern = new Regex(@"(?:GetResourceText|GetResourceString|FindResource|(?:MessageDlg|ExecuteResultWindow)\.Show)\(\s*(?:msgKey:\s*)?""([^""]+)""|DynamicResource ([^}""]+)\}");
            var storyboards = new[] { "ShowAnimation", "HideAnimation" };
            // Searches everything under src, one level above Src, skipping paths that contain
            // Language or /obj/. The two storyboard names are removed, so neither dictionary needs
            // them.
            var keys = Directory.GetFiles(Path.Combine(Src, ".."), "*.*", SearchOption.AllDirectories)
                .Where(f => (f.EndsWith(".cs") || f.EndsWith(".xaml")) && !f.Contains("Language") && !f.Contains("/obj/"))
                .SelectMany(f => pattern.Matches(File.ReadAllText(f)).Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value.Trim()))
                .Concat(new[] { "请等待" })
                .Except(storyboards).Distinct().ToList();
            // Guards the scan itself: if the path or pattern found nothing, the emptiness checks
            // below would pass without testing anything.
            Assert.Contains("Str_Warning_Save_Para", keys);

            var en = Load("en-US.xaml");
            var zh = Load("zh-CN.xaml");
            Assert.Empty(keys.Where(k => !en.ContainsKey(k)));
            // 中文键本身就是文字；非中文的键（如 Label_OK）在中文字典中也要有
            Assert.Empty(keys.Where(k => Regex.IsMatch(k, "^[A-Za-z_]+$") && !zh.ContainsKey(k)));
            // ShowWait 查找不到时显示英文，不显示键
            Assert.Contains("请等待", zh.Keys);
            // 格式键保留占位符
            foreach (var key in new[] { "不支持的文件格式", "跳过记录", "上传白名单完成" })
            {
                // zh[key] and en[key] throw KeyNotFoundException when a key is missing, which also
                // fails the test.
                Assert.Contains("{0}", zh[key]);
                Assert.Contains("{0}", en[key]);
            }
        }
    }
}
