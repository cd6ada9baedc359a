/*
 * Carries error number 102, passed from its static ErrorNumber to the base constructor.
 */
namespace fr.lanbelio.driver.exception
{
    public class TransportConnectFailureException : DriverGenericException
    {
        public new static readonly int ErrorNumber = 102;
        public TransportConnectFailureException() : base(ErrorNumber) { }
    }
}
