using System;
using System.Runtime.InteropServices;
using fr.lanbelio.driver.nativeapi;
using In = System.Runtime.InteropServices.InAttribute;
using Out = System.Runtime.InteropServices.OutAttribute;
using System.Reflection.Emit;

namespace fr.lanbelio.driver
{
    /// <summary>
    /// The main entry point for interacting with the Lanbelio terminal driver.
    /// </summary>
    public class Driver : IDriver, IDisposable
    {
        /// <summary>
        /// Handle to the native driver context. It is zero once Dispose has run, and every native
        /// call below passes it through.
        /// </summary>
        private IntPtr nativeCtx;
        /// <summary>
        /// The delegate is kept in a field so it lives as long as the Driver. If native code still
        /// holds the function pointer after the delegate has been collected, the log callback would
        /// run into freed memory.
        /// </summary>
        private readonly NativeDriver.LogDelegate logDelegateInstance;
        private readonly ILogger Logger;

        /// <summary>
        /// Native code calls this for log messages. It receives the Driver that EcrDrv_new was
        /// given and a UTF-8 string pointer. When no logger was supplied, the message is dropped.
        /// </summary>
        private static void LogHandler(Driver ctx, NativeLogLevel level, IntPtr message)
        {
            if (ctx.Logger != null)
            {
                ctx.Logger.log(NativePrimitivesConversion.Of(level), ConversionBase.FromUtf8(message));
            }
        }

#pragma warning disable CS0429 // Unreachable expression code detected
        /// <summary>
        /// This switch turns on the console tracing helpers below. While it is false, logFnBegin,
        /// logFnEnd and log write nothing.
        /// </summary>
        static readonly bool localLogEnabled = false;
#pragma warning restore CS0429 // Unreachable expression code detected

        private static void logFnBegin()
        {
            if (localLogEnabled)
            {
                ConsoleLog.Begin(0);
            }
        }

        private static void logFnEnd()
        {
            if (localLogEnabled)
            {
                ConsoleLog.End(0);
            }
        }

        private static void log(string message)
        {
            if (localLogEnabled)
            {
                ConsoleLog.D(message);
            }
        }

        /// <summary>
        /// These static callback delegates are stored in static fields so they are never collected
        /// while native code may still call them. Each transaction handler struct points at these
        /// same instances.
        /// </summary>
        private static readonly NativeDriver.OnTransactionStartedDelegate g_onTransactionStartedDelegate = OnTransactionStartedDelegateImpl;

        /// <summary>
        /// Class that wraps native runtime.
        /// </summary>
        private class TransactionRuntime : ITransactionRuntime
        {
            private readonly NativeDriver.NativeTransactionRuntime Runtime;
            private readonly IntPtr Ctx;
            public TransactionRuntime(NativeDriver.NativeTransactionRuntime runtime, IntPtr ctx)
            {
                Runtime = runtime;
                Ctx = ctx;
            }
            public void abort()
            {
                logFnBegin();
                log("Calling abort()");
                Runtime.abort(Ctx);
                log("returned from abort()");
                logFnEnd();
            }
        };
        /// <summary>
        /// Native delegate wrapper for ITransactionHandler.onTransactionStarted.
        /// </summary>
        /// <param name="transactionHandler">The transaction handler.</param>
        /// <param name="transactionRuntimeStruct">The transaction runtime structure.</param>
        /// <returns>Stub result which can be ignored and always returns the same value.</returns>
        private static int OnTransactionStartedDelegateImpl(IntPtr ctx, ITransactionHandler transactionHandler, NativeDriver.NativeTransactionRuntime transactionRuntimeStruct)
        {
            int STUB_RESULT = 111;

            logFnBegin();

            if (transactionHandler != null)
            {
                try
                {
                    transactionHandler.onTransactionStarted(new TransactionRuntime(transactionRuntimeStruct, ctx));
                }
                catch (Exception e)
                {
                    log("Catched Exception: " + e);
                }
            }
            logFnEnd();
            return STUB_RESULT;
        }

        private static readonly NativeDriver.OnTransactionStatusDelegate g_onTransactionStatusDelegate = OnTransactionStatusDelegateImpl;

        /// <summary>
        /// Native delegate wrapper for ITransactionHandler.onTransactionStatus.
        /// </summary>
        /// <param name="handler">The transaction handler.</param>
        /// <param name="status">Transaction status.</param>
        /// <returns>Stub result which can be ignored and always returns the same value.</returns>
        private static int OnTransactionStatusDelegateImpl(IntPtr ctx, ITransactionHandler handler, TransactionStatus status)
        {
            int STUB_RESULT = 222;

            logFnBegin();
            log("status=" + status.ToString());
            if (handler != null)
            {
                try
                {
                    handler.onTransactionStatus(status);
                }
                catch (Exception e)
                {
                    log("Catched Exception: " + e);
                }
            }
            logFnEnd();
            return STUB_RESULT;
        }

