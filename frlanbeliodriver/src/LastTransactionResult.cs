/*
 * Returned by getLastTransaction: a state plus separate fields for a transaction, cancellation or
 * gift-card reservation result.
 */
namespace fr.lanbelio.driver
{
    public class LastTransactionResult
    {
        public LastTransactionState lastTransactionState;
        public TransactionResult transactionResult;
        public CancellationResult cancellationResult;
        public GiftCardReservationResult giftCardReservationResult;
    }
}
