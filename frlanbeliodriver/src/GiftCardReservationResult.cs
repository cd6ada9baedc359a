/*
 * Result of giftCardReservation: status, amount, currency, merchant and reference ids, validity
 * date, both transaction ids and both receipts; LastTransactionResult can also hold one.
 */
using System;

namespace fr.lanbelio.driver
{
    public class GiftCardReservationResult
    {
        public Status status;
        public Int64 amount;
        public int currency;
        public string merchantId;
        public string euronetReference;
        public string providerReference;
        public string validityDate;
        public string ecrTransactionId;
        public string terminalTransactionId;
        public string cashierReceipt;
        public string customerReceipt;
    }
}