        private static readonly NativeDriver.OnDualProcessingDelegate g_onDualProcessingDelegate = OnDualProcessingDelegateImpl;

        /// <summary>
        /// Native delegate wrapper for ITransactionHandler.onDualProcessing.
        /// </summary>
        /// <param name="handler">The transaction handler.</param>
        /// <param name="intermediateTransactionResult">The intermediate transaction result.</param>
        /// <param name="transactionParams">Transaction params which can be replaced by the result of this function.</param>
        /// <returns>Stub result which can be ignored and always returns the same value.</returns>
        private static int OnDualProcessingDelegateImpl(
            IntPtr ctx, ITransactionHandler handler,
            NativeIntermediateTransactionResult intermediateTransactionResult,
            [@In, @Out] NativeMutableDualTransactionParams nativeMutableDualTransactionParams
        )
        {
            int STUB_RESULT = 333;

            logFnBegin();
            if (handler != null)
            {
                try
                {
                    MutableDualTransactionParams transactionParams = nativeMutableDualTransactionParams.ToManaged();
                    handler.onDualProcessing(intermediateTransactionResult.ToManaged(), transactionParams);
                    nativeMutableDualTransactionParams.FromManaged(transactionParams);
                }
                catch (Exception e)
                {
                    log("Catched Exception: " + e);
                }
            }
            logFnEnd();
            return STUB_RESULT;
        }

        /// <summary>
        /// Every native call sends its result code through here. ExceptionFactory turns error codes
        /// into exceptions.
        /// </summary>
        private static void ThrowOnResultError(in int result)
        {
            log("Result of native function: " + result.ToString());
            ExceptionFactory.ThrowIfError(result);
        }

        /// <summary>
        /// Creates the native context and registers the log callback. A mismatch between the native
        /// API version and the wrapper API version is only logged, so construction still succeeds.
        /// </summary>
        public Driver(ILogger logger)
        {
            logFnBegin();

            Logger = logger;
            logDelegateInstance = new NativeDriver.LogDelegate(LogHandler);
            // Passing this gives the native side the context argument that LogHandler later
            // receives.
            nativeCtx = NativeDriver.EcrDrv_new(logDelegateInstance, this);

            SoftwareVersion driverSoftwareVersion = Metadata.GetDriverSoftwareVersion();

            if (getApiVersion() != driverSoftwareVersion.Api)
            {
                // No rethrow
                Logger?.log(LogLevel.Error,
                    $"EcrDrv: versions mismatch: Core API version: [{getApiVersion()}], " +
                    $"Wrapper API version: [{driverSoftwareVersion.Api}]. " +
                    $"The library may work unstable!");
            }

            logFnEnd();
        }

        /// <summary>
        /// Opens connection with transaction terminal.
        /// This function should be called first before any other driver call except
        /// <see cref="getApiVersion"/>,
        /// <see cref="getCoreVersion"/>.
        /// The driver initializes connection with the specified configuration. During the
        /// initialization it also checks correctness of the configuration and connectivity
        /// with the terminal and throws an exception if anything fails, so it is a perfect
        /// place to validate configuration before using it with other functions.
        /// </summary>
        /// <param name="ecrConfiguration">ECR configuration.</param>
        /// <param name="poiConfiguration">POI configuration.</param>
        public void open(EcrConfiguration ecrConfiguration, PoiConfiguration poiConfiguration)
        {
            // Native copies of both configurations are released right after the call and before
            // the result is checked. That way they are freed even when ThrowOnResultError throws.
            var nativeEcrConfiguration = NativeDisposable.Of(ecrConfiguration);
            var nativePoiConfiguration = NativeDisposable.Of(poiConfiguration);

            int result = NativeDriver.EcrDrv_Open(
                nativeCtx, nativeEcrConfiguration.Obj, nativePoiConfiguration.Obj
            );

            nativeEcrConfiguration.Dispose();
            nativePoiConfiguration.Dispose();

            ThrowOnResultError(result);
        }

        /// <summary>
        /// Closes connection with transaction terminal.
        /// The driver closes connection with the transaction terminal. It also restores TCP
        /// connectivity or unlocks Bluetooth port so it can be used by other programs.
        /// </summary>
        public void close()
        {
            int result = NativeDriver.EcrDrv_Close(nativeCtx);
            ThrowOnResultError(result);
        }

