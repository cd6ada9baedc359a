/*
 * Converts between managed enums and their native counterparts in both directions through explicit
 * switches, so the two enums' numeric values never need to match. Unknown values never throw: each
 * switch falls back to a fixed default, usually the first listed member, so an out-of-range value
 * is replaced rather than reported. Five enum pairs also have Of(out, in) forms that only call the
 * value-returning overloads, matching the shape of the other Of converters; TransactionStatus and
 * LogLevel have only the value-returning forms.
 */
namespace fr.lanbelio.driver
{
    public abstract class NativePrimitivesConversion
    {
        /// <summary>
        /// Overload resolution picks the direction from the argument types: an out native with an
        /// in managed converts toward native, and the reverse pair converts back.
        /// </summary>
        public static void Of(out fr.lanbelio.driver.nativeapi.NativeTransactionType native, in TransactionType managed)
        {
            native = Of(managed);
        }

        public static void Of(out TransactionType managed, in fr.lanbelio.driver.nativeapi.NativeTransactionType native)
        {
            managed = Of(native);
        }

        /// <summary>
        /// TransactionMode wrappers: Of(out m, in NativeTransactionMode.Dual) sets m to
        /// TransactionMode.Dual through the switch further down.
        /// </summary>
        public static void Of(out fr.lanbelio.driver.nativeapi.NativeTransactionMode native, in TransactionMode managed)
        {
            native = Of(managed);
        }

        public static void Of(out TransactionMode managed, in fr.lanbelio.driver.nativeapi.NativeTransactionMode native)
        {
            managed = Of(native);
        }

        /// <summary>
        /// Status wrappers: Of(out s, in NativeStatus.Partial) sets s to Status.Partial, and an
        /// unlisted native status sets it to OK.
        /// </summary>
        public static void Of(out fr.lanbelio.driver.nativeapi.NativeStatus native, in Status managed)
        {
            native = Of(managed);
        }

        public static void Of(out Status managed, in fr.lanbelio.driver.nativeapi.NativeStatus native)
        {
            managed = Of(native);
        }

        /// <summary>
        /// CardCapture wrappers; the two directions use different defaults, described at their
        /// switches below.
        /// </summary>
        public static void Of(out fr.lanbelio.driver.nativeapi.NativeCardCapture native, in CardCapture managed)
        {
            native = Of(managed);
        }

        public static void Of(out CardCapture managed, in fr.lanbelio.driver.nativeapi.NativeCardCapture native)
        {
            managed = Of(native);
        }

        /// <summary>
        /// LastTransactionState wrappers; since both switches fall back to NotFound, an unlisted
        /// value on either side arrives as NotFound.
        /// </summary>
        public static void Of(out fr.lanbelio.driver.nativeapi.NativeLastTransactionState native, in LastTransactionState managed)
        {
            native = Of(managed);
        }

        public static void Of(out LastTransactionState managed, in fr.lanbelio.driver.nativeapi.NativeLastTransactionState native)
        {
            managed = Of(native);
        }

        /// <summary>
        /// OK, NOK and Partial map by name; any other value, such as (Status)99, becomes OK rather
        /// than throwing.
        /// </summary>
        public static fr.lanbelio.driver.nativeapi.NativeStatus Of(Status obj)
        {
            switch (obj)
            {
                case Status.OK: return fr.lanbelio.driver.nativeapi.NativeStatus.OK;
                case Status.NOK: return fr.lanbelio.driver.nativeapi.NativeStatus.NOK;
                case Status.Partial: return fr.lanbelio.driver.nativeapi.NativeStatus.Partial;
                default: return fr.lanbelio.driver.nativeapi.NativeStatus.OK;
            }
        }

        /// <summary>
        /// The same three names map back to managed, and an unknown native status also maps to OK.
        /// </summary>
        public static Status Of(fr.lanbelio.driver.nativeapi.NativeStatus obj)
        {
            switch (obj)
            {
                case fr.lanbelio.driver.nativeapi.NativeStatus.OK: return Status.OK;
                case fr.lanbelio.driver.nativeapi.NativeStatus.NOK: return Status.NOK;
                case fr.lanbelio.driver.nativeapi.NativeStatus.Partial: return Status.Partial;
                default: return Status.OK;
            }
        }

