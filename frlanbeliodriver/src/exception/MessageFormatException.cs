/*
 * Carries error number 109 from its static ErrorNumber and takes no message.
 */
namespace fr.lanbelio.driver.exception
{
    public class MessageFormatException : DriverGenericException
    {
        public new static readonly int ErrorNumber = 109;
        public MessageFormatException() : base(ErrorNumber) { }
    }
}
