/*
 * Base for wrappers that own a native pointer. Dispose or the finalizer calls the subclass's Free
 * once and then zeroes Ptr, while Release hands the pointer out without freeing it.
 */
using System;

namespace fr.lanbelio.driver
{
    public abstract class IntPtrDisposable : IDisposable
    {
        public IntPtr Ptr { get; protected set; }

        protected abstract void Free();

        protected void Dispose(bool disposing)
        {
            // A zero Ptr, left by an earlier Dispose or Release, makes any further disposal a
            // no-op.
            if (Ptr == IntPtr.Zero) return;
            Free();
            Ptr = IntPtr.Zero;
        }

        public IntPtrDisposable(IntPtr disposedValue)
        {
            Ptr = disposedValue;
        }

        /// <summary>
        /// Release IntPtrDisposable but its content is not free
        /// </summary>
        public IntPtr Release()
        {
            IntPtr ptr = Ptr;
            Ptr = IntPtr.Zero;
            return ptr;
        }

        ~IntPtrDisposable()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
