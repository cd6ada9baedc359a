/*
 * Holds the two transaction values the application may change during dual processing. The amount
 * is copied as a 64-bit integer, and the merchant option is kept as a pointer to driver memory,
 * which NativeFini releases.
 */
using System;
using System.Runtime.InteropServices;

namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Native MutableDualTransactionParams, handed to onDualProcessing and read back after it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class NativeMutableDualTransactionParams : INativeStruct, IConvertiableToManaged<MutableDualTransactionParams>, IConvertiableFromManaged<MutableDualTransactionParams>
    {
        public long amount;
        public IntPtr merchantOption;

        public int NativeInit()
        {
            return (int)NativeErrorNumber.NoError;
        }

        public void NativeFini()
        {
            // Only the pointer needs releasing; the amount is plain data.
            NativeDriver.Free(merchantOption);
        }

        public MutableDualTransactionParams ToManaged()
        {
            MutableDualTransactionParams managed = new MutableDualTransactionParams();
            NativeConversion.Of(out managed.amount, amount);
            NativeConversion.Of(ref managed.merchantOption, merchantOption);
            return managed;
        }

        /// <summary>
        /// A null managed value leaves the struct as NativeInit left it.
        /// </summary>
        public void FromManaged(MutableDualTransactionParams managed)
        {
            if (managed == null)
            {
                return;
            }
            NativeConversion.Of(out amount, managed.amount);
            // Passing the field by ref lets the conversion read the pointer it already holds as
            // well as replace it.
            NativeConversion.Of(ref merchantOption, managed.merchantOption);
        }
    }
}
