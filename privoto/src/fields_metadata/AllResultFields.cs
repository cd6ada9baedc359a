/*
 * Gives every result box a compile-checked name: nameof returns the field's own identifier, so
 * each value is exactly the field name and a rename changes both together. The set of public
 * fields is itself data, because code walking them treats each one as a box to reach. Adding,
 * removing or hiding a field therefore changes which boxes that walk touches.
 */
namespace privoto.fields_metadata
{
    /// <summary>
    /// One field for each result_..._TextBox of MainWindow, named as the box and holding its name.
    /// ResultSetter.Clear and NotApplicable walk the public fields to reach every result box.
    /// The two receipt fields are internal, so that walk leaves the receipt boxes alone: they
    /// accumulate, and only "Clear receipts" and "Auto clear receipts" empty them.
    /// </summary>
    public class AllResultFields
    {
        /// <summary>
        /// The first ten names follow the fields of NativeTransactionParams in the same order.
        /// </summary>
        public const string type = nameof(type);
        public const string mode = nameof(mode);
        public const string amount = nameof(amount);
        public const string amountTip = nameof(amountTip);
        public const string amountCashback = nameof(amountCashback);
        public const string ecrTransactionId = nameof(ecrTransactionId);
        public const string transactionReference = nameof(transactionReference);
        public const string currency = nameof(currency);
        public const string cashierId = nameof(cashierId);
        public const string merchantOption = nameof(merchantOption);
        public const string cardCapture = nameof(cardCapture);
        public const string extractedPan = nameof(extractedPan);
        public const string panSequenceNumber = nameof(panSequenceNumber);
        public const string bankId = nameof(bankId);
        public const string loyaltyId = nameof(loyaltyId);
        public const string loyaltyErrorFlag = nameof(loyaltyErrorFlag);
        public const string schema = nameof(schema);
        public const string applicationId = nameof(applicationId);
        public const string dccOffered = nameof(dccOffered);
        public const string dccUsed = nameof(dccUsed);
        public const string dccAmount = nameof(dccAmount);
        public const string dccCurrency = nameof(dccCurrency);
        /// <summary>
        /// status through terminalId carry the same names as NativeTransactionResult fields, though
        /// not in its order. The two receipt names it also has sit at the end as internal
        /// constants.
        /// </summary>
        public const string status = nameof(status);
        public const string responseCode = nameof(responseCode);
        public const string authorizationCode = nameof(authorizationCode);
        public const string terminalTransactionId = nameof(terminalTransactionId);
        public const string signatureRequired = nameof(signatureRequired);
        public const string forcedOffline = nameof(forcedOffline);
        public const string privateData = nameof(privateData);
        public const string issuerOption = nameof(issuerOption);
        public const string parBank = nameof(parBank);
        public const string merchantId = nameof(merchantId);
        public const string terminalId = nameof(terminalId);
        public const string euronetReference = nameof(euronetReference);
        public const string providerReference = nameof(providerReference);
        public const string validityDate = nameof(validityDate);
        public const string checkTrack = nameof(checkTrack);
        public const string rlmcCode = nameof(rlmcCode);
        /// <summary>
        /// This has the same name as the field of NativeLastTransactionResult.
        /// </summary>
        public const string lastTransactionState = nameof(lastTransactionState);
        /// <summary>
        /// const values are copied into any assembly that uses them at compile time, so a change
        /// here reaches other assemblies only after they are rebuilt.
        /// </summary>
        internal const string cashierReceipt = nameof(cashierReceipt);
        internal const string customerReceipt = nameof(customerReceipt);
    }
}
