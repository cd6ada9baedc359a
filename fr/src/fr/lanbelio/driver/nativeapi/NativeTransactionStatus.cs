namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Native twin of TransactionStatus.
    /// </summary>
    public enum NativeTransactionStatus : int
    {
        WaitingForCard,
        ApplicationSelection,
        PinRequired,
        BankAuthorization,
    }
}
