/*
 * Carries a gift card reservation request in native layout: an amount, a currency code and four
 * driver strings. FromManaged fills it from GiftCardReservationParams, ToManaged reads it back,
 * and NativeFini releases the strings.
 */
using System;
using System.Runtime.InteropServices;

namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Native GiftCardReservationParams.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class NativeGiftCardReservationParams : INativeStruct, IConvertiableToManaged<GiftCardReservationParams>, IConvertiableFromManaged<GiftCardReservationParams>
    {
        /// <summary>
        /// With sequential layout amount sits at offsets 0 to 7 and currency at 8 to 11; in a
        /// 64-bit process cardId1 starts at 16, after four bytes of padding.
        /// </summary>
        public long amount;
        public int currency;
        /// <summary>
        /// These four pointers are UTF-8 C strings in driver memory or zero, owned by this struct.
        /// </summary>
        public IntPtr cardId1;
        public IntPtr cardId2;
        public IntPtr productType;
        public IntPtr ecrTransactionId;

        public int NativeInit()
        {
            // Nothing to prepare; all fields start at zero.
            return (int)NativeErrorNumber.NoError;
        }

        public void NativeFini()
        {
            // Only the four string pointers are released; amount and currency are plain values.
            NativeDriver.Free(cardId1);
            NativeDriver.Free(cardId2);
            NativeDriver.Free(productType);
            NativeDriver.Free(ecrTransactionId);
        }

        public GiftCardReservationParams ToManaged()
        {
            GiftCardReservationParams managed = new GiftCardReservationParams();
            NativeConversion.Of(out managed.amount, amount);
            NativeConversion.Of(out managed.currency, currency);
            // The strings are read, not taken over, so NativeFini must still release them after
            // ToManaged.
            NativeConversion.Of(ref managed.cardId1, cardId1);
            NativeConversion.Of(ref managed.cardId2, cardId2);
            NativeConversion.Of(ref managed.productType, productType);
            NativeConversion.Of(ref managed.ecrTransactionId, ecrTransactionId);
            return managed;
        }

        /// <summary>
        /// A null managed value leaves the struct as NativeInit left it.
        /// </summary>
        public void FromManaged(GiftCardReservationParams managed)
        {
            if (managed == null)
            {
                return;
            }
            NativeConversion.Of(out amount, managed.amount);
            NativeConversion.Of(out currency, managed.currency);
            // The pointers written here replace any held before and are released by NativeFini.
            NativeConversion.Of(ref cardId1, managed.cardId1);
            NativeConversion.Of(ref cardId2, managed.cardId2);
            NativeConversion.Of(ref productType, managed.productType);
            NativeConversion.Of(ref ecrTransactionId, managed.ecrTransactionId);
        }
    }
}
