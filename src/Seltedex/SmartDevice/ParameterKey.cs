/*
 * Keeps one device parameter as text and tracks edits against a saved value. For INT and ENUM
 * parameters, each new value must be an integer within Min and Max. Setting either Value or
 * OldValue signals IsChanged through NotifyPropertyChang, so a bound view sees the flag move both
 * ways. SaveParameterKey copies the current value into OldValue, and UndoToOld writes the saved
 * value back through the checked Value setter. EnumItem pairs a name with an integer.
 */
using System;
using System.Collections.Generic;

namespace Seltedex.SmartDevice
{
    /// <summary>
    /// 一个设备参数：路径、类型、当前值与保存的值、取值范围和枚举项
    /// </summary>
    public class ParameterKey : NotifyPropertyChanged
    {
        private string m_Value;
        private string m_OldValue;
        private readonly List<EnumItem> m_Enum = new List<EnumItem>();

        public string Name { get; set; }
        /// <summary>
        /// 路径，形如 "A//B//C"
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// 类型："STR"、"INT"、"ENUM"...
        /// </summary>
        public string Type { get; set; }
        public string Default { get; set; }
        public string Min { get; set; }
        public string Max { get; set; }
        public string CHName { get; set; }
        public string Comment { get; set; }
        public int Rank { get; set; }
        public bool ReadOnly { get; set; }
        public IEnumerable<EnumItem> Enum { get { return m_Enum; } }

        /// <summary>
        /// 当前值。INT/ENUM 类型的值须为整数且不超出 Min/Max，否则抛出异常拒绝该值
        /// </summary>
        public string Value
        {
            get { return m_Value; }
            set
            {
                if (value != null && (Type == "INT" || Type == "ENUM"))
                {
                    // int.Parse throws for text that is not a whole number, such as "1.5" or "",
                    // so such a value is refused before m_Value changes, just like an out-of-range
                    // one.
                    int v = int.Parse(value.Trim());
                    int limit;
                    // Each bound applies only if it parses, so an empty or non-numeric Min or Max
                    // leaves that side open: with Min "0" and Max "", the value 99999 is accepted
                    // and -1 throws.
                    if ((int.TryParse(Min, out limit) && v < limit) || (int.TryParse(Max, out limit) && v > limit))
                    {
                        throw new ArgumentOutOfRangeException("Value", value, string.Format("{0} 超出范围 {1}~{2}", Path, Min, Max));
                    }
                }
                m_Value = value;
                NotifyPropertyChang("Value", false);
                NotifyPropertyChang("IsChanged", false);
            }
        }

        /// <summary>
        /// 保存的值
        /// </summary>
        public string OldValue
        {
            get { return m_OldValue; }
            set
            {
                m_OldValue = value;
                NotifyPropertyChang("IsChanged", false);
            }
        }

        /// <summary>
        /// 当前值与保存的值不同
        /// </summary>
        public bool IsChanged
        {
            // Strings compare by content, but null and "" still differ, so a key whose OldValue is
            // null counts as changed once any Value, even an empty one, is set.
            get { return m_Value != m_OldValue; }
        }

        public void AddEnumItem(EnumItem item)
        {
            m_Enum.Add(item);
        }

        /// <summary>
        /// 当前值成为保存的值
        /// </summary>
        public void SaveParameterKey()
        {
            OldValue = m_Value;
        }

        /// <summary>
        /// 恢复为保存的值
        /// </summary>
        public void UndoToOld()
        {
            // Goes through the Value setter, so a saved value outside the current Min and Max
            // throws and the current value stays.
            Value = m_OldValue;
        }
    }

    /// <summary>
    /// 枚举项，ToString() 为 "值:名称"
    /// </summary>
    public class EnumItem
    {
        public string Name { get; set; }
        public int Value { get; set; }

        public EnumItem(string name, int value)
        {
            Name = name;
            Value = value;
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}", Value, Name);
        }
    }
}
