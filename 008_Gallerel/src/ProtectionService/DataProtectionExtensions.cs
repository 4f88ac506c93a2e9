using System;
using System.Configuration;

namespace Gallerel.ProtectionService
{
    public static class DataProtectionExtensions
    {
        /// <summary>
        /// Only an unprotected section is encrypted, so running this twice leaves it unchanged. The
        /// named provider must be registered in the configuration's protected-data providers, or
        /// ProtectSection throws.
        /// </summary>
        public static void EncryptConnectionString(this Configuration config)
        {
            var section = config.GetSection("connectionStrings") as ConnectionStringsSection;

            if (section != null && !section.SectionInformation.IsProtected)
            {
                section.SectionInformation.ProtectSection("CustomProtectionProvider");
                // Save writes the changed section back to the configuration file. Without it, the
                // change stays only in memory. Full: Mono counts a newly protected section as
                // unmodified and fails to write it in the default mode.
                config.Save(ConfigurationSaveMode.Full);
                Console.WriteLine("Connection string section was encrypted.");
            }
            else
            {
                Console.WriteLine("Connection string section is already encrypted or missing.");
            }
        }

        public static void DecryptConnectionString(this Configuration config)
        {
            var section = config.GetSection("connectionStrings") as ConnectionStringsSection;
            // Only a protected section is decrypted, so calling this on plain text does nothing
            // except print the message.
            if (section != null && section.SectionInformation.IsProtected)
            {
                section.SectionInformation.UnprotectSection();
                config.Save();
                Console.WriteLine("Connection string section was decrypted.");
            }
            else
            {
                Console.WriteLine("Connection string section is already decrypted or missing.");
            }
        }
    }
}
