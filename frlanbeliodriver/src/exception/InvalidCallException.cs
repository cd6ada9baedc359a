/*
 * Carries error number 110 and an optional message; LogLevelExtensions.ToChar throws it for
 * unknown levels.
 */
namespace fr.lanbelio.driver.exception
{
    public class InvalidCallException : DriverGenericException
    {
	    public new static readonly int ErrorNumber = 110;

		public InvalidCallException(string message = null) : base(ErrorNumber, message) {}
    }
}
