/*
 * Maps an integer result code from the native driver onto an exception. Zero returns quietly, each
 * known NativeErrorNumber value raises its matching exception type, and any other nonzero code
 * raises DriverGenericException carrying the raw number. NativeDisposableBase.Init passes the
 * result of NativeInit through it.
 */
using fr.lanbelio.driver.exception;
using fr.lanbelio.driver.nativeapi;

namespace fr.lanbelio.driver
{
    internal class ExceptionFactory
    {
        /// <summary>
        /// Returns normally only for a result of zero; every other value ends in a throw.
        /// </summary>
        public static void ThrowIfError(int result)
        {
            if (result == 0)
                return;

            switch ((NativeErrorNumber) result)
            {
                case NativeErrorNumber.InternalError:
                    throw new InternalException();
                case NativeErrorNumber.ParamIsNullError:
                    throw new ParamIsNullException();
                case NativeErrorNumber.NotImplementedError:
                    throw new NotImplementedDriverException();
                case NativeErrorNumber.TransportConnectFailureError:
                    throw new TransportConnectFailureException();
                case NativeErrorNumber.TransportDisconnectFailureError:
                    throw new TransportDisconnectFailureException();
                case NativeErrorNumber.TransportConnectionBrokenError:
                    throw new TransportConnectionBrokenException();
                case NativeErrorNumber.TransportReceiveTimeoutError:
                    throw new TransportReceiveTimeoutException();
                case NativeErrorNumber.TransportReceiveMalformedDataError:
                    throw new TransportReceiveMalformedDataException();
                case NativeErrorNumber.PoiIsBusyError:
                    throw new PoiIsBusyException();
                case NativeErrorNumber.DriverNotOpenError:
                    throw new DriverNotOpenException();
                case NativeErrorNumber.MessageFormatError:
                    throw new MessageFormatException();
                case NativeErrorNumber.InvalidCallError:
                    throw new InvalidCallException();
                // Any nonzero code without a case above lands here, and the raw number is passed
                // on so it is not lost.
                default:
                    throw new DriverGenericException(result);
            }
        }
    
    }
}
