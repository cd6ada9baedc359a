namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Native twin of Status.
    /// </summary>
    public enum NativeStatus : int
    {
        OK,
        NOK,
        Partial,
    }
}
