/*
 * Mirrors the dynamic currency conversion details as plain values only: two flags, an amount and a
 * currency code. ToManaged copies them into a DccDetails, and nothing here needs releasing.
 */
using System.Runtime.InteropServices;

namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Native DccDetails, nested in NativeTransactionResult, so a converted TransactionResult always has its dccDetails.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class NativeDccDetails : INativeStruct, IConvertiableToManaged<DccDetails>
    {
        /// <summary>
        /// Each bool marshals by default as a 4-byte BOOL, which the native layout must match.
        /// </summary>
        public bool dccOffered;
        public bool dccUsed;
        public long dccAmount;
        public int dccCurrency;

        public int NativeInit()
        {
            return (int)NativeErrorNumber.NoError;
        }

        /// <summary>
        /// No pointer fields, so there is nothing to release; the method is kept to satisfy
        /// INativeStruct.
        /// </summary>
        public void NativeFini()
        {
        }

        public DccDetails ToManaged()
        {
            DccDetails managed = new DccDetails();
            NativeConversion.Of(out managed.dccOffered, dccOffered);
            NativeConversion.Of(out managed.dccUsed, dccUsed);
            NativeConversion.Of(out managed.dccAmount, dccAmount);
            NativeConversion.Of(out managed.dccCurrency, dccCurrency);
            return managed;
        }
    }
}
