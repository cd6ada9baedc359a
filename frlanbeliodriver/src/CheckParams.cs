/*
 * Check track and code passed to processCheckTransaction and held in CancellationParams.
 */
namespace fr.lanbelio.driver
{
    public class CheckParams
    {
        public string checkTrack;
        public string rlmcCode;
    }
}
