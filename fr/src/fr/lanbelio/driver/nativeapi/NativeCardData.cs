/*
 * Mirrors the card data the driver reports, either from getCardData or nested inside results that
 * carry a card. The driver fills the fields, ToManaged copies them into a CardData, FromManaged
 * writes a CardData back, and NativeFini releases the six string pointers.
 */
using System;
using System.Runtime.InteropServices;

namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Native CardData, filled by getCardData and nested in the results that carry a card.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class NativeCardData : INativeStruct, IConvertiableToManaged<CardData>, IConvertiableFromManaged<CardData>
    {
        /// <summary>
        /// An enum with an int base, so it matches a native int field.
        /// </summary>
        public NativeCardCapture cardCapture;
        /// <summary>
        /// These pointers, down to applicationId except for loyaltyErrorFlag, are UTF-8 C strings
        /// in driver memory or zero, and this struct owns them.
        /// </summary>
        public IntPtr extractedPan;
        public IntPtr panSequenceNumber;
        public IntPtr bankId;
        public IntPtr loyaltyId;
        /// <summary>
        /// By default a bool field marshals as a 4-byte Win32 BOOL, so the native field must be
        /// that width.
        /// </summary>
        public bool loyaltyErrorFlag;
        public IntPtr schema;
        public IntPtr applicationId;

        public int NativeInit()
        {
            // No preparation is needed; a new instance starts with zero pointers and values.
            return (int)NativeErrorNumber.NoError;
        }

        public void NativeFini()
        {
            // Frees every string pointer; cardCapture and loyaltyErrorFlag hold no memory.
            NativeDriver.Free(extractedPan);
            NativeDriver.Free(panSequenceNumber);
            NativeDriver.Free(bankId);
            NativeDriver.Free(loyaltyId);
            NativeDriver.Free(schema);
            NativeDriver.Free(applicationId);
        }

        public CardData ToManaged()
        {
            CardData managed = new CardData();
            NativeConversion.Of(out managed.cardCapture, cardCapture);
            // ToManaged reads the strings but leaves them owned here, so NativeFini must still run
            // after conversion.
            NativeConversion.Of(ref managed.extractedPan, extractedPan);
            NativeConversion.Of(ref managed.panSequenceNumber, panSequenceNumber);
            NativeConversion.Of(ref managed.bankId, bankId);
            NativeConversion.Of(ref managed.loyaltyId, loyaltyId);
            NativeConversion.Of(out managed.loyaltyErrorFlag, loyaltyErrorFlag);
            NativeConversion.Of(ref managed.schema, schema);
            NativeConversion.Of(ref managed.applicationId, applicationId);
            return managed;
        }

        /// <summary>
        /// A null managed value leaves the struct as NativeInit left it.
        /// </summary>
        public void FromManaged(CardData managed)
        {
            if (managed == null)
            {
                return;
            }
            // The pointers written here are the ones NativeFini releases later.
            NativeConversion.Of(out cardCapture, managed.cardCapture);
            NativeConversion.Of(ref extractedPan, managed.extractedPan);
            NativeConversion.Of(ref panSequenceNumber, managed.panSequenceNumber);
            NativeConversion.Of(ref bankId, managed.bankId);
            NativeConversion.Of(ref loyaltyId, managed.loyaltyId);
            NativeConversion.Of(out loyaltyErrorFlag, managed.loyaltyErrorFlag);
            NativeConversion.Of(ref schema, managed.schema);
            NativeConversion.Of(ref applicationId, managed.applicationId);
        }
    }
}
