/*
 * Carries error number 100 from its static ErrorNumber and takes no message.
 */
namespace fr.lanbelio.driver.exception
{
    public class ParamIsNullException : DriverGenericException
    {
        public new static readonly int ErrorNumber = 100;
        public ParamIsNullException() : base(ErrorNumber) { }
    }
}
