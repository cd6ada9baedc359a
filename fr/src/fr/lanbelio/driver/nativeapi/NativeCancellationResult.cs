/*
 * Holds what the driver writes back after a cancellation: the echoed cancellation parameters, a
 * status and two receipts as driver strings. ToManaged builds a CancellationResult from them, and
 * NativeFini releases the nested parameters' strings and both receipts.
 */
using System;
using System.Runtime.InteropServices;

namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Native CancellationResult, filled by transactionCancellation.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class NativeCancellationResult : INativeStruct, IConvertiableToManaged<CancellationResult>
    {
        /// <summary>
        /// Created with the object so the driver has a nested struct to fill and ToManaged and
        /// NativeFini can use it without a null check.
        /// </summary>
        public NativeCancellationParams cancellationParams = new NativeCancellationParams();
        public NativeStatus status;
        public IntPtr cashierReceipt;
        public IntPtr customerReceipt;

        public int NativeInit()
        {
            return (int)NativeErrorNumber.NoError;
        }

        public void NativeFini()
        {
            // The nested parameters own their own strings and check params, so they are released
            // through their NativeFini before the receipts.
            cancellationParams.NativeFini();
            NativeDriver.Free(cashierReceipt);
            NativeDriver.Free(customerReceipt);
        }

        public CancellationResult ToManaged()
        {
            CancellationResult managed = new CancellationResult();
            managed.cancellationParams = cancellationParams.ToManaged();
            NativeConversion.Of(out managed.status, status);
            NativeConversion.Of(ref managed.cashierReceipt, cashierReceipt);
            NativeConversion.Of(ref managed.customerReceipt, customerReceipt);
            return managed;
        }
    }
}
