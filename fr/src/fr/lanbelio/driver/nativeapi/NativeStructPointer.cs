using System;
using System.Runtime.InteropServices;

namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// A nested struct that may be missing travels as a pointer to driver memory, null when the
    /// managed reference is null. These helpers convert such a pointer and hand it back to the
    /// driver.
    /// </summary>
    internal static class NativeStructPointer
    {
        public static IntPtr FromManaged<TNative, TManaged>(TManaged managed)
            where TNative : INativeStruct, IConvertiableFromManaged<TManaged>, new()
        {
            if (managed == null)
            {
                return IntPtr.Zero;
            }
            TNative native = new TNative();
            ExceptionFactory.ThrowIfError(native.NativeInit());
            native.FromManaged(managed);
            IntPtr ptr = NativeDriver.EcrDrv_malloc((UIntPtr)Marshal.SizeOf<TNative>());
            Marshal.StructureToPtr(native, ptr, false);
            return ptr;
        }

        public static TManaged ToManaged<TNative, TManaged>(IntPtr ptr)
            where TNative : IConvertiableToManaged<TManaged>
        {
            if (ptr == IntPtr.Zero)
            {
                return default(TManaged);
            }
            return Marshal.PtrToStructure<TNative>(ptr).ToManaged();
        }

        public static void Free<TNative>(IntPtr ptr) where TNative : INativeStruct
        {
            if (ptr == IntPtr.Zero)
            {
                return;
            }
            Marshal.PtrToStructure<TNative>(ptr).NativeFini();
            NativeDriver.Free(ptr);
        }
    }
}
