/*
 * Card details that getCardData returns and that transaction, balance and intermediate results
 * carry, including loyalty id and error flag.
 */
namespace fr.lanbelio.driver
{
    public class CardData
    {
        public CardCapture cardCapture;
        public string extractedPan;
        public string panSequenceNumber;
        public string bankId;
        public string loyaltyId;
        public bool loyaltyErrorFlag;
		public string schema;
		public string applicationId;
    }
}
