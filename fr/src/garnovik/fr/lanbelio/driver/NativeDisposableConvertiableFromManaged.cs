/*
 * Write-only wrapper: a native struct that can be filled from a managed value but not read back,
 * used by NativeDisposable for the configuration types.
 */
using fr.lanbelio.driver;

namespace garnovik.fr.lanbelio.driver
{
    public class NativeDisposableConvertiableFromManaged<TNative, TManaged> : NativeDisposableBase<TNative>, IConvertiableFromManaged<TManaged>
        where TNative : class, INativeStruct, IConvertiableFromManaged<TManaged>, new()
    {
        public NativeDisposableConvertiableFromManaged(TNative obj, bool initOnCreate = true) : base(obj, initOnCreate)
        {
        }

        public NativeDisposableConvertiableFromManaged(bool initOnCreate = true) : base(initOnCreate)
        {
        }

        /// <summary>
        /// Creates and initialises a new native struct first, then copies the managed value into
        /// it.
        /// </summary>
        public NativeDisposableConvertiableFromManaged(TManaged managed) : base(true)
        {
            FromManaged(managed);
        }

        public void FromManaged(TManaged managed)
        {
            Obj.FromManaged(managed);
        }
    }
}
