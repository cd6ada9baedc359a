/*
 * Exercises each public operation of Driver end to end and asserts on the returned result objects,
 * the RecordingHandler callbacks and the RecordingLogger lines. Most tests start from
 * Terminal.Open, which hands back a driver already opened on the local address. Side effects are
 * proved by reading the account back with balanceInquiry(null): the tests take the default card's
 * balance as 100000 and expect purchases, refunds and cancellations to move it. Two tests start a
 * blocking read on a Task, wait for the driver's "waiting for a card" log line and then abort from
 * the test thread. Every driver is disposed through using.
 */
using System;
using System.Threading.Tasks;
using fr.lanbelio.driver;
using fr.lanbelio.driver.exception;
using Xunit;

namespace DriverTests
{
    /// <summary>
    /// One test for each job of the driver, run as its users run it: new Driver(logger) over the
    /// native stand-in.
    /// </summary>
    public class DriverJobTests
    {
        /// <summary>
        /// Compares the three version strings the driver reports with
        /// Metadata.GetDriverSoftwareVersion. It also shows that constructing the driver alone,
        /// without open, already logs an Info line that starts with the core version, and that no
        /// Error line is logged.
        /// </summary>
        [Fact]
        public void VersionsMatchTheWrapperAndNativeLogLinesReachTheLogger()
        {
            RecordingLogger logger = new RecordingLogger();
            using (Driver driver = new Driver(logger))
            {
                SoftwareVersion wrapper = Metadata.GetDriverSoftwareVersion();
                Assert.Equal(wrapper.Api, driver.getApiVersion());
                Assert.Equal(wrapper.FullCore, driver.getCoreVersion());
                Assert.Equal(wrapper.FullWrapper, driver.getVersion());
                // StartsWith rather than Equal, so the line may carry more text after the core
                // version.
                Assert.Contains(logger.Lines, l => l.level == LogLevel.Info && l.message.StartsWith("new: driver core " + wrapper.FullCore));
                Assert.DoesNotContain(logger.Lines, l => l.level == LogLevel.Error);
            }
        }

        /// <summary>
        /// Checks that close ends the session, so that terminal calls then throw
        /// DriverNotOpenException. It also checks that the same Driver can be opened again after
        /// close, and that open rejects a null PoiConfiguration.
        /// </summary>
        [Fact]
        public void OpenAndCloseStartAndEndTheSession()
        {
            using (Driver driver = Terminal.Open())
            {
                // close runs inside the using block, so Dispose later runs on the driver that the
                // next lines reopen.
                driver.close();
                Assert.Throws<DriverNotOpenException>(() => driver.testConnection());
                driver.open(Terminal.Ecr(), new PoiConfiguration { address = Terminal.Address });
                driver.testConnection();
                // A null logger is accepted by the constructor; the null check that fires here is
                // on open's second argument.
                using (Driver other = new Driver(null))
                {
                    Assert.Throws<ParamIsNullException>(() => other.open(Terminal.Ecr(), null));
                }
            }
        }

        /// <summary>
        /// Reads the terminal status right after open and again after one purchase made with no
        /// handler. The pending count goes from 0 to 1, so the approved purchase is counted as
        /// pending on the terminal.
        /// </summary>
        [Fact]
        public void TestConnectionReportsTheTerminal()
        {
            using (Driver driver = Terminal.Open())
            {
                TerminalStatus status = driver.testConnection();
                Assert.Equal(Status.OK, status.generalStatus);
                Assert.Matches("^SN[0-9A-F]{8}$", status.serialNumber);
                // ECR7 is the ecrId set in Terminal.Ecr, so the store code echoes the ECR's id.
                Assert.Equal("ECR7", status.storeCode);
                Assert.Equal(0, status.pendingTransactions);

                // A null handler is allowed, and the purchase runs without any callbacks.
                driver.processTransaction(Terminal.Purchase(100), null);
                Assert.Equal(1, driver.testConnection().pendingTransactions);
            }
        }

