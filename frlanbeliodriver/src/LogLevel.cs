/*
 * Severity passed to ILogger.log, declared from Verbose to Error.
 */
namespace fr.lanbelio.driver
{
    public enum LogLevel : int
    {
		Verbose,
		Debug,
		Info,
		Warning,
		Error,
    }
}
