/*
 * Carries error number 105, passed from its static ErrorNumber to the base constructor.
 */
namespace fr.lanbelio.driver.exception
{
    public class TransportReceiveTimeoutException : DriverGenericException
    {
        public new static readonly int ErrorNumber = 105;
        public TransportReceiveTimeoutException() : base(ErrorNumber) { }
    }
}
