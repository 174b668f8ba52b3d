/*
 * Uint-backed kinds numbered 1 to 5; zero, the default, matches no member.
 */
using System.Drawing.Imaging;

namespace Seltedex.DeviceSDK
{
    public enum BIGIMAGEKIND : uint
    {
        BIGIMG_BEST_SNAPSHOT = 1,
        BIGIMG_LAST_SNAPSHOT = 2,
        BIGIMG_BEGIN_CAPTURE = 3,
        BIGIMG_BEST_CAPTURE = 4,
        BIGIMG_LAST_CAPTURE = 5
    }
}
