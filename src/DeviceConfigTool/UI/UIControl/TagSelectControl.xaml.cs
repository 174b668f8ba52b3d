/*
 * A multi-select tag control: TagSelectObs holds the chosen items and feeds tcTagSelectControl,
 * while cmAddMenu lists every possible item and highlights those already chosen. Items count as
 * the same when their Value matches. UpdateAddSelectMenu must run first, because it fills the menu
 * and caches the list that later adds and removals use to rebuild it. Adding through the menu or
 * deleting through a tag's button changes TagSelectObs, raises TagSelectionChanged and rebuilds
 * the menu. SetSelectedItems replaces the selection without raising the event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace DeviceConfigTool.UI.UIControl
{
    // 简单数据模型
    public class TagSelectControlModel
    {
        public string Name { get; set; }
        /// <summary>
        /// Two models with the same Value but different Name are treated as duplicates.
        /// </summary>
        public string Value { get; set; } // Value 字段用于判断唯一性
    }
    /// <summary>
    /// 多选控件模板
    /// </summary>
    public partial class TagSelectControl : UserControl
    {
        // 当前可选的所有项（用于判断哪些需要高亮显示）
        private List<TagSelectControlModel> _currentPossibleItems;

        // 已选择的项集合
        public ObservableCollection<TagSelectControlModel> TagSelectObs { get; set; } = new ObservableCollection<TagSelectControlModel>();

        /// <summary>
        /// Raised only by user adds and deletes, never by SetSelectedItems.
        /// </summary>
        public event EventHandler<TagChangedEventArgs> TagSelectionChanged;

        public TagSelectControl()
        {
            InitializeComponent();
            tcTagSelectControl.ItemsSource = TagSelectObs;
            // 菜单关闭时，取消按钮的选中状态（只订阅一次）
            cmAddMenu.Closed += (s, ev) => { btAddCountry.IsChecked = false; };
        }

        public void UpdateAddSelectMenu(List<TagSelectControlModel> allPossibleCountries)
        {
            // The list is cached before the null check. Passing null empties the menu and stores
            // null, so later adds and deletes skip the menu refresh.
            _currentPossibleItems = allPossibleCountries;

            var menu = cmAddMenu;
            // The menu is rebuilt from scratch on each call, so the highlights always reflect the
            // current TagSelectObs.
            menu.Items.Clear();

            if (allPossibleCountries == null) return;

            foreach (var country in allPossibleCountries)
            {
                // 核心样式逻辑：判断该项是否已经在右侧的 List 中
                bool isSelected = TagSelectObs.Any(t => t.Value == country.Value);

                var menuItem = new MenuItem
                {
                    Header = country.Name,
                    Tag = country,
                    Height = 28, // 稍微加高一点点，更舒适
                    // 垂直排列，文字靠左
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    VerticalContentAlignment = VerticalAlignment.Center
                };

                if (isSelected)
                {
                    // 背景色：淡蓝色
                    menuItem.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E6F7FF"));

                    // 文字色：深蓝色
                    menuItem.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1890FF"));

                    // Icon：一个小小的对勾
                    menuItem.Icon = new TextBlock
                    {
                        Text = "✓",
                        Foreground = menuItem.Foreground,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                }

                // 点击事件
                menuItem.Click += (s, e) =>
                {
                    // The model is read back from Tag, so the exact instance from the possible
                    // list is the one added.
                    var item = (s as MenuItem).Tag as TagSelectControlModel;
                    // Clicking a highlighted item does nothing, because AddNewItemTag rejects a
                    // Value that is already selected.
                    AddNewItemTag(item);
                };

                menu.Items.Add(menuItem);
            }
        }
        /// <summary>
        /// 从外部直接设置已选中的国家列表（用于切换软件包时恢复状态）
        /// 不会触发TagSelectionChanged事件
        /// </summary>
        /// <param name="selectedItems">要选中的国家列表（为null时保持现有选择不变）</param>
        public void SetSelectedItems(List<TagSelectControlModel> selectedItems)
        {
            // Null keeps the current selection, while an empty list clears it.
            if (selectedItems == null)
            {
                return;
            }
            
            // 清空现有选择
            TagSelectObs.Clear();
            
            // 设置新的选择（不触发事件）
            foreach (var item in selectedItems)
            {
                // 避免重复项
                if (!TagSelectObs.Any(t => t.Value == item.Value))
                {
                    // Only the first item with each Value is kept. For example, [A(v1), B(v1),
                    // C(v2)] becomes [A, C].
                    TagSelectObs.Add(item);
                }
            }
            
            // 更新可选项菜单以反映新的选择状态（不触发事件）
            if (_currentPossibleItems != null)
            {
                UpdateAddSelectMenu(_currentPossibleItems);
            }
        }

        private void AddNewItemTag(TagSelectControlModel newCountry)
        {
            if (newCountry != null)
            {
                // 避免重复添加检查
                bool isDuplicate = TagSelectObs.Any(t => t.Value == newCountry.Value);
                
                if (isDuplicate)
                {
                    return;
                }

                TagSelectObs.Add(newCountry);
                NotifyTagChanged();
                
                // 重新生成菜单以刷新"选中"状态（对勾图标）
                if (_currentPossibleItems != null)
                {
                    UpdateAddSelectMenu(_currentPossibleItems);
                }
            }
        }

        private void BtHandleDeleteTag_Click(object sender, RoutedEventArgs e)
        {
            var country = (sender as Button)?.Tag as TagSelectControlModel;
            if (country != null)
            {
                // Remove uses the model's default reference equality, since it does not override
                // Equals, unlike the Value comparisons used elsewhere.
                TagSelectObs.Remove(country);
                NotifyTagChanged();

                // 刷新菜单以去除高亮显示
                if (_currentPossibleItems != null)
                {
                    UpdateAddSelectMenu(_currentPossibleItems);
                }
            }
        }

        private void btAddSelect_Click(object sender, RoutedEventArgs e)
        {
            // The menu is empty before the first UpdateAddSelectMenu call or after a null or empty
            // list. The button is unchecked here because the menu's Closed handler never runs when
            // the menu does not open.
            if (cmAddMenu.Items.Count == 0)
            {
                // 列表为空时不显示菜单
                btAddCountry.IsChecked = false;
                return;
            }

            // 1. 绑定菜单目标为按钮本身
            cmAddMenu.PlacementTarget = btAddCountry;

            // 2. 设置菜单出现的位置
            // Bottom: 菜单在按钮正下方展开 (适合垂直布局)
            cmAddMenu.Placement = PlacementMode.Bottom;

            // 3. 打开菜单
            cmAddMenu.IsOpen = true;
        }

        private void NotifyTagChanged()
        {
            // ToList hands the handlers a snapshot, so later changes to TagSelectObs do not alter
            // the list they received.
            TagSelectionChanged?.Invoke(this, new TagChangedEventArgs
            {
                SelectedTags = TagSelectObs.ToList()
            });
        }

        public class TagChangedEventArgs : EventArgs
        {
            public List<TagSelectControlModel> SelectedTags { get; set; }
        }
    }
}
