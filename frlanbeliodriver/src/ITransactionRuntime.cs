/*
 * Handle passed to onTransactionStarted; its abort is obsolete, superseded by
 * IDriver.abortProcessingTransaction.
 */
using System;

namespace fr.lanbelio.driver
{
    [Obsolete(" This is deprecated and replaced with {@link IDriver#abortProcessingTransaction()}")]
    public interface ITransactionRuntime
    {
        [Obsolete(" This is deprecated and replaced with {@link IDriver#abortProcessingTransaction()}")]
        void abort() ;
    }
}
