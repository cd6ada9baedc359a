/*
 * Writes each log message to the console, prefixed by its level's character in square brackets.
 */
using System;

namespace fr.lanbelio.driver
{
    public class ConsoleLogger : ILogger
    {
        public void log(LogLevel logLevel, string message)
        {
            Console.WriteLine("[" + logLevel.ToChar().ToString() + "]" + message);
        }
    }
}
