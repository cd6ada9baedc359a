/*
 * Result of pinChange: status and customer receipt.
 */
using System;

namespace fr.lanbelio.driver
{
    public class PinChangeResult
    {
        public Status status;
        public String customerReceipt;
    }
}
