/*
 * Carries error number 107 from its static ErrorNumber and takes no message.
 */
namespace fr.lanbelio.driver.exception
{
    public class PoiIsBusyException : DriverGenericException
    {
        public new static readonly int ErrorNumber = 107;
        public PoiIsBusyException() : base(ErrorNumber) { }
    }
}
