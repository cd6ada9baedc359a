/*
 * Progress steps sent to ITransactionHandler.onTransactionStatus.
 */
namespace fr.lanbelio.driver
{
    public enum TransactionStatus : int
    {
        WaitingForCard,
        ApplicationSelection,
        PinRequired,
        BankAuthorization
    }
}
