/*
 * Base exception that carries an integer error number, readable through ErrorNumber and appended
 * to the ToString output. Each shown subclass passes a fixed number; InvalidCallException, for
 * example, passes 110.
 */
namespace fr.lanbelio.driver.exception
{
    public class DriverGenericException : System.Exception
    {
        public DriverGenericException(int errorNumber) { mErrorNumber = errorNumber; }
        public DriverGenericException(int errorNumber, string message) : base(message) { mErrorNumber = errorNumber; }

        public override string ToString() { return base.ToString() + " Error number: " + mErrorNumber; }

        public int ErrorNumber { get { return mErrorNumber; } }

        private int mErrorNumber;
    }
}
