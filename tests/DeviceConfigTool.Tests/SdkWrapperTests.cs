/*
 * Calls SDK wrappers with a zero device handle to check that each failure comes back as false or
 * null instead of an exception.
 */
using System;
using Seltedex.DeviceSDK;
using Xunit;

namespace DeviceConfigTool.Tests
{
    public class SdkWrapperTests
    {
        [Fact]
        public void A_failed_native_call_is_reported_as_false_or_null_not_thrown()
        {
            IntPtr noDevice = IntPtr.Zero;
            int scene = 0;

            Assert.False(ISDKDevice.SetContrast(noDevice, 50));
            Assert.Null(ISDKDevice.GetOSDInfo(noDevice, 0));
            Assert.Null(ISDKDevice.GetXMLParamEx(noDevice));
            Assert.False(ISDKDevice.GetAEScene(noDevice, ref scene));
        }
    }
}
