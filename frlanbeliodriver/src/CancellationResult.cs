/*
 * Result of transactionCancellation, echoing its parameters with a status and both receipts.
 */
namespace fr.lanbelio.driver
{
    public class CancellationResult
    {
        public CancellationParams cancellationParams;
        public Status status;
        public string cashierReceipt;
        public string customerReceipt;
    }
}
