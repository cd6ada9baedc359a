/*
 * Read-only wrapper for native results: it exposes the struct's ToManaged, and ToManagedAndDispose
 * converts before running the native cleanup.
 */
namespace fr.lanbelio.driver
{
    public class NativeDisposableConvertiableToManaged<TNative, TManaged> : NativeDisposableBase<TNative>, IConvertiableToManaged<TManaged>
        where TNative : class, INativeStruct, IConvertiableToManaged<TManaged>, new()
    {
        public NativeDisposableConvertiableToManaged(TNative obj, bool initOnCreate = true) : base(obj, initOnCreate)
        {
        }

        /// <summary>
        /// Builds a new TNative; passing false leaves Init for the caller to call later.
        /// </summary>
        public NativeDisposableConvertiableToManaged(bool initOnCreate = true) : base(initOnCreate)
        {
        }
        
        public TManaged ToManaged()
        {
            return Obj.ToManaged();
        }

        public TManaged ToManagedAndDispose()
        {
            TManaged result = ToManaged();
            Dispose();
            return result;
        }
    }
}
