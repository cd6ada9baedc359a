/*
 * Carries the till's identity and settings to open as driver strings and one flag. FromManaged
 * allocates the pointers from an EcrConfiguration and NativeFini releases them; it only goes
 * managed to native, since open does not write it back.
 */
using System;
using System.Runtime.InteropServices;

namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Native EcrConfiguration, handed to open.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class NativeEcrConfiguration : INativeStruct, IConvertiableFromManaged<EcrConfiguration>
    {
        /// <summary>
        /// Every IntPtr field up to operatorLanguage is a UTF-8 C string in driver memory or zero,
        /// owned by this struct until NativeFini.
        /// </summary>
        public IntPtr ecrId;
        public IntPtr poiId;
        public IntPtr cashierId;
        public IntPtr providerId;
        public IntPtr appName;
        public IntPtr version;
        public IntPtr componentDescription;
        public IntPtr operatorLanguage;
        /// <summary>
        /// A 4-byte BOOL in the native layout, the default marshaling for a bool field.
        /// </summary>
        public bool printerAvailable;

        public int NativeInit()
        {
            // A new instance is already in the state FromManaged starts from, so there is nothing
            // to prepare.
            return (int)NativeErrorNumber.NoError;
        }

        public void NativeFini()
        {
            // Releases all eight strings; printerAvailable holds no memory.
            NativeDriver.Free(ecrId);
            NativeDriver.Free(poiId);
            NativeDriver.Free(cashierId);
            NativeDriver.Free(providerId);
            NativeDriver.Free(appName);
            NativeDriver.Free(version);
            NativeDriver.Free(componentDescription);
            NativeDriver.Free(operatorLanguage);
        }

        /// <summary>
        /// A null managed value leaves the struct as NativeInit left it.
        /// </summary>
        public void FromManaged(EcrConfiguration managed)
        {
            if (managed == null)
            {
                return;
            }
            // The pointers written here stay owned by this struct and are released only by
            // NativeFini.
            NativeConversion.Of(ref ecrId, managed.ecrId);
            NativeConversion.Of(ref poiId, managed.poiId);
            NativeConversion.Of(ref cashierId, managed.cashierId);
            NativeConversion.Of(ref providerId, managed.providerId);
            NativeConversion.Of(ref appName, managed.appName);
            NativeConversion.Of(ref version, managed.version);
            NativeConversion.Of(ref componentDescription, managed.componentDescription);
            NativeConversion.Of(ref operatorLanguage, managed.operatorLanguage);
            NativeConversion.Of(out printerAvailable, managed.printerAvailable);
        }
    }
}
