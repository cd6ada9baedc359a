/*
 * Describes how to reach the terminal before open: an address pointer into driver memory and three
 * integer settings. FromManaged fills them from a managed PoiConfiguration, and NativeFini
 * releases only the address.
 */
using System;
using System.Runtime.InteropServices;

namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Native PoiConfiguration, handed to open.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class NativePoiConfiguration : INativeStruct, IConvertiableFromManaged<PoiConfiguration>
    {
        /// <summary>
        /// Sequential layout makes the field order the native layout, so reordering or inserting
        /// fields would shift every value the driver reads.
        /// </summary>
        public IntPtr address;
        public int maxMessageSize;
        public int tc1;
        public int tc2;

        public int NativeInit()
        {
            return (int)NativeErrorNumber.NoError;
        }

        public void NativeFini()
        {
            NativeDriver.Free(address);
        }

        /// <summary>
        /// A null managed value leaves the struct as NativeInit left it.
        /// </summary>
        public void FromManaged(PoiConfiguration managed)
        {
            if (managed == null)
            {
                return;
            }
            NativeConversion.Of(ref address, managed.address);
            NativeConversion.Of(out maxMessageSize, managed.maxMessageSize);
            NativeConversion.Of(out tc1, managed.tc1);
            NativeConversion.Of(out tc2, managed.tc2);
        }
    }
}
