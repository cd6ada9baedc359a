using System;
using System.Runtime.InteropServices;

namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Hands a managed object (the Driver, an ITransactionHandler) through native code as an opaque
    /// GCHandle pointer, and turns that pointer back into the object when native code passes it to
    /// a callback. Unlike COM interop, this works on every platform.
    /// </summary>
    internal class ManagedObjectMarshaler : ICustomMarshaler
    {
        /// <summary>
        /// Cookie for an object that native code keeps after the call: the Driver given to
        /// EcrDrv_new for its log callback. Its handle is weak, so the Driver can still be finalised
        /// and destroy its native context, and it is not freed when the call returns.
        /// </summary>
        public const string Retained = "Retained";

        private readonly bool retained;

        private ManagedObjectMarshaler(bool retained)
        {
            this.retained = retained;
        }

        public static ICustomMarshaler GetInstance(string cookie)
        {
            return new ManagedObjectMarshaler(cookie == Retained);
        }

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            if (managedObj == null)
            {
                return IntPtr.Zero;
            }
            return GCHandle.ToIntPtr(GCHandle.Alloc(managedObj, retained ? GCHandleType.Weak : GCHandleType.Normal));
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero)
            {
                return null;
            }
            return GCHandle.FromIntPtr(pNativeData).Target;
        }

        /// <summary>
        /// Runs when a call into native code returns: the handle of an object lent for that call
        /// only is freed there.
        /// </summary>
        public void CleanUpNativeData(IntPtr pNativeData)
        {
            if (!retained && pNativeData != IntPtr.Zero)
            {
                GCHandle.FromIntPtr(pNativeData).Free();
            }
        }

        public void CleanUpManagedData(object managedObj)
        {
        }

        public int GetNativeDataSize()
        {
            return IntPtr.Size;
        }
    }
}
