/*
 * Holds the outcome of balanceInquiry: status, amount, currency code and card data.
 */
using System;

namespace fr.lanbelio.driver
{
    public class BalanceInquiryResult
    {
        public Status status;
        public Int64 amount;
        public int currency;
        public CardData cardData;
    }
}
