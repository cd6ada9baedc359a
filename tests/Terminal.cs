/*
 * Test helpers: Terminal builds the ECR configuration and opens a Driver on the local address,
 * applying diagnostic options first when they are given. RecordingLogger and RecordingHandler
 * capture what the driver reports, so tests can assert on it afterwards or react from inside a
 * callback.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using fr.lanbelio.driver;
using Xunit;

namespace DriverTests
{
    /// <summary>
    /// A Driver over the native stand-in, opened as the ECR Simulator opens it.
    /// </summary>
    static class Terminal
    {
        public const string Address = "127.0.0.1:7778";

        public static EcrConfiguration Ecr()
        {
            return new EcrConfiguration { ecrId = "ECR7", poiId = "POI9", cashierId = "C1", providerId = "Shop", appName = "Tests" };
        }

        /// <summary>
        /// Diagnostic options are applied before open, so the card and balance they set are in
        /// place for the first operation.
        /// </summary>
        public static Driver Open(RecordingLogger logger = null, string diagnosticOptions = null)
        {
            Driver driver = new Driver(logger ?? new RecordingLogger());
            if (diagnosticOptions != null)
            {
                driver.setDiagnosticOptions(diagnosticOptions);
            }
            driver.open(Ecr(), new PoiConfiguration { address = Address, tc1 = 10000 });
            return driver;
        }

        public static TransactionParams Purchase(long amount)
        {
            return new TransactionParams { type = TransactionType.Purchase, amount = amount, currency = 978, ecrTransactionId = "E1" };
        }
    }

    class RecordingLogger : ILogger
    {
        /// <summary>
        /// A ConcurrentQueue, because the driver can log from a blocking call running on a Task
        /// while WaitFor reads the lines from the test thread.
        /// </summary>
        public readonly ConcurrentQueue<(LogLevel level, string message)> Lines = new ConcurrentQueue<(LogLevel, string)>();

        public void log(LogLevel logLevel, string message)
        {
            Lines.Enqueue((logLevel, message));
        }

        /// <summary>
        /// Polls for up to 10000 ms and then fails with the missing text, instead of hanging if the
        /// line never arrives.
        /// </summary>
        public void WaitFor(string text)
        {
            Assert.True(SpinWait.SpinUntil(() => Lines.Any(l => l.message.Contains(text)), 10000), "no log line: " + text);
        }
    }

    class RecordingHandler : ITransactionHandler
    {
        public readonly List<TransactionStatus> Statuses = new List<TransactionStatus>();
        public ITransactionRuntime Runtime;
        public IntermediateTransactionResult Intermediate;
        public long DualAmountGiven;
        /// <summary>
        /// The default hooks do nothing, so each test sets only the one it needs. OnStatus runs
        /// after the status has been recorded.
        /// </summary>
        public Action<TransactionStatus> OnStatus = status => { };
        public Action<MutableDualTransactionParams> OnDual = mutableParams => { };

        public void onTransactionStarted(ITransactionRuntime runtime)
        {
            Runtime = runtime;
        }

        public void onTransactionStatus(TransactionStatus status)
        {
            Statuses.Add(status);
            OnStatus(status);
        }

        public void onDualProcessing(IntermediateTransactionResult intermediateTransactionResult, MutableDualTransactionParams mutableDualTransactionParams)
        {
            Intermediate = intermediateTransactionResult;
            // The amount is captured before OnDual runs, so it holds the value the driver passed
            // in, not the one the hook writes.
            DualAmountGiven = mutableDualTransactionParams.amount;
            OnDual(mutableDualTransactionParams);
        }
    }
}
