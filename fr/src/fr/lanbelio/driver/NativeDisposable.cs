/*
 * Factory of Of overloads that wrap a native struct or a managed value in the matching disposable
 * wrapper, chosen by argument type. Types that convert both ways use NativeDisposableConvertiable,
 * result types that only come back to managed use NativeDisposableConvertiableToManaged, and the
 * two configuration types use NativeDisposableConvertiableFromManaged. Every struct wrapper built
 * here calls Init on its native object during construction, and for a managed argument then copies
 * the managed fields in, so the result should be disposed to run NativeFini. Strings go into a
 * NativeIntPtrDisposable that frees through NativeDriver.Free.
 */
using garnovik.fr.lanbelio.driver;
using fr.lanbelio.driver.nativeapi;

namespace fr.lanbelio.driver
{
    public class NativeDisposable
    {
        /// <summary>
        /// The pointer returned by NativeDriver.Strmalloc is owned by the result: disposing it
        /// calls NativeDriver.Free, while Release hands it back unfreed.
        /// </summary>
        public static NativeIntPtrDisposable Of(in string managed)
        {
            return new NativeIntPtrDisposable(NativeDriver.Strmalloc(managed));
        }

        /// <summary>
        /// Configuration goes one way only, so the returned wrapper offers FromManaged but no
        /// ToManaged. The native struct is initialised before the managed values are copied into
        /// it.
        /// </summary>
        public static NativeDisposableConvertiableFromManaged<NativeEcrConfiguration, EcrConfiguration> Of(EcrConfiguration managed)
        {
            return new NativeDisposableConvertiableFromManaged<NativeEcrConfiguration, EcrConfiguration>(managed);
        }

        public static NativeDisposableConvertiableFromManaged<NativePoiConfiguration, PoiConfiguration> Of(PoiConfiguration managed)
        {
            return new NativeDisposableConvertiableFromManaged<NativePoiConfiguration, PoiConfiguration>(managed);
        }
        
        /// <summary>
        /// The wrapper calls NativeInit on the given object during construction and NativeFini on
        /// it when disposed; ToManagedAndDispose reads the result and releases it in one call.
        /// </summary>
        public static NativeDisposableConvertiableToManaged<NativeTerminalStatus, TerminalStatus> Of(NativeTerminalStatus nativeType)
        {
            return new NativeDisposableConvertiableToManaged<NativeTerminalStatus, TerminalStatus>(nativeType);
        }

        /// <summary>
        /// Transaction results are read-only here: the wrapper has ToManaged but no FromManaged.
        /// </summary>
        public static NativeDisposableConvertiableToManaged<NativeTransactionResult, TransactionResult> Of(NativeTransactionResult nativeType)
        {
            return new NativeDisposableConvertiableToManaged<NativeTransactionResult, TransactionResult>(nativeType);
        }

        public static NativeDisposableConvertiableToManaged<NativeLastTransactionResult, LastTransactionResult> Of(NativeLastTransactionResult nativeType)
        {
            return new NativeDisposableConvertiableToManaged<NativeLastTransactionResult, LastTransactionResult>(nativeType);
        }

        /// <summary>
        /// Balance inquiry results convert both ways, so there is a native overload here and a
        /// managed one just below.
        /// </summary>
        public static NativeDisposableConvertiable<NativeBalanceInquiryResult, BalanceInquiryResult> Of(NativeBalanceInquiryResult nativeType)
        {
            return new NativeDisposableConvertiable<NativeBalanceInquiryResult, BalanceInquiryResult>(nativeType);
        }

        /// <summary>
        /// Starts from a new native struct, initialises it, then fills it from the managed result.
        /// </summary>
        public static NativeDisposableConvertiable<NativeBalanceInquiryResult, BalanceInquiryResult> Of(BalanceInquiryResult managed)
        {
            return new NativeDisposableConvertiable<NativeBalanceInquiryResult, BalanceInquiryResult>(managed);
        }

        /// <summary>
        /// Card data, like the other result types that follow, can only be read back into managed
        /// form.
        /// </summary>
        public static NativeDisposableConvertiableToManaged<NativeCardData, CardData> Of(NativeCardData nativeType)
        {
            return new NativeDisposableConvertiableToManaged<NativeCardData, CardData>(nativeType);
        }

