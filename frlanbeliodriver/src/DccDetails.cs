/*
 * DCC offered and used flags plus the DCC amount and currency, attached to TransactionResult.
 */
using System;

namespace fr.lanbelio.driver
{
    public class DccDetails
    {
        public Boolean dccOffered;
        public Boolean dccUsed;
        public Int64 dccAmount;
        public int dccCurrency;
    }
}
