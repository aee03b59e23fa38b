// Stand-in for the installation-location lookup: the installation root comes from the environment
// variable LANNOLOR_INSTALLATION_ROOT. Engines live in <installation root>/bin.
namespace LANNOLOR.DHIfl
{
    using System;

    public static class LANNOLORConfigFiles
    {
        public const string InstallationRootVariable = "LANNOLOR_INSTALLATION_ROOT";

        public static string GetInstallationRoot()
        {
            return Environment.GetEnvironmentVariable(InstallationRootVariable) ?? string.Empty;
        }
    }
}
