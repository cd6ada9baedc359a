/*
 * Carries error number 101, passed from its static ErrorNumber to the base constructor.
 */
namespace fr.lanbelio.driver.exception
{
    public class NotImplementedDriverException : DriverGenericException
    {
        public new static readonly int ErrorNumber = 101;
        public NotImplementedDriverException() : base(ErrorNumber) { }
    }
}
