/*
 * Passed to open: ECR, POI, cashier and provider ids, app name, version, description, operator
 * language and printer availability.
 */
namespace fr.lanbelio.driver
{
    public class EcrConfiguration
    {
        public string ecrId;
        public string poiId;
        public string cashierId;
        public string providerId;
        public string appName;
        public string version;
        public string componentDescription;
        public string operatorLanguage;
        public bool printerAvailable;
    }
}
