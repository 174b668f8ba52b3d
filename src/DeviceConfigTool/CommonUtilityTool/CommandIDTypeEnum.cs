/*
 * Uint-backed command IDs; the 0xF... and 0xFFFF... values exceed int range.
 */
namespace DeviceConfigTool.CommonUtilityTool
{
    public enum CommandIDTypeEnum : uint
    {
        PIC_RESULT = 0xF0010001,
        HEART_BEAT = 0xFFFF0001,
        XML_COMMAND = 0x000F4000,
        PING_REQUEST = 0xF0010002,
    }
}
