/*
 * Checks rules the operations share: calls on a driver that was never opened, a busy terminal
 * while a transaction runs, and balance limits on purchases and refunds. It also checks how native
 * error numbers map to exception types through ExceptionFactory.ThrowIfError.
 */
using System;
using System.Collections.Generic;
using fr.lanbelio.driver;
using fr.lanbelio.driver.exception;
using Xunit;

namespace DriverTests
{
    /// <summary>
    /// The rules and error paths that the driver's jobs rest on.
    /// </summary>
    public class DriverRuleTests
    {
        /// <summary>
        /// On a driver that was never opened, each listed call throws DriverNotOpenException, close
        /// included, and the close failure is logged at Error with error number 108 and its name.
        /// setDiagnosticOptions still succeeds before open, which Terminal.Open relies on.
        /// </summary>
        [Fact]
        public void EveryTerminalCallNeedsAnOpenDriver()
        {
            RecordingLogger logger = new RecordingLogger();
            using (Driver driver = new Driver(logger))
            {
                List<Action> calls = new List<Action>
                {
                    () => driver.testConnection(),
                    () => driver.processTransaction(Terminal.Purchase(1), null),
                    () => driver.abortProcessingTransaction(),
                    () => driver.processCheckTransaction(Terminal.Purchase(1), new CheckParams()),
                    () => driver.getCardData(),
                    () => driver.abortGettingCardData(),
                    () => driver.pinChange(),
                    () => driver.abortPinChange(),
                    () => driver.transactionCancellation(new CancellationParams()),
                    () => driver.getLastTransaction(),
                    () => driver.balanceInquiry(null),
                    () => driver.activateTerminal(0),
                    () => driver.updateTerminal(0),
                    () => driver.giftCardReservation(new GiftCardReservationParams()),
                    () => driver.close(),
                };
                foreach (Action call in calls)
                {
                    Assert.Throws<DriverNotOpenException>(call);
                }
                Assert.Contains(logger.Lines, l => l.level == LogLevel.Error && l.message == "close: error 108 (DriverNotOpen)");
                driver.setDiagnosticOptions("card=none");
            }
        }

        /// <summary>
        /// While processTransaction is inside its BankAuthorization callback, testConnection on the
        /// same driver throws PoiIsBusyException. getLastTransaction still answers at that point
        /// and reports InProgress, and testConnection works again once the transaction returns.
        /// </summary>
        [Fact]
        public void ARunningOperationMakesThePoiBusyButLeavesTheLastTransactionReadable()
        {
            using (Driver driver = Terminal.Open())
            {
                Exception busy = null;
                LastTransactionState stateDuringRun = LastTransactionState.NotFound;
                RecordingHandler handler = new RecordingHandler();
                handler.OnStatus = status =>
                {
                    if (status == TransactionStatus.BankAuthorization)
                    {
                        // Record.Exception keeps the exception inside the callback, so the
                        // transaction can finish and the check runs after it returns.
                        busy = Record.Exception(() => driver.testConnection());
                        stateDuringRun = driver.getLastTransaction().lastTransactionState;
                    }
                };

                Assert.Equal(Status.OK, driver.processTransaction(Terminal.Purchase(10), handler).status);
                Assert.IsType<PoiIsBusyException>(busy);
                Assert.Equal(LastTransactionState.InProgress, stateDuringRun);
                Assert.Equal(Status.OK, driver.testConnection().generalStatus);
            }
        }

        /// <summary>
        /// With a balance of 1000, a 1500 purchase is declined with 51 and nothing is debited. A
        /// 500 refund then credits the account to 1500, after which the same 1500 purchase is
        /// approved.
        /// </summary>
        [Fact]
        public void APurchaseOverTheBalanceIsDeclinedAndARefundCredits()
        {
            using (Driver driver = Terminal.Open(null, "balance=1000"))
            {
                TransactionResult declined = driver.processTransaction(Terminal.Purchase(1500), null);
                Assert.Equal(Status.NOK, declined.status);
                Assert.Equal("51", declined.responseCode);
                Assert.Contains("DECLINED 51", declined.cashierReceipt);
                Assert.Equal(1000, driver.balanceInquiry(null).amount);

                TransactionParams refund = Terminal.Purchase(500);
                refund.type = TransactionType.Refund;
                Assert.Equal(Status.OK, driver.processTransaction(refund, null).status);
                Assert.Equal(1500, driver.balanceInquiry(null).amount);
                Assert.Equal(Status.OK, driver.processTransaction(Terminal.Purchase(1500), null).status);
            }
        }

        /// <summary>
        /// Passes each listed number to ThrowIfError and checks the exception type and that
        /// ToString ends with the number. An unlisted number such as 999 becomes
        /// DriverGenericException, and 0 throws nothing.
        /// </summary>
        [Theory]
        [InlineData(1, typeof(InternalException))]
        [InlineData(100, typeof(ParamIsNullException))]
        [InlineData(101, typeof(NotImplementedDriverException))]
        [InlineData(102, typeof(TransportConnectFailureException))]
        [InlineData(103, typeof(TransportDisconnectFailureException))]
        [InlineData(104, typeof(TransportConnectionBrokenException))]
        [InlineData(105, typeof(TransportReceiveTimeoutException))]
        [InlineData(106, typeof(TransportReceiveMalformedDataException))]
        [InlineData(107, typeof(PoiIsBusyException))]
        [InlineData(108, typeof(DriverNotOpenException))]
        [InlineData(109, typeof(MessageFormatException))]
        [InlineData(110, typeof(InvalidCallException))]
        [InlineData(999, typeof(DriverGenericException))]
        public void EachNativeErrorNumberSurfacesAsItsException(int errorNumber, Type exceptionType)
        {
            Exception thrown = Record.Exception(() => ExceptionFactory.ThrowIfError(errorNumber));
            Assert.IsType(exceptionType, thrown);
            Assert.EndsWith("Error number: " + errorNumber, thrown.ToString());
            ExceptionFactory.ThrowIfError(0);
        }
    }
}
