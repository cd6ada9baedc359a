/*
 * Raised with error number 108, taken from its static ErrorNumber and passed to the base
 * constructor.
 */
namespace fr.lanbelio.driver.exception
{
    public class DriverNotOpenException : DriverGenericException
    {
        public new static readonly int ErrorNumber = 108;
        public DriverNotOpenException() : base(ErrorNumber) { }
    }
}
