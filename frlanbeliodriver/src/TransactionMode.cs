/*
 * Selects Direct or Dual processing in TransactionParams.
 */
namespace fr.lanbelio.driver
{
    public enum TransactionMode : int
    {
        Direct,
        Dual,
    }
}
