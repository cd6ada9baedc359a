/*
 * Outcome of processTransaction and processCheckTransaction, also held by LastTransactionResult:
 * final parameters, terminal transaction id, card data, status, response and authorization codes,
 * receipts, signature and offline flags, DCC details, and merchant and terminal ids.
 */
using System;

namespace fr.lanbelio.driver
{
    public class TransactionResult
    {
        public TransactionParams finalTransactionParams;
		public string terminalTransactionId;
        public CardData cardData;
        public Status status;
        public string responseCode;
        public string authorizationCode;
        public string cashierReceipt;
        public string customerReceipt;
        public Boolean signatureRequired;
		public Boolean forcedOffline;
		public DccDetails dccDetails;
		public string privateData;
		public string issuerOption;
		public string parBank;
		public string merchantId;
		public string terminalId;
    }
}
