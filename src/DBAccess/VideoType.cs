/*
 * Numbers three video kinds from 1, so default zero names none.
 */
namespace DBAccess
{
    public enum VideoType
    {
        CAPTURE = 1,
        MJPEG,
        H264
    }
}