        /// <summary>
        /// A direct Purchase of 1234 with the default card is approved with response code 00 and
        /// carries the default card's masked PAN. The merchant and terminal ids come from
        /// providerId and poiId in Terminal.Ecr, and both receipts are marked with their copy name.
        /// </summary>
        [Fact]
        public void DirectPurchaseIsApprovedWithItsCallbacksAndReceipts()
        {
            using (Driver driver = Terminal.Open())
            {
                RecordingHandler handler = new RecordingHandler();
                TransactionResult result = driver.processTransaction(Terminal.Purchase(1234), handler);

                Assert.Equal(Status.OK, result.status);
                Assert.Equal("00", result.responseCode);
                Assert.Matches("^[0-9]{6}$", result.authorizationCode);
                Assert.Equal(1234, result.finalTransactionParams.amount);
                Assert.Equal("E1", result.finalTransactionParams.ecrTransactionId);
                Assert.Equal("400012******1234", result.cardData.extractedPan);
                Assert.Equal("VISA", result.cardData.schema);
                Assert.False(result.dccDetails.dccOffered);
                Assert.Equal(("Shop", "POI9"), (result.merchantId, result.terminalId));
                // The receipt shows the amount 1234 as 12.34, with two decimal places, followed by
                // the numeric currency code 978.
                Assert.Contains("12.34 978", result.cashierReceipt);
                Assert.Contains("CASHIER COPY", result.cashierReceipt);
                Assert.Contains("CUSTOMER COPY", result.customerReceipt);
                // Runtime is only set in onTransactionStarted, so a non-null value proves that
                // callback ran.
                Assert.NotNull(handler.Runtime);
                // The list is compared exactly, so a missing, extra or reordered status makes the
                // test fail.
                Assert.Equal(new[] { TransactionStatus.WaitingForCard, TransactionStatus.ApplicationSelection,
                    TransactionStatus.PinRequired, TransactionStatus.BankAuthorization }, handler.Statuses);
                // The purchase was debited: the default account starts at 100000, and 100000 -
                // 1234 leaves 98766.
                Assert.Equal(100000 - 1234, driver.balanceInquiry(null).amount);
            }
        }

        /// <summary>
        /// In Dual mode the driver calls onDualProcessing after reading the card, passing the
        /// original parameters. The transaction then completes with whatever amount and merchant
        /// option the handler leaves in the mutable parameters.
        /// </summary>
        [Fact]
        public void DualTransactionGoesOnWithTheAmountAndMerchantOptionTheHandlerLeaves()
        {
            using (Driver driver = Terminal.Open())
            {
                RecordingHandler handler = new RecordingHandler();
                // OnDual runs inside onDualProcessing after DualAmountGiven has been recorded, so
                // the handler first records 1234 and then overwrites it with 999.
                handler.OnDual = mutableParams =>
                {
                    mutableParams.amount = 999;
                    mutableParams.merchantOption = "TABLE 4";
                };
                TransactionParams transactionParams = Terminal.Purchase(1234);
                transactionParams.mode = TransactionMode.Dual;
                transactionParams.merchantOption = "first";

                TransactionResult result = driver.processTransaction(transactionParams, handler);

                // Trace: 1234 goes in, and the handler records 1234 while the intermediate result
                // still carries the merchant option "first". The final result then carries 999 and
                // "TABLE 4", the receipt prints the new option, and the balance drops by 999
                // rather than 1234.
                Assert.Equal(1234, handler.DualAmountGiven);
                Assert.Equal("first", handler.Intermediate.transactionParams.merchantOption);
                Assert.Equal("400012******1234", handler.Intermediate.cardData.extractedPan);
                Assert.Equal(Status.OK, result.status);
                Assert.Equal(999, result.finalTransactionParams.amount);
                Assert.Equal("TABLE 4", result.finalTransactionParams.merchantOption);
                Assert.Contains("OPTION TABLE 4", result.customerReceipt);
                Assert.Equal(100000 - 999, driver.balanceInquiry(null).amount);
            }
        }

