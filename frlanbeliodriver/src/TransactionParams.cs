/*
 * Input to processTransaction and processCheckTransaction: type, mode, amount, tip, cashback, ids,
 * reference, currency, cashier and merchant option; TransactionResult holds one as
 * finalTransactionParams.
 */
using System;

namespace fr.lanbelio.driver
{
    public class TransactionParams
    {
		public TransactionType type;
		public TransactionMode mode;
		public Int64 amount;
		public Int64 amountTip;
		public Int64 amountCashback;
		public string ecrTransactionId;
		public string transactionReference;
		public int currency;
		public string cashierId;
		public string merchantOption;
    }
}
