/*
 * Gathers everything the driver reports for a finished transaction. This covers the final request
 * parameters, card data and DCC details as nested structs, a status, two flags and ten pointers
 * into driver memory. ToManaged builds a new TransactionResult by converting each nested struct
 * and copying every other value. NativeFini frees the same pointers and passes each nested struct
 * to its own NativeFini.
 */
using System;
using System.Runtime.InteropServices;

namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Native TransactionResult, filled by processTransaction and processCheckTransaction.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class NativeTransactionResult : INativeStruct, IConvertiableToManaged<TransactionResult>
    {
        /// <summary>
        /// The three nested structs are created with the object, so NativeFini and ToManaged can
        /// call into them without null checks.
        /// </summary>
        public NativeTransactionParams finalTransactionParams = new NativeTransactionParams();
        public IntPtr terminalTransactionId;
        public NativeCardData cardData = new NativeCardData();
        public NativeStatus status;
        public IntPtr responseCode;
        public IntPtr authorizationCode;
        public IntPtr cashierReceipt;
        public IntPtr customerReceipt;
        /// <summary>
        /// By default both bools are marshaled as 4-byte BOOLs, so each takes an int's width in the
        /// native layout.
        /// </summary>
        public bool signatureRequired;
        public bool forcedOffline;
        public NativeDccDetails dccDetails = new NativeDccDetails();
        public IntPtr privateData;
        public IntPtr issuerOption;
        public IntPtr parBank;
        public IntPtr merchantId;
        public IntPtr terminalId;

        public int NativeInit()
        {
            return (int)NativeErrorNumber.NoError;
        }

        /// <summary>
        /// Releases in field order, and each nested struct frees its own pointers. Freeing leaves
        /// the fields holding the old pointers, so ToManaged must run before this.
        /// </summary>
        public void NativeFini()
        {
            finalTransactionParams.NativeFini();
            NativeDriver.Free(terminalTransactionId);
            cardData.NativeFini();
            NativeDriver.Free(responseCode);
            NativeDriver.Free(authorizationCode);
            NativeDriver.Free(cashierReceipt);
            NativeDriver.Free(customerReceipt);
            dccDetails.NativeFini();
            NativeDriver.Free(privateData);
            NativeDriver.Free(issuerOption);
            NativeDriver.Free(parBank);
            NativeDriver.Free(merchantId);
            NativeDriver.Free(terminalId);
        }

        public TransactionResult ToManaged()
        {
            TransactionResult managed = new TransactionResult();
            // Nested structs convert through their own ToManaged into new managed objects rather
            // than through NativeConversion.
            managed.finalTransactionParams = finalTransactionParams.ToManaged();
            NativeConversion.Of(ref managed.terminalTransactionId, terminalTransactionId);
            managed.cardData = cardData.ToManaged();
            NativeConversion.Of(out managed.status, status);
            NativeConversion.Of(ref managed.responseCode, responseCode);
            NativeConversion.Of(ref managed.authorizationCode, authorizationCode);
            NativeConversion.Of(ref managed.cashierReceipt, cashierReceipt);
            NativeConversion.Of(ref managed.customerReceipt, customerReceipt);
            NativeConversion.Of(out managed.signatureRequired, signatureRequired);
            NativeConversion.Of(out managed.forcedOffline, forcedOffline);
            managed.dccDetails = dccDetails.ToManaged();
            NativeConversion.Of(ref managed.privateData, privateData);
            NativeConversion.Of(ref managed.issuerOption, issuerOption);
            NativeConversion.Of(ref managed.parBank, parBank);
            NativeConversion.Of(ref managed.merchantId, merchantId);
            NativeConversion.Of(ref managed.terminalId, terminalId);
            return managed;
        }
    }
}
