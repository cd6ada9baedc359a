/*
 * Transaction parameters and card data handed to onDualProcessing.
 */
namespace fr.lanbelio.driver
{
    public class IntermediateTransactionResult
    {
        public TransactionParams transactionParams;
        public CardData cardData;
    }
}