        /// <summary>
        /// Aborts a purchase of 500 at ApplicationSelection from inside the status callback, once
        /// through the runtime and once through the driver. Either way the result is NOK with
        /// response code 17, BankAuthorization is never reported, and the balance stays at 100000.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AbortFromACallbackEndsTheTransactionNok(bool throughRuntime)
        {
            using (Driver driver = Terminal.Open())
            {
                RecordingHandler handler = new RecordingHandler();
                handler.OnStatus = status =>
                {
                    // Only ApplicationSelection triggers the abort; the early return lets
                    // WaitingForCard pass untouched.
                    if (status != TransactionStatus.ApplicationSelection)
                    {
                        return;
                    }
                    if (throughRuntime)
                    {
                        // This relies on onTransactionStarted having stored the runtime before the
                        // first status callback arrives.
                        handler.Runtime.abort();
                    }
                    else
                    {
                        // This calls back into the same driver whose processTransaction is still
                        // running.
                        driver.abortProcessingTransaction();
                    }
                };

                TransactionResult result = driver.processTransaction(Terminal.Purchase(500), handler);

                Assert.Equal(Status.NOK, result.status);
                Assert.Equal("17", result.responseCode);
                Assert.DoesNotContain(TransactionStatus.BankAuthorization, handler.Statuses);
                Assert.Equal(100000, driver.balanceInquiry(null).amount);
            }
        }

        /// <summary>
        /// A check transaction of 5000 returns OK, and its final parameters keep currency 978 but
        /// come back with amount 0 and a null ecrTransactionId. privateData is a three-digit code,
        /// and a second call with the same inputs returns the same code, so the code is repeatable
        /// for the same inputs.
        /// </summary>
        [Fact]
        public void CheckTransactionKeepsTheCurrencyAndComputesTheCode()
        {
            using (Driver driver = Terminal.Open())
            {
                TransactionParams transactionParams = new TransactionParams { amount = 5000, currency = 978, ecrTransactionId = "X" };
                CheckParams checkParams = new CheckParams { checkTrack = "0123456789", rlmcCode = "45" };

                TransactionResult result = driver.processCheckTransaction(transactionParams, checkParams);

                Assert.Equal(Status.OK, result.status);
                Assert.Equal(978, result.finalTransactionParams.currency);
                Assert.Equal(0, result.finalTransactionParams.amount);
                Assert.Null(result.finalTransactionParams.ecrTransactionId);
                Assert.Matches("^[0-9]{3}$", result.privateData);
                Assert.Equal(result.privateData, driver.processCheckTransaction(transactionParams, checkParams).privateData);
            }
        }

        /// <summary>
        /// Reads the card set through the diagnostic options. The PAN is masked to its first six
        /// and last four digits, so 5412345678901234 becomes 541234******1234. bankId holds those
        /// first six digits, and the capture mode and loyalty id come straight from the options.
        /// </summary>
        [Fact]
        public async Task GetCardDataReadsThePresentedCardAndItsAbortEndsTheWait()
        {
            RecordingLogger logger = new RecordingLogger();
            using (Driver driver = Terminal.Open(logger, "card=5412345678901234;loyalty=L77;capture=Contactless"))
            {
                CardData card = driver.getCardData();
                Assert.Equal(CardCapture.Contactless, card.cardCapture);
                Assert.Equal("541234******1234", card.extractedPan);
                Assert.Equal("541234", card.bankId);
                Assert.Equal("MASTERCARD", card.schema);
                Assert.Equal("L77", card.loyaltyId);

                // card=none leaves no card to read, so getCardData blocks. It runs on a Task so
                // this thread can abort it, and the aborted read returns a CardData with a null
                // PAN instead of throwing.
                driver.setDiagnosticOptions("card=none");
                Task<CardData> waiting = Task.Run(() => driver.getCardData());
                // Waiting for the log line, rather than a fixed delay, makes sure the abort is
                // sent only after the read has started waiting.
                logger.WaitFor("getCardData: waiting for a card");
                driver.abortGettingCardData();
                Assert.Null((await waiting).extractedPan);
            }
        }

        /// <summary>
        /// With the default card the PIN change succeeds and its customer receipt shows the masked
        /// PAN. With no card, pinChange waits until abortPinChange is called and then returns NOK
        /// with a null receipt.
        /// </summary>
        [Fact]
        public async Task PinChangeReadsTheCardAndItsAbortEndsTheWait()
        {
            RecordingLogger logger = new RecordingLogger();
            using (Driver driver = Terminal.Open(logger))
            {
                PinChangeResult changed = driver.pinChange();
                Assert.Equal(Status.OK, changed.status);
                Assert.Contains("400012******1234", changed.customerReceipt);

                driver.setDiagnosticOptions("card=none");
                Task<PinChangeResult> waiting = Task.Run(() => driver.pinChange());
                logger.WaitFor("pinChange: waiting for a card");
                driver.abortPinChange();
                PinChangeResult aborted = await waiting;
                Assert.Equal(Status.NOK, aborted.status);
                Assert.Null(aborted.customerReceipt);
            }
        }

