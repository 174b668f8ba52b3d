/*
 * Plain data holder that pairs a settable Name string with a settable Tag string.
 */
namespace DeviceConfigTool.UI.Pages
{
    public class LedTypeModel
    {
        public string Name { get; set; }
        public string Tag { get; set; }

        public LedTypeModel()
        {
        }
    }
}
