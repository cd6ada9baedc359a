/*
 * Sink for driver log messages, each tagged with a LogLevel.
 */
namespace fr.lanbelio.driver
{
	public interface ILogger
	{
		void log(LogLevel logLevel, string message);
	}
}
