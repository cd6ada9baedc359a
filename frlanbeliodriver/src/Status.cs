/*
 * Outcome code used by the result classes and TerminalStatus: OK, NOK or Partial.
 */
namespace fr.lanbelio.driver
{
    public enum Status : int
    {
        OK,
        NOK,
        Partial,
    }
}
