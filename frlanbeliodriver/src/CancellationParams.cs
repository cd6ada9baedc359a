/*
 * Input to transactionCancellation: ECR and terminal transaction ids, amount, currency, cashier id
 * and check data.
 */
using System;

namespace fr.lanbelio.driver
{
    public class CancellationParams
    {
        public string ecrTransactionId;
        public string terminalTransactionId;
        public Int64 amount;
        public int currency;
        public string cashierId;
        public CheckParams checkParams;        
    }
}
