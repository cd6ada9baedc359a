namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Native twin of TransactionMode.
    /// </summary>
    public enum NativeTransactionMode : int
    {
        Direct,
        Dual,
    }
}
