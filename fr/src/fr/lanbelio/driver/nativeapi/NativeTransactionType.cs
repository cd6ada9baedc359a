namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Native twin of TransactionType.
    /// </summary>
    public enum NativeTransactionType : int
    {
        Purchase,
        Refund,
        CashAdvance,
        PreAuthorisation,
        PreAuthorisationCompletion,
    }
}
