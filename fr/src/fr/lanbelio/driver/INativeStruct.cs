namespace fr.lanbelio.driver
{
    /// <summary>
    /// A class laid out as a native driver struct. NativeInit prepares it for a native call and
    /// returns a native result code; NativeFini hands the driver memory it points to back to the
    /// driver.
    /// </summary>
    public interface INativeStruct
    {
        int NativeInit();
        void NativeFini();
    }
}
