/*
 * Carries the outcome of a terminal update: a success flag and an optional error message in driver
 * memory. ToManaged copies both, and NativeFini frees only the message pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Native TerminalUpdateResult, filled by updateTerminal.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class NativeTerminalUpdateResult : INativeStruct, IConvertiableToManaged<TerminalUpdateResult>
    {
        /// <summary>
        /// By default this is marshaled as a 4-byte BOOL, and a non-zero native value reads as
        /// true.
        /// </summary>
        public bool success;
        public IntPtr errorMessage;

        public int NativeInit()
        {
            return (int)NativeErrorNumber.NoError;
        }

        public void NativeFini()
        {
            NativeDriver.Free(errorMessage);
        }

        public TerminalUpdateResult ToManaged()
        {
            TerminalUpdateResult managed = new TerminalUpdateResult();
            NativeConversion.Of(out managed.success, success);
            NativeConversion.Of(ref managed.errorMessage, errorMessage);
            return managed;
        }
    }
}
