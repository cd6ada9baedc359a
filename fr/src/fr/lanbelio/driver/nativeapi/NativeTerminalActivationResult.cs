/*
 * Returns what terminal activation reports: a success flag, five identifying values and an error
 * message, each held as a pointer into driver memory. ToManaged copies everything into a new
 * TerminalActivationResult, and NativeFini afterwards frees all six pointers, so the managed copy
 * must be taken first.
 */
using System;
using System.Runtime.InteropServices;

namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Native TerminalActivationResult, filled by activateTerminal.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class NativeTerminalActivationResult : INativeStruct, IConvertiableToManaged<TerminalActivationResult>
    {
        /// <summary>
        /// By default a bool field is marshaled as a 4-byte Win32 BOOL, where any non-zero value
        /// reads as true.
        /// </summary>
        public bool success;
        public IntPtr merchantId;
        public IntPtr terminalId;
        public IntPtr merchantName;
        public IntPtr location;
        public IntPtr serialNumber;
        public IntPtr errorMessage;

        public int NativeInit()
        {
            return (int)NativeErrorNumber.NoError;
        }

        public void NativeFini()
        {
            // The fields keep their old values after being freed, so the struct must not be
            // converted again afterwards.
            NativeDriver.Free(merchantId);
            NativeDriver.Free(terminalId);
            NativeDriver.Free(merchantName);
            NativeDriver.Free(location);
            NativeDriver.Free(serialNumber);
            NativeDriver.Free(errorMessage);
        }

        public TerminalActivationResult ToManaged()
        {
            TerminalActivationResult managed = new TerminalActivationResult();
            NativeConversion.Of(out managed.success, success);
            NativeConversion.Of(ref managed.merchantId, merchantId);
            NativeConversion.Of(ref managed.terminalId, terminalId);
            NativeConversion.Of(ref managed.merchantName, merchantName);
            NativeConversion.Of(ref managed.location, location);
            NativeConversion.Of(ref managed.serialNumber, serialNumber);
            NativeConversion.Of(ref managed.errorMessage, errorMessage);
            return managed;
        }
    }
}