        /// <summary>
        /// Cancels an approved purchase of 2000 by its terminalTransactionId: the receipt shows
        /// -20.00 and the balance goes back to 100000. A second cancellation of the same id, or of
        /// an unknown id, is NOK and leaves the balance alone. Each result echoes the cancellation
        /// parameters, including a null checkParams.
        /// </summary>
        [Fact]
        public void CancellationReversesAnApprovedTransactionOnce()
        {
            using (Driver driver = Terminal.Open())
            {
                TransactionResult purchase = driver.processTransaction(Terminal.Purchase(2000), null);
                CancellationParams cancellationParams = new CancellationParams
                {
                    terminalTransactionId = purchase.terminalTransactionId, ecrTransactionId = "E1", amount = 2000, currency = 978,
                    checkParams = new CheckParams { checkTrack = "T" },
                };

                CancellationResult cancelled = driver.transactionCancellation(cancellationParams);
                Assert.Equal(Status.OK, cancelled.status);
                Assert.Equal(purchase.terminalTransactionId, cancelled.cancellationParams.terminalTransactionId);
                Assert.Equal("T", cancelled.cancellationParams.checkParams.checkTrack);
                Assert.Contains("-20.00 978", cancelled.cashierReceipt);
                Assert.Equal(100000, driver.balanceInquiry(null).amount);

                cancellationParams.checkParams = null;
                CancellationResult again = driver.transactionCancellation(cancellationParams);
                Assert.Equal(Status.NOK, again.status);
                Assert.Null(again.cancellationParams.checkParams);
                Assert.Equal(100000, driver.balanceInquiry(null).amount);
                Assert.Equal(Status.NOK, driver.transactionCancellation(new CancellationParams { terminalTransactionId = "none" }).status);
            }
        }

        /// <summary>
        /// getLastTransaction holds only the latest operation. It is NotFound before any operation,
        /// then the purchase, then the cancellation with transactionResult cleared, then the gift
        /// card reservation with cancellationResult cleared.
        /// </summary>
        [Fact]
        public void GetLastTransactionReturnsTheLastOperationResult()
        {
            using (Driver driver = Terminal.Open())
            {
                Assert.Equal(LastTransactionState.NotFound, driver.getLastTransaction().lastTransactionState);

                TransactionResult purchase = driver.processTransaction(Terminal.Purchase(300), null);
                LastTransactionResult last = driver.getLastTransaction();
                Assert.Equal(LastTransactionState.Finished, last.lastTransactionState);
                Assert.Equal(purchase.terminalTransactionId, last.transactionResult.terminalTransactionId);
                Assert.Equal(purchase.customerReceipt, last.transactionResult.customerReceipt);
                Assert.Null(last.cancellationResult);
                Assert.Null(last.giftCardReservationResult);

                // Only the terminal id is set here, and that is enough for the cancellation to
                // succeed.
                driver.transactionCancellation(new CancellationParams { terminalTransactionId = purchase.terminalTransactionId });
                last = driver.getLastTransaction();
                Assert.Null(last.transactionResult);
                Assert.Equal(Status.OK, last.cancellationResult.status);

                GiftCardReservationResult reservation = driver.giftCardReservation(new GiftCardReservationParams { cardId1 = "GC1" });
                last = driver.getLastTransaction();
                Assert.Null(last.cancellationResult);
                Assert.Equal(reservation.euronetReference, last.giftCardReservationResult.euronetReference);
            }
        }

        /// <summary>
        /// Balance and currency come from the diagnostic options, and 4111111111111111 masks to
        /// 411111******1111. Passing the same PAN explicitly reads the same account, while a
        /// different PAN gives NOK.
        /// </summary>
        [Fact]
        public void BalanceInquiryReadsTheCardsAccount()
        {
            using (Driver driver = Terminal.Open(null, "card=4111111111111111;balance=2500;currency=840"))
            {
                BalanceInquiryResult balance = driver.balanceInquiry(null);
                Assert.Equal((Status.OK, 2500L, 840), (balance.status, balance.amount, balance.currency));
                Assert.Equal("411111******1111", balance.cardData.extractedPan);
                Assert.Equal(2500, driver.balanceInquiry("4111111111111111").amount);
                Assert.Equal(Status.NOK, driver.balanceInquiry("4000123412341234").status);
            }
        }

