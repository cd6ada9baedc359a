/*
 * Two-way wrapper that exposes the native struct's ToManaged and FromManaged. It can be built from
 * an existing native struct or from a managed value copied into a new, initialised one.
 */
namespace fr.lanbelio.driver
{
    public class NativeDisposableConvertiable<TNative, TManaged> : NativeDisposableBase<TNative>, IConvertiableToManaged<TManaged>, IConvertiableFromManaged<TManaged>
        where TNative : class, INativeStruct, IConvertiableToManaged<TManaged>, IConvertiableFromManaged<TManaged>, new()
    {
        public NativeDisposableConvertiable(TNative obj, bool initOnCreate = true) : base(obj, initOnCreate)
        {
        }

        public NativeDisposableConvertiable(TManaged managed) : base(true)
        {
            FromManaged(managed);
        }
        
        public TManaged ToManaged()
        {
            return Obj.ToManaged();
        }

        /// <summary>
        /// Converts first and disposes second, so the managed value is read before NativeFini runs.
        /// </summary>
        public TManaged ToManagedAndDispose()
        {
            TManaged result = ToManaged();
            Dispose();
            return result;
        }

        public void FromManaged(TManaged managed)
        {
            Obj.FromManaged(managed);
        }
    }
}
