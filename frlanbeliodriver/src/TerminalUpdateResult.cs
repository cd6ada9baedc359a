/*
 * Result of updateTerminal: success flag and error message.
 */
namespace fr.lanbelio.driver
{
    public class TerminalUpdateResult
    {
		public bool success;
		public string errorMessage;
    }
}
