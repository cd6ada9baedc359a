/*
 * Amount and merchant option that onDualProcessing receives as public, writable fields.
 */
using System;

namespace fr.lanbelio.driver
{
    public class MutableDualTransactionParams
    {
		public Int64 amount;
		public string merchantOption;
    }
}
