/*
 * Reports the state of the last transaction together with up to three optional results, each
 * reached through a pointer into driver memory. ToManaged follows each pointer into a fresh
 * managed object. NativeFini hands every pointer to NativeStructPointer.Free, which skips zero
 * pointers and otherwise runs the pointed struct's own NativeFini before freeing the block itself.
 */
using System;
using System.Runtime.InteropServices;

namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Native LastTransactionResult. Each result that may be missing is a pointer to a struct in driver memory, null when absent.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class NativeLastTransactionResult : INativeStruct, IConvertiableToManaged<LastTransactionResult>
    {
        public NativeLastTransactionState lastTransactionState;
        public IntPtr transactionResult;
        public IntPtr cancellationResult;
        public IntPtr giftCardReservationResult;

        public int NativeInit()
        {
            return (int)NativeErrorNumber.NoError;
        }

        public void NativeFini()
        {
            NativeStructPointer.Free<NativeTransactionResult>(transactionResult);
            NativeStructPointer.Free<NativeCancellationResult>(cancellationResult);
            NativeStructPointer.Free<NativeGiftCardReservationResult>(giftCardReservationResult);
        }

        public LastTransactionResult ToManaged()
        {
            LastTransactionResult managed = new LastTransactionResult();
            NativeConversion.Of(out managed.lastTransactionState, lastTransactionState);
            // A zero pointer gives default(TManaged) instead of a converted object, so a result
            // the driver did not supply stays unset on the managed side.
            managed.transactionResult = NativeStructPointer.ToManaged<NativeTransactionResult, TransactionResult>(transactionResult);
            managed.cancellationResult = NativeStructPointer.ToManaged<NativeCancellationResult, CancellationResult>(cancellationResult);
            managed.giftCardReservationResult = NativeStructPointer.ToManaged<NativeGiftCardReservationResult, GiftCardReservationResult>(giftCardReservationResult);
            return managed;
        }
    }
}
