namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Native twin of LastTransactionState.
    /// </summary>
    public enum NativeLastTransactionState : int
    {
        NotFound,
        InProgress,
        Finished,
    }
}