        /// <summary>
        /// updateTerminal fails with an error message until activateTerminal succeeds. The
        /// activation result returns merchantId and terminalId from Terminal.Ecr, appName as the
        /// merchant name, the POI address as the location, and the same serial number that
        /// testConnection reports.
        /// </summary>
        [Fact]
        public void UpdateTerminalNeedsActivation()
        {
            using (Driver driver = Terminal.Open())
            {
                TerminalUpdateResult before = driver.updateTerminal(30);
                Assert.False(before.success);
                Assert.NotEmpty(before.errorMessage);

                TerminalActivationResult activation = driver.activateTerminal(30);
                Assert.True(activation.success);
                Assert.Equal(("Shop", "POI9", "Tests", Terminal.Address), (activation.merchantId, activation.terminalId, activation.merchantName, activation.location));
                Assert.Equal(driver.testConnection().serialNumber, activation.serialNumber);

                TerminalUpdateResult after = driver.updateTerminal(30);
                Assert.True(after.success);
                Assert.Null(after.errorMessage);
            }
        }

        /// <summary>
        /// Two reservations made with identical parameters get different references, and the
        /// validity date is about a year after today in UTC. Setting cardId1 to null makes the
        /// reservation NOK.
        /// </summary>
        [Fact]
        public void GiftCardReservationNeedsTheFirstCardId()
        {
            using (Driver driver = Terminal.Open())
            {
                GiftCardReservationParams reservation = new GiftCardReservationParams
                {
                    amount = 5000, currency = 978, cardId1 = "GC1", cardId2 = "GC2", productType = "P", ecrTransactionId = "G1",
                };
                GiftCardReservationResult first = driver.giftCardReservation(reservation);
                GiftCardReservationResult second = driver.giftCardReservation(reservation);

                Assert.Equal(Status.OK, first.status);
                Assert.Equal((5000L, 978, "G1", "Shop"), (first.amount, first.currency, first.ecrTransactionId, first.merchantId));
                Assert.NotEqual(first.euronetReference, second.euronetReference);
                Assert.NotEqual(first.providerReference, second.providerReference);
                // The window of 364 to 366 days allows for leap years without pinning the exact
                // date.
                Assert.InRange(DateTime.Parse(first.validityDate), DateTime.UtcNow.Date.AddDays(364), DateTime.UtcNow.Date.AddDays(366));
                Assert.Contains("CARD GC1", first.cashierReceipt);

                reservation.cardId1 = null;
                Assert.Equal(Status.NOK, driver.giftCardReservation(reservation).status);
            }
        }

        /// <summary>
        /// Diagnostic options are semicolon-separated key=value text, and an empty string returns
        /// to the default card. null throws ParamIsNullException, while a card number with a
        /// non-digit, a key with no value and an unknown key each throw MessageFormatException. The
        /// final check shows the refused texts leave the previous options in place.
        /// </summary>
        [Fact]
        public void DiagnosticOptionsSetTheCardAndRefuseMalformedText()
        {
            using (Driver driver = Terminal.Open())
            {
                driver.setDiagnosticOptions("card=4111111111111111;balance=700");
                Assert.Equal(700, driver.balanceInquiry(null).amount);
                driver.setDiagnosticOptions("");
                Assert.Equal("400012******1234", driver.balanceInquiry(null).cardData.extractedPan);

                Assert.Throws<ParamIsNullException>(() => driver.setDiagnosticOptions(null));
                Assert.Throws<MessageFormatException>(() => driver.setDiagnosticOptions("card=41x1"));
                Assert.Throws<MessageFormatException>(() => driver.setDiagnosticOptions("balance"));
                Assert.Throws<MessageFormatException>(() => driver.setDiagnosticOptions("colour=red"));
                Assert.Equal("400012******1234", driver.balanceInquiry(null).cardData.extractedPan);
            }
        }
    }
}
