/*
 * Carries the parameters of a cancellation in native layout, with every text field as a pointer to
 * a driver string. FromManaged fills the pointers from a CancellationParams, ToManaged reads them
 * back, and NativeFini releases them, including the separately allocated check params.
 */
using System;
using System.Runtime.InteropServices;

namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Native CancellationParams. checkParams may be null, so it is a pointer to a struct in driver memory.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class NativeCancellationParams : INativeStruct, IConvertiableToManaged<CancellationParams>, IConvertiableFromManaged<CancellationParams>
    {
        /// <summary>
        /// Each IntPtr field points to a UTF-8 C string in driver memory or is zero; with
        /// sequential layout the field order must match the native struct.
        /// </summary>
        public IntPtr ecrTransactionId;
        public IntPtr terminalTransactionId;
        public long amount;
        public int currency;
        public IntPtr cashierId;
        /// <summary>
        /// A pointer, not a nested struct, so the check params can be absent; it owns a whole
        /// NativeCheckParams with strings of its own.
        /// </summary>
        public IntPtr checkParams;

        public int NativeInit()
        {
            return (int)NativeErrorNumber.NoError;
        }

        public void NativeFini()
        {
            NativeDriver.Free(ecrTransactionId);
            NativeDriver.Free(terminalTransactionId);
            NativeDriver.Free(cashierId);
            // Released through NativeStructPointer with its struct type rather than plain Free,
            // because the target is a NativeCheckParams whose own fields point to driver strings.
            NativeStructPointer.Free<NativeCheckParams>(checkParams);
        }

        public CancellationParams ToManaged()
        {
            CancellationParams managed = new CancellationParams();
            // ToManaged only reads the strings; the pointers stay owned by this struct, and
            // NativeFini must still run afterwards.
            NativeConversion.Of(ref managed.ecrTransactionId, ecrTransactionId);
            NativeConversion.Of(ref managed.terminalTransactionId, terminalTransactionId);
            NativeConversion.Of(out managed.amount, amount);
            NativeConversion.Of(out managed.currency, currency);
            NativeConversion.Of(ref managed.cashierId, cashierId);
            managed.checkParams = NativeStructPointer.ToManaged<NativeCheckParams, CheckParams>(checkParams);
            return managed;
        }

        /// <summary>
        /// A null managed value leaves the struct as NativeInit left it.
        /// </summary>
        public void FromManaged(CancellationParams managed)
        {
            if (managed == null)
            {
                return;
            }
            NativeConversion.Of(ref ecrTransactionId, managed.ecrTransactionId);
            NativeConversion.Of(ref terminalTransactionId, managed.terminalTransactionId);
            NativeConversion.Of(out amount, managed.amount);
            NativeConversion.Of(out currency, managed.currency);
            NativeConversion.Of(ref cashierId, managed.cashierId);
            // The pointer field is replaced outright; NativeFini releases whichever struct it
            // holds last.
            checkParams = NativeStructPointer.FromManaged<NativeCheckParams, CheckParams>(managed.checkParams);
        }
    }
}
