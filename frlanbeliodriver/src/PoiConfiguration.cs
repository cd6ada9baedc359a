/*
 * Terminal connection settings passed to open: address, maximum message size, tc1 and tc2.
 */
namespace fr.lanbelio.driver
{
    public class PoiConfiguration
    {
		public string address;
		public int maxMessageSize;
		public int tc1;
		public int tc2;
    }
}
