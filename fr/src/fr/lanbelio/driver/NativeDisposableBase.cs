/*
 * Owns one native struct and pairs its NativeInit with at most one NativeFini. Init may run only
 * once per wrapper, and Dispose or the finalizer runs NativeFini only if Init did, then drops Obj.
 */
using System;

namespace fr.lanbelio.driver
{
    public class NativeDisposableBase<TNative> : IDisposable
        where TNative : class, INativeStruct, new()
    {
        public TNative Obj {get; private set;}
        private bool needsFini = false;

        public NativeDisposableBase(TNative obj, bool initOnCreate = true)
        {
            Obj = obj;
            if (initOnCreate)
            {
                Init();
            }
        }
        public NativeDisposableBase(bool initOnCreate = true) : this(new TNative(), initOnCreate)
        {
        }

        public void Init()
        {
            if (needsFini)
            {
                throw new InvalidOperationException("Already initialized: " + typeof(TNative).Name);
            }
            needsFini = true;
            // The flag is set before the native call, so NativeFini still runs on disposal even
            // when NativeInit returns an error and ThrowIfError throws.
            ExceptionFactory.ThrowIfError(Obj.NativeInit());
        }

        protected virtual void Dispose(bool disposing)
        {
            // Obj is null after the first disposal, which makes later calls a no-op.
            if (Obj == null) return;

            if (needsFini)
            {
                Obj.NativeFini();
                needsFini = false;
            }
            Obj = null;
        }

        ~NativeDisposableBase()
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
