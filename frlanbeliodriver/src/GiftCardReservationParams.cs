/*
 * Input to giftCardReservation: amount, currency, two card ids, product type and the ECR
 * transaction id.
 */
using System;

namespace fr.lanbelio.driver
{
    public class GiftCardReservationParams
    {
        public Int64 amount;
        public int currency;
        public string cardId1;
        public string cardId2;
        public string productType;
        public string ecrTransactionId;
    }
}
