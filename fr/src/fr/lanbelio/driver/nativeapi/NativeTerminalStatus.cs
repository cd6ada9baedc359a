/*
 * Reports terminal health from a connection test: an overall status, the count of pending
 * transactions and two pointers into driver memory for serial number and store code. ToManaged
 * copies the four values into a new TerminalStatus, and NativeFini frees only the two pointers.
 */
using System;
using System.Runtime.InteropServices;

namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Native TerminalStatus, filled by testConnection.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class NativeTerminalStatus : INativeStruct, IConvertiableToManaged<TerminalStatus>
    {
        public NativeStatus generalStatus;
        public IntPtr serialNumber;
        /// <summary>
        /// This is a plain 32-bit count that sits between the two pointers, so the field order
        /// matters for the native layout.
        /// </summary>
        public int pendingTransactions;
        public IntPtr storeCode;

        public int NativeInit()
        {
            return (int)NativeErrorNumber.NoError;
        }

        public void NativeFini()
        {
            NativeDriver.Free(serialNumber);
            NativeDriver.Free(storeCode);
        }

        public TerminalStatus ToManaged()
        {
            TerminalStatus managed = new TerminalStatus();
            NativeConversion.Of(out managed.generalStatus, generalStatus);
            NativeConversion.Of(ref managed.serialNumber, serialNumber);
            NativeConversion.Of(out managed.pendingTransactions, pendingTransactions);
            NativeConversion.Of(ref managed.storeCode, storeCode);
            return managed;
        }
    }
}
