/*
 * Maps each LogLevel to a one-letter tag: V, D, I, W or E. Any other value, such as an
 * out-of-range int cast to LogLevel, throws InvalidCallException with that numeric value in its
 * message.
 */
using fr.lanbelio.driver.exception;

namespace fr.lanbelio.driver
{
	public static class LogLevelExtensions
	{
		public static char ToChar(this LogLevel logLevel)
		{
			switch (logLevel)
			{
				case LogLevel.Verbose:
					return 'V'; 
				case LogLevel.Debug:
					return 'D';
				case LogLevel.Info:
					return 'I'; 
				case LogLevel.Warning:
					return 'W'; 
				case LogLevel.Error:
					return 'E'; 
				default:
					throw new InvalidCallException(string.Format("Unsupported LogLevel value: [{0}].", (int)logLevel));
			}
		}
	}
}
