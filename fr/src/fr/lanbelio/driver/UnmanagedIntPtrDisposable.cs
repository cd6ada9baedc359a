/*
 * Owns a pointer released with Marshal.FreeHGlobal on disposal, so it must come from an HGlobal
 * allocation such as Marshal.AllocHGlobal.
 */
using System;
using System.Runtime.InteropServices;

namespace fr.lanbelio.driver
{
    public class UnmanagedIntPtrDisposable : IntPtrDisposable
    {
        public UnmanagedIntPtrDisposable(IntPtr disposedValue) : base(disposedValue)
        {
        }

        public static implicit operator UnmanagedIntPtrDisposable(IntPtr ptr)
        {
            return new UnmanagedIntPtrDisposable(ptr);
        }

        protected override void Free() => Marshal.FreeHGlobal(Ptr);
    }
}
