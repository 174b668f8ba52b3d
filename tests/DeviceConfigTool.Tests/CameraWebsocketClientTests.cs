/*
 * Feeds a hand-built picture block to CameraWebsocketClient's private ParseImages. It checks that
 * only the well-formed first entry comes back when the second entry's length is corrupt.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using DeviceConfigTool.CommonUtilityTool;
using Xunit;

namespace DeviceConfigTool.Tests
{
    public class CameraWebsocketClientTests
    {
        [Fact]
        public async Task Picture_entry_with_a_corrupt_length_ends_the_parse_and_keeps_the_pictures_before_it()
        {
            // 一张 2 字节的图片（ID 0），后接长度损坏为 0xFFFFFFF8 的一项（ID 1）
            byte[] pictures = { 0, 0, 0, 0, 2, 0, 0, 0, 0xAA, 0xBB, 1, 0, 0, 0, 0xF8, 0xFF, 0xFF, 0xFF };
            MethodInfo parse = typeof(CameraWebsocketClient).GetMethod("ParseImages", BindingFlags.NonPublic | BindingFlags.Instance);
            using (CameraWebsocketClient client = new CameraWebsocketClient("127.0.0.1"))
            {
                // Runs on another task under a five-second WaitAsync, so a parse that hangs or
                // loops on the bad length fails with a TimeoutException instead of blocking the
                // run.
                object images = await Task.Run(() => parse.Invoke(client, new object[] { pictures })).WaitAsync(TimeSpan.FromSeconds(5));
                // Entry 0 ends at byte 10, and entry 1's header fills bytes 10–17 with nothing
                // after it. Its declared 4294967288 bytes (-8 if read as a signed int) cannot be
                // present, so a single result is expected.
                KeyValuePair<uint, byte[]> image = Assert.Single((Dictionary<uint, byte[]>)images);
                Assert.Equal(0u, image.Key);
                Assert.Equal(new byte[] { 0xAA, 0xBB }, image.Value);
            }
        }
    }
}
