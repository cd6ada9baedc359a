/*
 * Checks the conversion layer beneath the driver calls: enum mapping with fallbacks for unknown
 * values, log level letters, and UTF-8 strings in driver memory with null carried as a zero
 * pointer. It also checks that a NativeDisposableBase runs NativeFini exactly once, however
 * NativeInit went.
 */
using System;
using fr.lanbelio.driver;
using fr.lanbelio.driver.exception;
using fr.lanbelio.driver.nativeapi;
using Xunit;

namespace DriverTests
{
    /// <summary>
    /// The conversions and the native memory pairing beneath every driver call.
    /// </summary>
    public class ConversionTests
    {
        [Fact]
        public void UnknownEnumValuesFallBackToTheirDefaults()
        {
            // 99 lies outside every enum here, so each line checks the fallback of one conversion
            // direction, and NativeStatus and CardCapture are checked both ways.
            Assert.Equal(Status.OK, NativePrimitivesConversion.Of((NativeStatus)99));
            Assert.Equal(NativeStatus.OK, NativePrimitivesConversion.Of((Status)99));
            Assert.Equal(CardCapture.Other, NativePrimitivesConversion.Of((NativeCardCapture)99));
            Assert.Equal(NativeCardCapture.Chip, NativePrimitivesConversion.Of((CardCapture)99));
            Assert.Equal(TransactionType.Purchase, NativePrimitivesConversion.Of((NativeTransactionType)99));
            Assert.Equal(TransactionMode.Direct, NativePrimitivesConversion.Of((NativeTransactionMode)99));
            Assert.Equal(TransactionStatus.WaitingForCard, NativePrimitivesConversion.Of((NativeTransactionStatus)99));
            Assert.Equal(LastTransactionState.NotFound, NativePrimitivesConversion.Of((NativeLastTransactionState)99));
            Assert.Equal(LogLevel.Verbose, NativePrimitivesConversion.Of((NativeLogLevel)99));
            // A defined level must map to its own twin, not to a fallback.
            Assert.Equal(NativeLogLevel.Error, NativePrimitivesConversion.Of(LogLevel.Error));
        }

        [Fact]
        public void LogLevelsHaveOneLetterAndAnUnknownLevelIsAnInvalidCall()
        {
            Assert.Equal("VDIWE", string.Concat(LogLevel.Verbose.ToChar(), LogLevel.Debug.ToChar(), LogLevel.Info.ToChar(),
                LogLevel.Warning.ToChar(), LogLevel.Error.ToChar()));
            // Unlike the enum conversions above, ToChar has no fallback, so an undefined level
            // throws instead of yielding a letter.
            Assert.Throws<InvalidCallException>(() => ((LogLevel)99).ToChar());
        }

        [Theory]
        [InlineData("Zażółć gęślą jaźń € 😀")]
        [InlineData("")]
        public void StringsRoundTripThroughDriverMemoryAsUtf8(string text)
        {
            // The encoded bytes end with a zero terminator, so even the empty string gives one
            // byte and the last index is safe to read.
            byte[] bytes = ConversionBase.ToUtf8(text);
            Assert.Equal(0, bytes[bytes.Length - 1]);
            // The using block frees the driver copy once the text has been read back.
            using (NativeIntPtrDisposable native = NativeDisposable.Of(text))
            {
                Assert.Equal(text, ConversionBase.FromUtf8(native.Ptr));
            }
        }

        [Fact]
        public void NullStringsAreNullPointersAndBack()
        {
            // null travels as a zero pointer both ways, while ToUtf8 itself rejects null.
            Assert.Equal(IntPtr.Zero, NativeDriver.Strmalloc(null));
            Assert.Null(ConversionBase.FromUtf8(IntPtr.Zero));
            Assert.Throws<ArgumentNullException>(() => ConversionBase.ToUtf8(null));
        }

        /// <summary>
        /// Counts calls so the test can see how often NativeDisposableBase drives each hook;
        /// InitResult is what NativeInit reports.
        /// </summary>
        private class CountingStruct : INativeStruct
        {
            public int InitResult;
            public int Inits;
            public int Finis;

            public int NativeInit()
            {
                Inits++;
                return InitResult;
            }

            public void NativeFini()
            {
                Finis++;
            }
        }

        [Fact]
        public void OneNativeFiniFollowsOneNativeInit()
        {
            CountingStruct initialised = new CountingStruct();
            NativeDisposableBase<CountingStruct> disposable = new NativeDisposableBase<CountingStruct>(initialised);
            // Inits ends at 1 although this explicit Init throws, so the one-argument constructor
            // has already run NativeInit and a second Init is refused.
            Assert.Throws<InvalidOperationException>(() => disposable.Init());
            disposable.Dispose();
            disposable.Dispose();
            Assert.Equal((1, 1), (initialised.Inits, initialised.Finis));

            CountingStruct never = new CountingStruct();
            // With false nothing is initialised, and Dispose then runs no NativeFini either.
            new NativeDisposableBase<CountingStruct>(never, false).Dispose();
            Assert.Equal((0, 0), (never.Inits, never.Finis));

            // This InitResult makes Init throw the exception asserted below, yet Dispose still
            // runs NativeFini once, so anything NativeInit set up is released.
            CountingStruct failing = new CountingStruct { InitResult = 105 };
            NativeDisposableBase<CountingStruct> failed = new NativeDisposableBase<CountingStruct>(failing, false);
            Assert.Throws<TransportReceiveTimeoutException>(() => failed.Init());
            failed.Dispose();
            Assert.Equal(1, failing.Finis);
        }
    }
}
