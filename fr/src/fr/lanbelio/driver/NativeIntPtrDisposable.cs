/*
 * Owns a pointer that disposal hands to NativeDriver.Free.
 */
using System;
using fr.lanbelio.driver.nativeapi;

namespace fr.lanbelio.driver
{
    public class NativeIntPtrDisposable : IntPtrDisposable
    {
        public NativeIntPtrDisposable(IntPtr disposedValue) : base(disposedValue)
        {
        }

        /// <summary>
        /// Any IntPtr converts implicitly, and the new wrapper then owns it.
        /// </summary>
        public static implicit operator NativeIntPtrDisposable(IntPtr ptr)
        {
            return new NativeIntPtrDisposable(ptr);
        }

        protected override void Free() => NativeDriver.Free(Ptr);
    }
}
