namespace fr.lanbelio.driver
{
    /// <summary>
    /// Fills a native struct from its managed type.
    /// </summary>
    public interface IConvertiableFromManaged<TManaged>
    {
        void FromManaged(TManaged managed);
    }
}
