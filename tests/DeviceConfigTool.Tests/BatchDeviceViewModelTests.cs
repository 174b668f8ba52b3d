/*
 * Calls BatchDeviceViewModel's private IsUtf8WithoutBom by reflection on an object whose
 * constructor never ran. It expects true for UTF-8 CSV bytes that carry no BOM, since
 * Encoding.UTF8.GetBytes adds none.
 */
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using DeviceConfigTool.UI.ViewModel;
using Xunit;

namespace DeviceConfigTool.Tests
{
    public class BatchDeviceViewModelTests
    {
        [Fact]
        public void Utf8_csv_with_a_character_cut_at_the_buffer_end_is_utf8()
        {
            // 构造函数要用 App，这里只取对象调用不读字段的编码判断
            object vm = RuntimeHelpers.GetUninitializedObject(typeof(BatchDeviceViewModel));
            MethodInfo check = typeof(BatchDeviceViewModel).GetMethod("IsUtf8WithoutBom", BindingFlags.NonPublic | BindingFlags.Instance);
            // 京 takes three bytes in UTF-8, so the first one fills bytes 0–2, the 1020 'a's fill
            // 3–1022, and the second 京 spans bytes 1023–1025, across the 1024-byte mark.
            byte[] csv = Encoding.UTF8.GetBytes("京" + new string('a', 1020) + "京A12345,20261231");
            Assert.True((bool)check.Invoke(vm, new object[] { new MemoryStream(csv) }));
        }
    }
}
