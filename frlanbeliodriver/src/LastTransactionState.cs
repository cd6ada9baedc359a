/*
 * State of the last transaction, as reported in LastTransactionResult.
 */
namespace fr.lanbelio.driver
{
    public enum LastTransactionState : int
    {
        NotFound,
        InProgress,
        Finished
    }
}
