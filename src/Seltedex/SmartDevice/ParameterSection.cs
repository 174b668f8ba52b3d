/*
 * One section of the parameter tree: its ID, its parent's ID, its names and path, the keys it
 * holds and its child sections. Both lists start empty, not null.
 */
using System.Collections.Generic;

namespace Seltedex.SmartDevice
{
    /// <summary>
    /// 参数节：XML 中的一个 SECTION
    /// </summary>
    public class ParameterSection
    {
        public int SectionID { get; set; }
        /// <summary>
        /// 父节ID，0表示根节
        /// </summary>
        public int ParentSectionID { get; set; }
        public string Name { get; set; }
        public string CHName { get; set; }
        public string Path { get; set; }
        public List<ParameterKey> KeySet { get; set; } = new List<ParameterKey>();
        public List<ParameterSection> Sections { get; set; } = new List<ParameterSection>();
    }
}
