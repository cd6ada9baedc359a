/*
 * Carries error number 103, passed from its static ErrorNumber to the base constructor.
 */
namespace fr.lanbelio.driver.exception
{
    public class TransportDisconnectFailureException : DriverGenericException
    {
        public new static readonly int ErrorNumber = 103;
        public TransportDisconnectFailureException() : base(ErrorNumber) { }
    }
}
