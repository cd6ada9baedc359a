/*
 * Mirrors a transaction request field for field so that it can travel both ways. FromManaged fills
 * it from a managed TransactionParams before a call, and ToManaged rebuilds a managed copy from
 * what the driver returns. The enums, amounts and currency are copied by value, while the four
 * pointer fields refer to driver memory that NativeFini releases. The same layout is embedded in
 * NativeTransactionResult and NativeIntermediateTransactionResult, and their NativeFini calls this
 * one.
 */
using System;
using System.Runtime.InteropServices;

namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Native TransactionParams: the request of a transaction and the final params of its result.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class NativeTransactionParams : INativeStruct, IConvertiableToManaged<TransactionParams>, IConvertiableFromManaged<TransactionParams>
    {
        /// <summary>
        /// Both enums are int-based, so each of these fields is a 4-byte value in the native
        /// layout.
        /// </summary>
        public NativeTransactionType type;
        public NativeTransactionMode mode;
        /// <summary>
        /// The three amounts are 64-bit integers and are kept in this order ahead of the first
        /// pointer.
        /// </summary>
        public long amount;
        public long amountTip;
        public long amountCashback;
        public IntPtr ecrTransactionId;
        public IntPtr transactionReference;
        /// <summary>
        /// currency is a plain int placed between two pointers, so moving it would change every
        /// later offset.
        /// </summary>
        public int currency;
        public IntPtr cashierId;
        public IntPtr merchantOption;

        public int NativeInit()
        {
            return (int)NativeErrorNumber.NoError;
        }

        public void NativeFini()
        {
            NativeDriver.Free(ecrTransactionId);
            NativeDriver.Free(transactionReference);
            NativeDriver.Free(cashierId);
            NativeDriver.Free(merchantOption);
        }

        public TransactionParams ToManaged()
        {
            TransactionParams managed = new TransactionParams();
            NativeConversion.Of(out managed.type, type);
            NativeConversion.Of(out managed.mode, mode);
            NativeConversion.Of(out managed.amount, amount);
            NativeConversion.Of(out managed.amountTip, amountTip);
            NativeConversion.Of(out managed.amountCashback, amountCashback);
            NativeConversion.Of(ref managed.ecrTransactionId, ecrTransactionId);
            NativeConversion.Of(ref managed.transactionReference, transactionReference);
            NativeConversion.Of(out managed.currency, currency);
            NativeConversion.Of(ref managed.cashierId, cashierId);
            NativeConversion.Of(ref managed.merchantOption, merchantOption);
            return managed;
        }

        /// <summary>
        /// A null managed value leaves the struct as NativeInit left it.
        /// </summary>
        public void FromManaged(TransactionParams managed)
        {
            if (managed == null)
            {
                return;
            }
            // Fields are written in declaration order. Only the pointer fields are passed by ref,
            // so their conversion can see the pointer already held.
            NativeConversion.Of(out type, managed.type);
            NativeConversion.Of(out mode, managed.mode);
            NativeConversion.Of(out amount, managed.amount);
            NativeConversion.Of(out amountTip, managed.amountTip);
            NativeConversion.Of(out amountCashback, managed.amountCashback);
            NativeConversion.Of(ref ecrTransactionId, managed.ecrTransactionId);
            NativeConversion.Of(ref transactionReference, managed.transactionReference);
            NativeConversion.Of(out currency, managed.currency);
            NativeConversion.Of(ref cashierId, managed.cashierId);
            NativeConversion.Of(ref merchantOption, managed.merchantOption);
        }
    }
}
