/*
 * Carries the outcome of a PIN change: a status and an optional customer receipt held in driver
 * memory. ToManaged copies both into a new PinChangeResult, and NativeFini frees the receipt
 * pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Native PinChangeResult, filled by pinChange.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class NativePinChangeResult : INativeStruct, IConvertiableToManaged<PinChangeResult>
    {
        /// <summary>
        /// NativeStatus is int-based, so this field is a 4-byte value in the native layout.
        /// </summary>
        public NativeStatus status;
        public IntPtr customerReceipt;

        public int NativeInit()
        {
            return (int)NativeErrorNumber.NoError;
        }

        public void NativeFini()
        {
            NativeDriver.Free(customerReceipt);
        }

        public PinChangeResult ToManaged()
        {
            PinChangeResult managed = new PinChangeResult();
            NativeConversion.Of(out managed.status, status);
            NativeConversion.Of(ref managed.customerReceipt, customerReceipt);
            return managed;
        }
    }
}
