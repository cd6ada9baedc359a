/*
 * Carries error number 106, passed from its static ErrorNumber to the base constructor.
 */
namespace fr.lanbelio.driver.exception
{
    public class TransportReceiveMalformedDataException : DriverGenericException
    {
        public new static readonly int ErrorNumber = 106;
        public TransportReceiveMalformedDataException() : base(ErrorNumber) { }
    }
}
