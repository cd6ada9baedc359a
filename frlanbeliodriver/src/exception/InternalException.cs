/*
 * Carries error number 1 and an optional message that defaults to null.
 */
namespace fr.lanbelio.driver.exception
{
    public class InternalException : DriverGenericException
    {
        public new static readonly int ErrorNumber = 1;

	    public InternalException(string message = null) : base(ErrorNumber, message) {}
    }
}
