/*
 * Holds the two strings of a check transaction as driver-memory pointers. FromManaged fills them
 * from CheckParams, ToManaged reads them back, and NativeFini releases both; it is passed directly
 * to processCheckTransaction or reached through the pointer in NativeCancellationParams.
 */
using System;
using System.Runtime.InteropServices;

namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Native CheckParams.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class NativeCheckParams : INativeStruct, IConvertiableToManaged<CheckParams>, IConvertiableFromManaged<CheckParams>
    {
        /// <summary>
        /// Both fields are UTF-8 C strings in driver memory or zero, owned by this struct.
        /// </summary>
        public IntPtr checkTrack;
        public IntPtr rlmcCode;

        public int NativeInit()
        {
            return (int)NativeErrorNumber.NoError;
        }

        public void NativeFini()
        {
            // Both strings are released, and only NativeFini releases them; ToManaged does not.
            NativeDriver.Free(checkTrack);
            NativeDriver.Free(rlmcCode);
        }

        public CheckParams ToManaged()
        {
            CheckParams managed = new CheckParams();
            NativeConversion.Of(ref managed.checkTrack, checkTrack);
            NativeConversion.Of(ref managed.rlmcCode, rlmcCode);
            return managed;
        }

        /// <summary>
        /// A null managed value leaves the struct as NativeInit left it.
        /// </summary>
        public void FromManaged(CheckParams managed)
        {
            if (managed == null)
            {
                return;
            }
            NativeConversion.Of(ref checkTrack, managed.checkTrack);
            NativeConversion.Of(ref rlmcCode, managed.rlmcCode);
        }
    }
}
