/*
 * Groups twelve public string fields with no methods or logic, so every value starts as null.
 */
namespace privoto
{
    class OtherFieldsDummyClass
    {
        public string status;
        public string responseCode;
        public string authorizationCode;
        /// <summary>
        /// A string, not a bool, so no value format is checked.
        /// </summary>
        public string signatureRequired;
        public string forcedOffline;
        public string privateData;
        public string issuerOption;
        public string parBank;
        public string merchantId;
        public string terminalId;
        public string lastTransactionState;
        public string terminalTransactionId;
    }
}
