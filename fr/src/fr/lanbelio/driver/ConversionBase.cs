/*
 * Converts managed strings to NUL-terminated UTF-8 byte arrays and reads such strings back from
 * native memory. The Of overloads for bool, int and long just copy the source into the out
 * destination.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace fr.lanbelio.driver
{
    public abstract class ConversionBase : NativePrimitivesConversion
    {
        public static byte[] ToUtf8(string managedString)
        {
            if (managedString == null)
            {
                throw new ArgumentNullException(nameof(managedString), "Cannot convert null value to UTF8 string.");
            }
            
            // The extra byte stays zero from allocation and ends the string: "ab" gives three
            // bytes, the last one 0.
            byte[] nativeBytes = new byte[Encoding.UTF8.GetByteCount(managedString) + 1];
            Encoding.UTF8.GetBytes(managedString, 0, managedString.Length, nativeBytes, 0);

            return nativeBytes;
        }

        /// <summary>
        /// Scans from ptr until the end byte, which must be present; that byte itself is not
        /// copied.
        /// </summary>
        public static byte[] ReadUntil(in IntPtr ptr, in byte end)
        {
            int length = 0;
            while (Marshal.ReadByte(ptr, length) != end)
            {
                ++length;
            }

            byte[] bytes = new byte[length];
            Marshal.Copy(ptr, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// A zero pointer gives null, not an empty string.
        /// </summary>
        public static string FromUtf8(in IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
            {
                return null;
            }

            return Encoding.UTF8.GetString(ReadUntil(in ptr, 0x00));
        }

        public static void Of(out bool dst, in bool src)
        {
            dst = src;
        }

        public static void Of(out int dst, in int src)
        {
            dst = src;
        }

        public static void Of(out long dst, in long src)
        {
            dst = src;
        }
        
    }
}