        /// <summary>
        /// Tests connection with transaction terminal.
        /// The driver sends a setup command to the terminal and checks is connection is alive.
        /// If connection with POI terminal is not alive, the driver attempts to resync it.
        /// </summary>
        /// <returns>Terminal status in case of successful call, exception in case of errors.</returns>
        public TerminalStatus testConnection()
        {
            var nativeTerminalStatus = NativeDisposable.Of(new NativeTerminalStatus());
            int result = NativeDriver.EcrDrv_TestConnection(nativeCtx, nativeTerminalStatus.Obj);
            // On an error the terminal status buffer is released here, on success by
            // ToManagedAndDispose.
            if (result != 0) nativeTerminalStatus.Dispose();
            ThrowOnResultError(result);

            return nativeTerminalStatus.ToManagedAndDispose();
        }

        // Delegates wrapper


        /// <summary>
        /// Processes transaction.
        /// If driver can't connect to the terminal, it throws a connection error exception. If
        /// transaction is started successfully but no data are available, terminal provides an
        /// error.
        /// </summary>
        /// <param name="transactionParams">Transaction params.</param>
        /// <param name="transactionHandler">Transaction handler.</param>
        /// <returns>Transaction result.</returns>
        public TransactionResult processTransaction(
            TransactionParams transactionParams,
            ITransactionHandler transactionHandler
        )
        {
            var nativeTransactionResult = NativeDisposable.Of(new NativeTransactionResult());
            var nativeTransactionParams = NativeDisposable.Of(transactionParams);
            // The handler struct only carries the static callback delegates. The managed
            // transactionHandler is passed separately and is handed back to each callback as its
            // handler argument.
            var nativeTransactionHandler = new NativeDriver.NativeTransactionHandler();
            nativeTransactionHandler.onTransactionStartedDelegate = g_onTransactionStartedDelegate;
            nativeTransactionHandler.onTransactionStatusDelegate = g_onTransactionStatusDelegate;
            nativeTransactionHandler.onDualProcessingDelegate = g_onDualProcessingDelegate;

            log("calling EcrDrv_ProcessTransaction()");
            int result = NativeDriver.EcrDrv_ProcessTransaction(
                nativeCtx,
                nativeTransactionParams.Obj,
                nativeTransactionHandler,
                transactionHandler,
                nativeTransactionResult.Obj
            );
            log("returned from EcrDrv_ProcessTransaction()");

            // The params are freed before the error check. The result buffer is disposed here on an
            // error, and when it is converted on success.
            nativeTransactionParams.Dispose();
            if (result != 0) nativeTransactionResult.Dispose();

            ThrowOnResultError(result);

            return nativeTransactionResult.ToManagedAndDispose();
        }

        /// <summary>
        /// Aborts the current transaction.
        /// The driver tries to abort the current transaction. If connection with the terminal is
        /// secured, the transaction is aborted.
        /// </summary>
        public void abortProcessingTransaction()
        {
            int result = NativeDriver.EcrDrv_abortProcessingTransaction(nativeCtx);
            ThrowOnResultError(result);
        }

        /// <summary>
        /// Processes check transaction.
        /// This function only returns EMV check code in transaction result's <b>privateData</b> field.
        /// Value of <b>privateData</b> must be interpreted as specified in GIC_Genericspecif_v13_2_final.pdf
        /// document on page 194.
        /// </summary>
        /// <param name="transactionParams">Transaction params. Only currency field is
        /// taken from this structure. Other provided fields are ignored and processed as zero / empty.</param>
        /// <param name="checkParams">Check params.</param>
        /// <returns>Transaction result. <b>privateData</b> field may have a value if EMV check was successfully
        /// performed and terminal returned a code.</returns>
        public TransactionResult processCheckTransaction(TransactionParams transactionParams, CheckParams checkParams)
        {
            var nativeTransactionResult = NativeDisposable.Of(new NativeTransactionResult());
            var nativeTransactionParams = NativeDisposable.Of(transactionParams);
            var nativeCheckParams = NativeDisposable.Of(checkParams);

            log("calling EcrDrv_processCheckTransaction()");
            int result = NativeDriver.EcrDrv_processCheckTransaction(
                nativeCtx,
                nativeTransactionParams.Obj,
                nativeCheckParams.Obj,
                nativeTransactionResult.Obj
            );
            log("returned from EcrDrv_processCheckTransaction()");

            nativeTransactionParams.Dispose();
            nativeCheckParams.Dispose();
            if (result != 0) nativeTransactionResult.Dispose();

            ThrowOnResultError(result);

            return nativeTransactionResult.ToManagedAndDispose();
        }

