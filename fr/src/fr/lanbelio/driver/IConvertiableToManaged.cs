namespace fr.lanbelio.driver
{
    /// <summary>
    /// Reads a native struct back into its managed type.
    /// </summary>
    public interface IConvertiableToManaged<TManaged>
    {
        TManaged ToManaged();
    }
}
