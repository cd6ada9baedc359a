/*
 * How a card was read, as reported in CardData.cardCapture.
 */
namespace fr.lanbelio.driver
{
    public enum CardCapture : int
    {
        Chip,
        Contactless,
        MagneticStripe,
        TapPhone,
        Other
    }
}
