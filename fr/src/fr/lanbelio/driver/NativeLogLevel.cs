namespace fr.lanbelio.driver
{
    /// <summary>
    /// Log levels as the native driver passes them to the log callback.
    /// </summary>
    public enum NativeLogLevel : int
    {
        Verbose,
        Debug,
        Info,
        Warning,
        Error,
    }
}
