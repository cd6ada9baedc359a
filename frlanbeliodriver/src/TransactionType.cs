/*
 * Kind of transaction, set in TransactionParams.type.
 */
namespace fr.lanbelio.driver
{
    public enum TransactionType : int
    {
        Purchase,
        Refund,
        CashAdvance,
        PreAuthorisation,
        PreAuthorisationCompletion
    }
}