        /// <summary>
        /// Five capture kinds map by name, for example TapPhone to native TapPhone; an unlisted
        /// value goes to native Chip.
        /// </summary>
        public static fr.lanbelio.driver.nativeapi.NativeCardCapture Of(CardCapture obj)
        {
            switch (obj)
            {
                case CardCapture.Chip: return fr.lanbelio.driver.nativeapi.NativeCardCapture.Chip;
                case CardCapture.Contactless: return fr.lanbelio.driver.nativeapi.NativeCardCapture.Contactless;
                case CardCapture.MagneticStripe: return fr.lanbelio.driver.nativeapi.NativeCardCapture.MagneticStripe;
                case CardCapture.TapPhone: return fr.lanbelio.driver.nativeapi.NativeCardCapture.TapPhone;
                case CardCapture.Other: return fr.lanbelio.driver.nativeapi.NativeCardCapture.Other;
                default: return fr.lanbelio.driver.nativeapi.NativeCardCapture.Chip;
            }
        }

        /// <summary>
        /// Native Other has no case of its own and reaches CardCapture.Other through the default,
        /// as does any unlisted native value. An unlisted managed value sent out therefore becomes
        /// Chip, while an unlisted native one comes back as Other.
        /// </summary>
        public static CardCapture Of(fr.lanbelio.driver.nativeapi.NativeCardCapture obj)
        {
            switch (obj)
            {
                case fr.lanbelio.driver.nativeapi.NativeCardCapture.Chip: return CardCapture.Chip;
                case fr.lanbelio.driver.nativeapi.NativeCardCapture.Contactless: return CardCapture.Contactless;
                case fr.lanbelio.driver.nativeapi.NativeCardCapture.MagneticStripe: return CardCapture.MagneticStripe;
                case fr.lanbelio.driver.nativeapi.NativeCardCapture.TapPhone: return CardCapture.TapPhone;
                default: return CardCapture.Other;
            }
        }

        /// <summary>
        /// Five transaction types map by name; anything else is sent as Purchase.
        /// </summary>
        public static fr.lanbelio.driver.nativeapi.NativeTransactionType Of(TransactionType obj)
        {
            switch (obj)
            {
                case TransactionType.Purchase: return fr.lanbelio.driver.nativeapi.NativeTransactionType.Purchase;
                case TransactionType.Refund: return fr.lanbelio.driver.nativeapi.NativeTransactionType.Refund;
                case TransactionType.CashAdvance: return fr.lanbelio.driver.nativeapi.NativeTransactionType.CashAdvance;
                case TransactionType.PreAuthorisation: return fr.lanbelio.driver.nativeapi.NativeTransactionType.PreAuthorisation;
                case TransactionType.PreAuthorisationCompletion: return fr.lanbelio.driver.nativeapi.NativeTransactionType.PreAuthorisationCompletion;
                default: return fr.lanbelio.driver.nativeapi.NativeTransactionType.Purchase;
            }
        }

        /// <summary>
        /// An unknown native type reads back as Purchase, so a round trip of (TransactionType)99
        /// yields Purchase, not 99.
        /// </summary>
        public static TransactionType Of(fr.lanbelio.driver.nativeapi.NativeTransactionType obj)
        {
            switch (obj)
            {
                case fr.lanbelio.driver.nativeapi.NativeTransactionType.Purchase: return TransactionType.Purchase;
                case fr.lanbelio.driver.nativeapi.NativeTransactionType.Refund: return TransactionType.Refund;
                case fr.lanbelio.driver.nativeapi.NativeTransactionType.CashAdvance: return TransactionType.CashAdvance;
                case fr.lanbelio.driver.nativeapi.NativeTransactionType.PreAuthorisation: return TransactionType.PreAuthorisation;
                case fr.lanbelio.driver.nativeapi.NativeTransactionType.PreAuthorisationCompletion: return TransactionType.PreAuthorisationCompletion;
                default: return TransactionType.Purchase;
            }
        }

        /// <summary>
        /// Four progress states map by name, with WaitingForCard as the fallback for any other
        /// value.
        /// </summary>
        public static fr.lanbelio.driver.nativeapi.NativeTransactionStatus Of(TransactionStatus obj)
        {
            switch (obj)
            {
                case TransactionStatus.WaitingForCard: return fr.lanbelio.driver.nativeapi.NativeTransactionStatus.WaitingForCard;
                case TransactionStatus.ApplicationSelection: return fr.lanbelio.driver.nativeapi.NativeTransactionStatus.ApplicationSelection;
                case TransactionStatus.PinRequired: return fr.lanbelio.driver.nativeapi.NativeTransactionStatus.PinRequired;
                case TransactionStatus.BankAuthorization: return fr.lanbelio.driver.nativeapi.NativeTransactionStatus.BankAuthorization;
                default: return fr.lanbelio.driver.nativeapi.NativeTransactionStatus.WaitingForCard;
            }
        }

