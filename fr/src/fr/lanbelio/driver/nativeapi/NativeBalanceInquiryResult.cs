/*
 * Mirrors the balance inquiry result that the driver fills in place: ToManaged copies status,
 * amount, currency and the nested card data into a BalanceInquiryResult, FromManaged copies them
 * back, and NativeFini releases the driver strings, all of which sit in the card data.
 */
using System.Runtime.InteropServices;

namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Native BalanceInquiryResult, filled by balanceInquiry.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class NativeBalanceInquiryResult : INativeStruct, IConvertiableToManaged<BalanceInquiryResult>, IConvertiableFromManaged<BalanceInquiryResult>
    {
        public NativeStatus status;
        public long amount;
        public int currency;
        /// <summary>
        /// Initialised with the object so ToManaged, FromManaged and NativeFini can all reach into
        /// it without a null check.
        /// </summary>
        public NativeCardData cardData = new NativeCardData();

        public int NativeInit()
        {
            // Nothing to prepare beyond the zeroed fields of a new instance, so it always reports
            // NoError.
            return (int)NativeErrorNumber.NoError;
        }

        public void NativeFini()
        {
            // Status, amount and currency are plain values; only the card data holds driver
            // memory.
            cardData.NativeFini();
        }

        public BalanceInquiryResult ToManaged()
        {
            BalanceInquiryResult managed = new BalanceInquiryResult();
            NativeConversion.Of(out managed.status, status);
            NativeConversion.Of(out managed.amount, amount);
            NativeConversion.Of(out managed.currency, currency);
            managed.cardData = cardData.ToManaged();
            return managed;
        }

        /// <summary>
        /// A null managed value leaves the struct as NativeInit left it.
        /// </summary>
        public void FromManaged(BalanceInquiryResult managed)
        {
            if (managed == null)
            {
                return;
            }
            NativeConversion.Of(out status, managed.status);
            NativeConversion.Of(out amount, managed.amount);
            NativeConversion.Of(out currency, managed.currency);
            cardData.FromManaged(managed.cardData);
        }
    }
}
