/*
 * Splits an assembly version into four named numbers and joins growing prefixes of them with dots.
 */
namespace fr.lanbelio.driver
{
    public class SoftwareVersion
    {
        private static readonly char Separator = '.';
        public int Api;
        public int CoreImplementation;
        public int Wrapper;
        public int Application;


        public SoftwareVersion(System.Version assemblyVersion)
        {
            Api = assemblyVersion.Major;
            CoreImplementation = assemblyVersion.Minor;
            Wrapper = assemblyVersion.Build;
            Application = assemblyVersion.Revision;
        }

        public string FullCore => Api + Separator.ToString() + CoreImplementation;
        public string FullWrapper => FullCore + Separator.ToString() + Wrapper;
        public string FullApplication => FullWrapper + Separator.ToString() + Application;

    }
}
