namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Result codes of the native driver calls; each error number is the ErrorNumber of the
    /// exception that ExceptionFactory raises for it.
    /// </summary>
    public enum NativeErrorNumber : int
    {
        NoError = 0,
        InternalError = 1,
        ParamIsNullError = 100,
        NotImplementedError = 101,
        TransportConnectFailureError = 102,
        TransportDisconnectFailureError = 103,
        TransportConnectionBrokenError = 104,
        TransportReceiveTimeoutError = 105,
        TransportReceiveMalformedDataError = 106,
        PoiIsBusyError = 107,
        DriverNotOpenError = 108,
        MessageFormatError = 109,
        InvalidCallError = 110,
    }
}