        public static NativeDisposableConvertiableToManaged<NativePinChangeResult, PinChangeResult> Of(NativePinChangeResult nativeType)
        {
            return new NativeDisposableConvertiableToManaged<NativePinChangeResult, PinChangeResult>(nativeType);
        }

        public static NativeDisposableConvertiableToManaged<NativeCancellationResult, CancellationResult> Of(NativeCancellationResult nativeType)
        {
            return new NativeDisposableConvertiableToManaged<NativeCancellationResult, CancellationResult>(nativeType);
        }

        public static NativeDisposableConvertiableToManaged<NativeTerminalActivationResult, TerminalActivationResult> Of(NativeTerminalActivationResult nativeType)
        {
            return new NativeDisposableConvertiableToManaged<NativeTerminalActivationResult, TerminalActivationResult>(nativeType);
        }

        public static NativeDisposableConvertiableToManaged<NativeTerminalUpdateResult, TerminalUpdateResult> Of(NativeTerminalUpdateResult nativeType)
        {
            return new NativeDisposableConvertiableToManaged<NativeTerminalUpdateResult, TerminalUpdateResult>(nativeType);
        }

        /// <summary>
        /// Parameter types have both overloads: the managed one builds a fresh, initialised native
        /// struct and fills it, while the native one wraps an existing struct and can still turn it
        /// back into managed form.
        /// </summary>
        public static NativeDisposableConvertiable<NativeTransactionParams, TransactionParams> Of(NativeTransactionParams nativeType)
        {
            return new NativeDisposableConvertiable<NativeTransactionParams, TransactionParams>(nativeType);
        }

        public static NativeDisposableConvertiable<NativeTransactionParams, TransactionParams> Of(TransactionParams managedType)
        {
            return new NativeDisposableConvertiable<NativeTransactionParams, TransactionParams>(managedType);
        }

        public static NativeDisposableConvertiable<NativeCheckParams, CheckParams> Of(NativeCheckParams nativeType)
        {
            return new NativeDisposableConvertiable<NativeCheckParams, CheckParams>(nativeType);
        }

        public static NativeDisposableConvertiable<NativeCheckParams, CheckParams> Of(CheckParams managedType)
        {
            return new NativeDisposableConvertiable<NativeCheckParams, CheckParams>(managedType);
        }

        public static NativeDisposableConvertiable<NativeCancellationParams, CancellationParams> Of(NativeCancellationParams nativeType)
        {
            return new NativeDisposableConvertiable<NativeCancellationParams, CancellationParams>(nativeType);
        }

        public static NativeDisposableConvertiable<NativeCancellationParams, CancellationParams> Of(CancellationParams managedType)
        {
            return new NativeDisposableConvertiable<NativeCancellationParams, CancellationParams>(managedType);
        }

        /// <summary>
        /// Gift card reservation params and results both convert in both directions, each with a
        /// native and a managed overload.
        /// </summary>
        public static NativeDisposableConvertiable<NativeGiftCardReservationParams, GiftCardReservationParams> Of(NativeGiftCardReservationParams nativeType)
        {
            return new NativeDisposableConvertiable<NativeGiftCardReservationParams, GiftCardReservationParams>(nativeType);
        }

        public static NativeDisposableConvertiable<NativeGiftCardReservationParams, GiftCardReservationParams> Of(GiftCardReservationParams managedType)
        {
            return new NativeDisposableConvertiable<NativeGiftCardReservationParams, GiftCardReservationParams>(managedType);
        }

        public static NativeDisposableConvertiable<NativeGiftCardReservationResult, GiftCardReservationResult> Of(NativeGiftCardReservationResult nativeType)
        {
            return new NativeDisposableConvertiable<NativeGiftCardReservationResult, GiftCardReservationResult>(nativeType);
        }

        public static NativeDisposableConvertiable<NativeGiftCardReservationResult, GiftCardReservationResult> Of(GiftCardReservationResult managedType)
        {
            return new NativeDisposableConvertiable<NativeGiftCardReservationResult, GiftCardReservationResult>(managedType);
        }
    }
}
