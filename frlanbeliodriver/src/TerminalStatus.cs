/*
 * Returned by testConnection: general status, serial number, pending transaction count and store
 * code.
 */
namespace fr.lanbelio.driver
{
    public class TerminalStatus
    {
		public Status generalStatus;
		public string serialNumber;
		public int pendingTransactions;
		public string storeCode;
    }
}
