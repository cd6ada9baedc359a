/*
 * Carries error number 104, passed from its static ErrorNumber to the base constructor.
 */
namespace fr.lanbelio.driver.exception
{
    public class TransportConnectionBrokenException : DriverGenericException
    {
        public new static readonly int ErrorNumber = 104;
        public TransportConnectionBrokenException() : base(ErrorNumber) { }
    }
}
