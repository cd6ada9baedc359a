namespace fr.lanbelio.driver.nativeapi
{
    /// <summary>
    /// Native twin of CardCapture.
    /// </summary>
    public enum NativeCardCapture : int
    {
        Chip,
        Contactless,
        MagneticStripe,
        TapPhone,
        Other,
    }
}
