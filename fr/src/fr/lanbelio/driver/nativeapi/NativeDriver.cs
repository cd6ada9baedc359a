/*
 * Declares the Cdecl entry points of the EcrDrv library and the shapes of the callbacks it calls.
 * A caller creates a context with EcrDrv_new, passes that pointer to the later calls and releases
 * it with EcrDrv_destroy. Struct arguments are classes with sequential layout; only those marked
 * In, Out are copied back after the call. Strmalloc and Free pair up so that text sent to the
 * driver is allocated and released by the driver's own allocator.
 */
using System;
using System.Runtime.InteropServices;

namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// The native terminal driver library: its functions, the callbacks it calls and its memory.
    /// Every struct is passed by pointer; strings are UTF-8 C strings in driver memory, which
    /// only Free may release. The Driver and the ITransactionHandler cross native code as opaque
    /// pointers (ManagedObjectMarshaler), and every call returns a NativeErrorNumber.
    /// </summary>
    public static class NativeDriver
    {
        /// <summary>
        /// EcrDrv.dll on Windows, libEcrDrv.so on Linux.
        /// </summary>
        public const string LibraryName = "EcrDrv";

        /// <summary>
        /// Called by the driver to log; the context pointer is turned back into the Driver given to
        /// EcrDrv_new, and message points to a C string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void LogDelegate(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(ManagedObjectMarshaler))] Driver ctx,
            NativeLogLevel level, IntPtr message);

        /// <summary>
        /// Placed in NativeTransactionRuntime; calling it with the context aborts the transaction
        /// running on that context.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int AbortDelegate(IntPtr ctx);

        /// <summary>
        /// The handler arrives as the GCHandle pointer passed to EcrDrv_ProcessTransaction and is
        /// turned back into the same object; the runtime struct carries the abort callback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int OnTransactionStartedDelegate(
            IntPtr ctx,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(ManagedObjectMarshaler))] ITransactionHandler transactionHandler,
            NativeTransactionRuntime transactionRuntimeStruct);

        /// <summary>
        /// Reports a status change of the running transaction to the same handler object.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int OnTransactionStatusDelegate(
            IntPtr ctx,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(ManagedObjectMarshaler))] ITransactionHandler handler,
            TransactionStatus status);

        /// <summary>
        /// The mutable params are In, Out, so changes the managed callback makes to them are copied
        /// back to the driver when it returns.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int OnDualProcessingDelegate(
            IntPtr ctx,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(ManagedObjectMarshaler))] ITransactionHandler handler,
            NativeIntermediateTransactionResult intermediateTransactionResult,
            [In, Out] NativeMutableDualTransactionParams nativeMutableDualTransactionParams);

        /// <summary>
        /// Handed to onTransactionStarted by value; abort aborts the running transaction of the
        /// context it is called with.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NativeTransactionRuntime
        {
            /// <summary>
            /// Marshaled as a native function pointer that managed code can call.
            /// </summary>
            public AbortDelegate abort;
        }

        /// <summary>
        /// The callbacks of processTransaction; the managed handler travels beside it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class NativeTransactionHandler
        {
            /// <summary>
            /// The field order is the order of the native callback table; each delegate becomes a
            /// function pointer when the class is marshaled.
            /// </summary>
            public OnTransactionStartedDelegate onTransactionStartedDelegate;
            public OnTransactionStatusDelegate onTransactionStatusDelegate;
            public OnDualProcessingDelegate onDualProcessingDelegate;
        }

        /// <summary>
        /// Copies the string into driver memory as UTF-8; null gives a null pointer.
        /// </summary>
        public static IntPtr Strmalloc(string src)
        {
            // A null string is sent as a zero pointer instead of an empty allocation.
            if (src == null)
            {
                return IntPtr.Zero;
            }
            // The byte count from ToUtf8 sets both the allocation size and the copy length, so its
            // whole result, including any terminator it adds, reaches driver memory.
            byte[] bytes = ConversionBase.ToUtf8(src);
            // Allocated by the driver's allocator, so the driver or Free can release it later.
            IntPtr dst = EcrDrv_malloc((UIntPtr)bytes.Length);
            Marshal.Copy(bytes, 0, dst, bytes.Length);
            return dst;
        }

        public static void Strmalloc(ref IntPtr dst, string src)
        {
            // Overwrites dst without freeing the pointer it held before.
            dst = Strmalloc(src);
        }

        /// <summary>
        /// Mapped to EcrDrv_free; the only way to release driver memory, including strings from
        /// Strmalloc.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "EcrDrv_free", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Free(IntPtr ptr);

        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr EcrDrv_malloc(UIntPtr size);

        /// <summary>
        /// Returns the context pointer for all later calls. The Driver gets a weak handle that
        /// outlives this call, and the log delegate must stay referenced by managed code while the
        /// context can call it, since the function pointer alone does not keep it alive.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr EcrDrv_new(
            LogDelegate log,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(ManagedObjectMarshaler), MarshalCookie = ManagedObjectMarshaler.Retained)] Driver logCtx);

        /// <summary>
        /// Ends the context; after this the pointer must not be passed to any other call.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void EcrDrv_destroy(IntPtr ctx);

        /// <summary>
        /// The two configurations have no Out attribute, so driver changes to them are not copied
        /// back.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EcrDrv_Open(IntPtr ctx, NativeEcrConfiguration ecrConfiguration, NativePoiConfiguration poiConfiguration);

        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EcrDrv_Close(IntPtr ctx);

        /// <summary>
        /// In, Out, so the status the driver writes is copied back into the managed object.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EcrDrv_TestConnection(IntPtr ctx, [In, Out] NativeTerminalStatus terminalStatus);

        /// <summary>
        /// The handler's GCHandle is freed when this call returns, so the callbacks can reach it
        /// only while the transaction runs; the delegate table stays reachable as an argument for
        /// that time.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EcrDrv_ProcessTransaction(
            IntPtr ctx,
            NativeTransactionParams transactionParams,
            NativeTransactionHandler nativeTransactionHandler,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(ManagedObjectMarshaler))] ITransactionHandler transactionHandler,
            [In, Out] NativeTransactionResult transactionResult);

        /// <summary>
        /// Aborts the transaction running on the context from another thread.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EcrDrv_abortProcessingTransaction(IntPtr ctx);

        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EcrDrv_processCheckTransaction(
            IntPtr ctx, NativeTransactionParams transactionParams, NativeCheckParams checkParams,
            [In, Out] NativeTransactionResult transactionResult);

        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EcrDrv_getLastTransaction(IntPtr ctx, [In, Out] NativeLastTransactionResult lastTransactionResult);

        /// <summary>
        /// accountId is a raw pointer, so the caller supplies a driver string and releases it.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EcrDrv_balanceInquiry(IntPtr ctx, IntPtr accountId, [In, Out] NativeBalanceInquiryResult balanceInquiryResult);

        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EcrDrv_getCardData(IntPtr ctx, [In, Out] NativeCardData cardData);

        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EcrDrv_abortGettingCardData(IntPtr ctx);

        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EcrDrv_pinChange(IntPtr ctx, [In, Out] NativePinChangeResult pinChangeResult);

        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EcrDrv_abortPinChange(IntPtr ctx);

        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EcrDrv_transactionCancellation(
            IntPtr ctx, NativeCancellationParams cancellationParams, [In, Out] NativeCancellationResult cancellationResult);

        /// <summary>
        /// The timeout is passed through unchanged as an int; the result is written back through
        /// In, Out.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EcrDrv_activateTerminal(IntPtr ctx, int timeout, [In, Out] NativeTerminalActivationResult terminalActivationResult);

        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EcrDrv_updateTerminal(IntPtr ctx, int timeout, [In, Out] NativeTerminalUpdateResult terminalUpdateResult);

        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EcrDrv_giftCardReservation(
            IntPtr ctx, NativeGiftCardReservationParams giftCardReservationParams,
            [In, Out] NativeGiftCardReservationResult giftCardReservationResult);

        /// <summary>
        /// The options are passed as a raw pointer that the caller owns.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EcrDrv_setDiagnosticOptions(IntPtr ctx, IntPtr diagnosticOptions);

        /// <summary>
        /// Returns the API version itself, not an error number.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EcrDrv_getApiVersion();

        /// <summary>
        /// Returns a pointer to the version text rather than an error number.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr EcrDrv_getVersion();
    }
}
