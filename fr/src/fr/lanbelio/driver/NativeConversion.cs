/*
 * Adds conversions between managed strings and native pointers to the Of overloads inherited
 * through ConversionBase; reading a pointer back uses FromUtf8.
 */
using fr.lanbelio.driver.nativeapi;

namespace fr.lanbelio.driver
{
    public abstract class NativeConversion : ConversionBase
    {
        public static void Of(ref System.IntPtr dst, in string src)
        {
            // IntPtr can not be disposed.
            NativeDriver.Strmalloc(ref dst, src);
        }

        public static void Of(ref string dst, in System.IntPtr src)
        {
            dst = FromUtf8(in src);
        }
    }
}
