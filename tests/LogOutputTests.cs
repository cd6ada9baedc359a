/*
 * Captures console output while a driver backed by ConsoleLogger opens and runs a purchase, then
 * checks the DriverLogger dump. It also checks the indented log pane text that DriverHelper
 * builds, including how null objects and null strings are shown. Console.Out and
 * DriverHelper.allowNullString are both process-wide, so each is restored in a finally block.
 */
using System;
using System.IO;
using fr.lanbelio.driver;
using privoto;
using Xunit;

namespace DriverTests
{
    /// <summary>
    /// What reaches a person's eyes: the console dumps of the driver library and the ECR
    /// Simulator's log pane text (DriverHelper).
    /// </summary>
    public class LogOutputTests
    {
        /// <summary>
        /// Restoring Console.Out in finally keeps a failing assertion from leaving later output
        /// going into this buffer. In the dump, [I] marks Info lines, a null string prints as NULL
        /// and a null CardData prints as "CardData is null".
        /// </summary>
        [Fact]
        public void ConsoleLoggerAndDriverLoggerPrintToTheConsole()
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                using (Driver driver = new Driver(new ConsoleLogger()))
                {
                    driver.open(Terminal.Ecr(), new PoiConfiguration { address = Terminal.Address });
                    DriverLogger.LogTransactionResult(0, driver.processTransaction(Terminal.Purchase(1234), null));
                    DriverLogger.LogCardData(0, null);
                }
            }
            finally
            {
                Console.SetOut(console);
            }
            string text = output.ToString();
            Assert.Contains("[I]new: driver core", text);
            Assert.Contains("TransactionResult.finalTransactionParams.amount=1234", text);
            Assert.Contains("TransactionResult.cardData.extractedPan=400012******1234", text);
            Assert.Contains("TransactionResult.dccDetails.dccOffered=False", text);
            Assert.Contains("TransactionResult.privateData=NULL", text);
            Assert.Contains("CardData is null", text);
        }

        /// <summary>
        /// Lines sit two spaces under a title line, each value carries its field path, and strings
        /// are quoted. A null nested object prints as its path followed by "CardData is null". A
        /// null string prints as "" unless allowNullString is set, in which case it prints
        /// &lt;null&gt;.
        /// </summary>
        [Fact]
        public void LogPaneLinesCarryPrefixesAndTheNullMarker()
        {
            TransactionResult result = new TransactionResult
            {
                finalTransactionParams = new TransactionParams { amount = 5, ecrTransactionId = "E1" },
                dccDetails = new DccDetails { dccOffered = true, dccAmount = 7 },
            };
            string text = DriverHelper.getTransactionResultLogString(result);
            Assert.StartsWith("Transaction result:\n", text);
            Assert.Contains("  TransactionResult.finalTransactionParams.amount = 5\n", text);
            Assert.Contains("TransactionResult.finalTransactionParams.ecrTransactionId = \"E1\"\n", text);
            Assert.Contains("  TransactionResult.dccDetails.dccOffered = True\n", text);
            // Counts by splitting: one occurrence gives two pieces, so 2 - 1 = 1 shows dccAmount
            // is printed exactly once.
            Assert.Equal(1, text.Split("dccDetails.dccAmount = 7").Length - 1);
            Assert.Contains("  TransactionResult.cardData.CardData is null\n", text);
            Assert.Contains("  TransactionResult.responseCode = \"\"\n", text);

            CancellationResult cancellation = new CancellationResult
            {
                cancellationParams = new CancellationParams { checkParams = new CheckParams { checkTrack = "T" } },
            };
            Assert.Contains("  CancellationResult.cancellationParams.checkParams.checkTrack = \"T\"\n",
                DriverHelper.getCancellationResultLogString(cancellation));
            // With an explicit prefix of X. the lines carry no indent, and a freshly constructed
            // PinChangeResult prints status OK.
            Assert.Equal("Pin Change Result:\nX.status = OK\nX.customerReceipt = \"\"\n",
                DriverHelper.getPinChangeResultLogString(new PinChangeResult(), "X."));

            // allowNullString is static, so it is reset in finally, which keeps later tests that
            // expect "" unaffected.
            DriverHelper.allowNullString = true;
            try
            {
                Assert.Contains("  TransactionResult.responseCode = <null>\n", DriverHelper.getTransactionResultLogString(result));
                Assert.Equal("<null>", DriverHelper.getNullableLogStringText(null));
            }
            finally
            {
                DriverHelper.allowNullString = false;
            }
            Assert.Equal("\"\"", DriverHelper.getNullableLogStringText(null));
        }
    }
}