        /// <summary>
        /// The reverse mapping uses the same WaitingForCard fallback.
        /// </summary>
        public static TransactionStatus Of(fr.lanbelio.driver.nativeapi.NativeTransactionStatus obj)
        {
            switch (obj)
            {
                case fr.lanbelio.driver.nativeapi.NativeTransactionStatus.WaitingForCard: return TransactionStatus.WaitingForCard;
                case fr.lanbelio.driver.nativeapi.NativeTransactionStatus.ApplicationSelection: return TransactionStatus.ApplicationSelection;
                case fr.lanbelio.driver.nativeapi.NativeTransactionStatus.PinRequired: return TransactionStatus.PinRequired;
                case fr.lanbelio.driver.nativeapi.NativeTransactionStatus.BankAuthorization: return TransactionStatus.BankAuthorization;
                default: return TransactionStatus.WaitingForCard;
            }
        }

        /// <summary>
        /// Only Direct and Dual are listed; any other value becomes Direct.
        /// </summary>
        public static fr.lanbelio.driver.nativeapi.NativeTransactionMode Of(TransactionMode obj)
        {
            switch (obj)
            {
                case TransactionMode.Direct: return fr.lanbelio.driver.nativeapi.NativeTransactionMode.Direct;
                case TransactionMode.Dual: return fr.lanbelio.driver.nativeapi.NativeTransactionMode.Dual;
                default: return fr.lanbelio.driver.nativeapi.NativeTransactionMode.Direct;
            }
        }

        /// <summary>
        /// Unknown native modes also read as Direct.
        /// </summary>
        public static TransactionMode Of(fr.lanbelio.driver.nativeapi.NativeTransactionMode obj)
        {
            switch (obj)
            {
                case fr.lanbelio.driver.nativeapi.NativeTransactionMode.Direct: return TransactionMode.Direct;
                case fr.lanbelio.driver.nativeapi.NativeTransactionMode.Dual: return TransactionMode.Dual;
                default: return TransactionMode.Direct;
            }
        }

        /// <summary>
        /// NotFound, InProgress and Finished map by name; NotFound is the fallback, so an unlisted
        /// state is reported as NotFound.
        /// </summary>
        public static fr.lanbelio.driver.nativeapi.NativeLastTransactionState Of(LastTransactionState obj)
        {
            switch (obj)
            {
                case LastTransactionState.NotFound: return fr.lanbelio.driver.nativeapi.NativeLastTransactionState.NotFound;
                case LastTransactionState.InProgress: return fr.lanbelio.driver.nativeapi.NativeLastTransactionState.InProgress;
                case LastTransactionState.Finished: return fr.lanbelio.driver.nativeapi.NativeLastTransactionState.Finished;
                default: return fr.lanbelio.driver.nativeapi.NativeLastTransactionState.NotFound;
            }
        }

        /// <summary>
        /// The same fallback applies in reverse: an unknown native state reads as NotFound.
        /// </summary>
        public static LastTransactionState Of(fr.lanbelio.driver.nativeapi.NativeLastTransactionState obj)
        {
            switch (obj)
            {
                case fr.lanbelio.driver.nativeapi.NativeLastTransactionState.NotFound: return LastTransactionState.NotFound;
                case fr.lanbelio.driver.nativeapi.NativeLastTransactionState.InProgress: return LastTransactionState.InProgress;
                case fr.lanbelio.driver.nativeapi.NativeLastTransactionState.Finished: return LastTransactionState.Finished;
                default: return LastTransactionState.NotFound;
            }
        }

        /// <summary>
        /// Five log levels map by name; unlisted values become Verbose.
        /// </summary>
        public static NativeLogLevel Of(LogLevel obj)
        {
            switch (obj)
            {
                case LogLevel.Verbose: return NativeLogLevel.Verbose;
                case LogLevel.Debug: return NativeLogLevel.Debug;
                case LogLevel.Info: return NativeLogLevel.Info;
                case LogLevel.Warning: return NativeLogLevel.Warning;
                case LogLevel.Error: return NativeLogLevel.Error;
                default: return NativeLogLevel.Verbose;
            }
        }

        /// <summary>
        /// Unknown native levels come back as Verbose, the same default as the other direction.
        /// </summary>
        public static LogLevel Of(NativeLogLevel obj)
        {
            switch (obj)
            {
                case NativeLogLevel.Verbose: return LogLevel.Verbose;
                case NativeLogLevel.Debug: return LogLevel.Debug;
                case NativeLogLevel.Info: return LogLevel.Info;
                case NativeLogLevel.Warning: return LogLevel.Warning;
                case NativeLogLevel.Error: return LogLevel.Error;
                default: return LogLevel.Verbose;
            }
        }
    }
}