        /// <summary>
        /// Returns information about last transaction.
        /// If connection with the terminal is secured, driver provides a transaction id of the
        /// last transaction. If transaction id is not equal to the expected one,
        /// <see cref="getLastTransaction"/> function can be used to retrieve a
        /// transaction result.
        /// </summary>
        /// <returns>Last transaction result.</returns>
        public LastTransactionResult getLastTransaction()
        {
            var nativeLastTransactionResult = NativeDisposable.Of(new NativeLastTransactionResult());
            int result = NativeDriver.EcrDrv_getLastTransaction(nativeCtx, nativeLastTransactionResult.Obj);
            if (result != 0) nativeLastTransactionResult.Dispose();

            ThrowOnResultError(result);
            return nativeLastTransactionResult.ToManagedAndDispose();
        }

        /// <summary>
        /// Queries information about an account.
        /// This function sends a query for account balance to the terminal.
        /// </summary>
        /// <param name="accountId">Account ID. Can be <c>null</c> for default account.</param>
        /// <returns>Balance inquiry result.</returns>
        public BalanceInquiryResult balanceInquiry(string accountId)
        {
            // A null accountId selects the default account, as the summary states.
            var nativeAccountId = NativeDisposable.Of(accountId);
            var nativeBalanceInquiryResult = NativeDisposable.Of(new NativeBalanceInquiryResult());

            int result = NativeDriver.EcrDrv_balanceInquiry(nativeCtx, nativeAccountId.Ptr, nativeBalanceInquiryResult.Obj);

            // The native account id string is released before the error check, so it is freed even
            // on failure.
            nativeAccountId.Dispose();
            if (result != 0) nativeBalanceInquiryResult.Dispose();

            ThrowOnResultError(result);

            return nativeBalanceInquiryResult.ToManagedAndDispose();
        }

        /// <summary>
        /// Query card data.
        /// This function can be used when some card related business logic is needed outside a
        /// payment transaction. For example to load / do inquiry on a loyalty card. Terminal
        /// will read card data, attempt to retrieve loyalty id and display a message if card is
        /// in the blacklist. It is also possible to call functions
        /// <see cref="abortGettingCardData"/> during card data
        /// reading.
        /// </summary>
        /// <returns>Card data.</returns>
        public CardData getCardData()
        {
            var nativeCardData = NativeDisposable.Of(new NativeCardData());
            var result = NativeDriver.EcrDrv_getCardData(nativeCtx, nativeCardData.Obj);
            if (result != 0) nativeCardData.Dispose();

            ThrowOnResultError(result);

            return nativeCardData.ToManagedAndDispose();
        }

        /// <summary>
        /// Aborts getting card data.
        /// </summary>
        public void abortGettingCardData()
        {
            int result = NativeDriver.EcrDrv_abortGettingCardData(nativeCtx);
            ThrowOnResultError(result);
        }

        /// <summary>
        /// Changes the PIN code of a payment application.
        /// This function only works when requested by the payment application by
        /// response code "14". Otherwise POI refuses such request. This function asks a user to
        /// present his card to the terminal when needed, then starts PIN change procedure.
        /// </summary>
        /// <returns>Result of PIN change operation.</returns>
        public PinChangeResult pinChange()
        {
            var nativePinChangeResult = NativeDisposable.Of(new NativePinChangeResult());
            int result = NativeDriver.EcrDrv_pinChange(nativeCtx, nativePinChangeResult.Obj);
            if (result != 0) nativePinChangeResult.Dispose();

            ThrowOnResultError(result);

            return nativePinChangeResult.ToManagedAndDispose();
        }

        /// <summary>
        /// Aborts a PIN change operation.
        /// </summary>
        public void abortPinChange()
        {
            int result = NativeDriver.EcrDrv_abortPinChange(nativeCtx);
            ThrowOnResultError(result);
        }

        /// <summary>
        /// Cancels a transaction described by cancellationParams. The native params are freed
        /// before the result is checked.
        /// </summary>
        public CancellationResult transactionCancellation(CancellationParams cancellationParams)
        {
            var nativeCancellationParams = NativeDisposable.Of(cancellationParams);
            var nativeCancellationResult = NativeDisposable.Of(new NativeCancellationResult());

            int result = NativeDriver.EcrDrv_transactionCancellation(
                nativeCtx, nativeCancellationParams.Obj, nativeCancellationResult.Obj
            );

            nativeCancellationParams.Dispose();
            if (result != 0) nativeCancellationResult.Dispose();

            ThrowOnResultError(result);

            return nativeCancellationResult.ToManagedAndDispose();
        }

