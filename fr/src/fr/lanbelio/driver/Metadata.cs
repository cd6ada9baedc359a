/*
 * Builds SoftwareVersion values from an assembly's version number, by default from the assembly
 * holding this driver code.
 */
using System.Reflection;

namespace fr.lanbelio.driver
{
    public static class Metadata
    {
        public static SoftwareVersion GetSoftwareVersion(Assembly assembly)
        {
            return new SoftwareVersion(assembly.GetName().Version);
        }

        public static SoftwareVersion GetDriverSoftwareVersion()
        {
            return GetSoftwareVersion(Assembly.GetExecutingAssembly());
        }
    }
}
