/*
 * Holds the outcome of a gift card reservation that the driver writes back: a status, the amount
 * and currency, and eight strings for identifiers, references, a validity date and two receipts.
 * ToManaged builds a GiftCardReservationResult from them, FromManaged fills the struct from one,
 * and NativeFini releases all eight strings.
 */
using System;
using System.Runtime.InteropServices;

namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Native GiftCardReservationResult, filled by giftCardReservation.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class NativeGiftCardReservationResult : INativeStruct, IConvertiableToManaged<GiftCardReservationResult>, IConvertiableFromManaged<GiftCardReservationResult>
    {
        /// <summary>
        /// The field order must match the native struct exactly, since sequential layout places
        /// each field after the previous one with natural alignment.
        /// </summary>
        public NativeStatus status;
        /// <summary>
        /// A 64-bit amount, aligned to 8 bytes in the native layout.
        /// </summary>
        public long amount;
        public int currency;
        /// <summary>
        /// Each IntPtr field from here to customerReceipt is a UTF-8 C string in driver memory or
        /// zero, owned by this struct.
        /// </summary>
        public IntPtr merchantId;
        public IntPtr euronetReference;
        public IntPtr providerReference;
        public IntPtr validityDate;
        public IntPtr ecrTransactionId;
        public IntPtr terminalTransactionId;
        public IntPtr cashierReceipt;
        public IntPtr customerReceipt;

        public int NativeInit()
        {
            // Nothing to prepare; a new instance has zero pointers and values for the driver to
            // fill.
            return (int)NativeErrorNumber.NoError;
        }

        public void NativeFini()
        {
            // All eight string pointers are released here and nowhere else; status, amount and
            // currency hold no memory.
            NativeDriver.Free(merchantId);
            NativeDriver.Free(euronetReference);
            NativeDriver.Free(providerReference);
            NativeDriver.Free(validityDate);
            NativeDriver.Free(ecrTransactionId);
            NativeDriver.Free(terminalTransactionId);
            NativeDriver.Free(cashierReceipt);
            NativeDriver.Free(customerReceipt);
        }

        public GiftCardReservationResult ToManaged()
        {
            GiftCardReservationResult managed = new GiftCardReservationResult();
            // Plain values are copied through out parameters; strings are read through ref.
            NativeConversion.Of(out managed.status, status);
            NativeConversion.Of(out managed.amount, amount);
            NativeConversion.Of(out managed.currency, currency);
            // Reading the strings does not take ownership: the pointers remain here, and
            // NativeFini still has to run after ToManaged.
            NativeConversion.Of(ref managed.merchantId, merchantId);
            NativeConversion.Of(ref managed.euronetReference, euronetReference);
            NativeConversion.Of(ref managed.providerReference, providerReference);
            NativeConversion.Of(ref managed.validityDate, validityDate);
            NativeConversion.Of(ref managed.ecrTransactionId, ecrTransactionId);
            NativeConversion.Of(ref managed.terminalTransactionId, terminalTransactionId);
            NativeConversion.Of(ref managed.cashierReceipt, cashierReceipt);
            NativeConversion.Of(ref managed.customerReceipt, customerReceipt);
            return managed;
        }

        /// <summary>
        /// A null managed value leaves the struct as NativeInit left it.
        /// </summary>
        public void FromManaged(GiftCardReservationResult managed)
        {
            if (managed == null)
            {
                return;
            }
            // Plain values are overwritten; the string pointers are replaced with ones that
            // NativeFini will release.
            NativeConversion.Of(out status, managed.status);
            NativeConversion.Of(out amount, managed.amount);
            NativeConversion.Of(out currency, managed.currency);
            NativeConversion.Of(ref merchantId, managed.merchantId);
            NativeConversion.Of(ref euronetReference, managed.euronetReference);
            NativeConversion.Of(ref providerReference, managed.providerReference);
            NativeConversion.Of(ref validityDate, managed.validityDate);
            NativeConversion.Of(ref ecrTransactionId, managed.ecrTransactionId);
            NativeConversion.Of(ref terminalTransactionId, managed.terminalTransactionId);
            NativeConversion.Of(ref cashierReceipt, managed.cashierReceipt);
            NativeConversion.Of(ref customerReceipt, managed.customerReceipt);
        }
    }
}
