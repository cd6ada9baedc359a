/*
 * Callbacks for processTransaction: start, progress statuses, and a dual-processing hook whose
 * MutableDualTransactionParams carry an editable amount and merchant option.
 */
namespace fr.lanbelio.driver
{
    public interface ITransactionHandler
    {
        void onTransactionStarted(ITransactionRuntime runtime);
        void onTransactionStatus(TransactionStatus status);
        void onDualProcessing(IntermediateTransactionResult intermediateTransactionResult, MutableDualTransactionParams mutableDualTransactionParams);
    }
}