        /// <summary>
        /// Starts terminal activation. The timeout is passed through to native code unchanged.
        /// </summary>
        public TerminalActivationResult activateTerminal(int timeout)
        {
            var nativeTerminalActivationResult = NativeDisposable.Of(new NativeTerminalActivationResult());

            var result = NativeDriver.EcrDrv_activateTerminal(nativeCtx, timeout, nativeTerminalActivationResult.Obj);
            if (result != 0) nativeTerminalActivationResult.Dispose();

            ThrowOnResultError(result);

            return nativeTerminalActivationResult.ToManagedAndDispose();
        }

        /// <summary>
        /// Starts a terminal update. The timeout is passed through to native code unchanged.
        /// </summary>
        public TerminalUpdateResult updateTerminal(int timeout)
        {
            var nativeTerminalUpdateResult = NativeDisposable.Of(new NativeTerminalUpdateResult());
            int result = NativeDriver.EcrDrv_updateTerminal(nativeCtx, timeout, nativeTerminalUpdateResult.Obj);
            if (result != 0) nativeTerminalUpdateResult.Dispose();

            ThrowOnResultError(result);

            return nativeTerminalUpdateResult.ToManagedAndDispose();
        }

        /// <summary>
        /// Reserves an amount on a gift card.
        /// </summary>
        public GiftCardReservationResult giftCardReservation(GiftCardReservationParams giftCardReservationParams)
        {
            var nativeGiftCardReservationParams = NativeDisposable.Of(giftCardReservationParams);
            var nativeGiftCardReservationResult = NativeDisposable.Of(new GiftCardReservationResult());

            int result = NativeDriver.EcrDrv_giftCardReservation(nativeCtx, nativeGiftCardReservationParams.Obj, nativeGiftCardReservationResult.Obj);

            nativeGiftCardReservationParams.Dispose();
            if (result != 0) nativeGiftCardReservationResult.Dispose();

            ThrowOnResultError(result);

            return nativeGiftCardReservationResult.ToManagedAndDispose();
        }

        /// <summary>
        /// Passes a diagnostic option string to the native driver. The native copy is freed before
        /// the result is checked.
        /// </summary>
        public void setDiagnosticOptions(string diagnosticOptions)
        {
            var nativeDiagnosticOptions = NativeDisposable.Of(diagnosticOptions);
            int result = NativeDriver.EcrDrv_setDiagnosticOptions(nativeCtx, nativeDiagnosticOptions.Ptr);
            nativeDiagnosticOptions.Dispose();
            ThrowOnResultError(result);
        }

        /// <summary>
        /// Retrieves driver API version.
        /// Use this function to check whether installed driver expects the same
        /// protocol version that driver's wrapper. If versions are different,
        /// some functions may fail. GetApiVersion is safe to call at any
        /// point.
        /// </summary>
        /// <returns>API version</returns>
        public int getApiVersion()
        {
            return NativeDriver.EcrDrv_getApiVersion();
        }

        /// <summary>
        /// Retrieves driver core version.
        /// </summary>
        /// <returns>Driver core version</returns>
        public string getCoreVersion()
        {
            // When the native version pointer is null, this returns "unknown".
            return Marshal.PtrToStringAnsi(NativeDriver.EcrDrv_getVersion()) ?? "unknown";
        }

        /// <summary>
        /// Retrieves full driver version.
        /// Built as full core version + (wrapper core version) if driver wrapper
        /// version and native libraries are different (useful for debug purposes).
        /// </summary>
        /// <returns>Driver version</returns>
        public string getVersion()
        {
            string coreVersion = getCoreVersion();
            SoftwareVersion driverSoftwareVersion = Metadata.GetDriverSoftwareVersion();

            // The native core version is appended in parentheses whenever the API version or the
            // full core version differs from the wrapper metadata. For example, a wrapper version
            // W with core version C gives "W(C)".
            if (driverSoftwareVersion.Api != getApiVersion() ||
                coreVersion != driverSoftwareVersion.FullCore)
            {
                return driverSoftwareVersion.FullWrapper + "(" + coreVersion + ")";
            }

            return driverSoftwareVersion.FullWrapper;
        }


        /// <summary>
        /// Destroys the native context at most once, because the handle is zeroed afterwards. The
        /// finalizer and Dispose both reach this, and it runs the same way whether disposing is
        /// true or false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {

            if (nativeCtx != IntPtr.Zero)
            {
                NativeDriver.EcrDrv_destroy(nativeCtx);
                nativeCtx = IntPtr.Zero;
            }
        }

        ~Driver()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
