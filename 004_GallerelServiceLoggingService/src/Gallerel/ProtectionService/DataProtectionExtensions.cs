/*
 * Extension methods on a .NET Configuration that switch protection of its connectionStrings
 * section on or off, save the configuration file, and report the result on the console.
 */
using System;
using System.Configuration;

namespace Gallerel.ProtectionService
{
    public static class DataProtectionExtensions
    {
        public static void EncryptConnectionString(this Configuration config)
        {
            // The type pattern yields false when the section is missing or is not a
            // ConnectionStringsSection, so those cases share the else branch with an already
            // protected section.
            if (config.GetSection("connectionStrings") is ConnectionStringsSection section 
                && !section.SectionInformation.IsProtected)
            {
                // The provider name must be registered in the configuration's protected-data
                // providers for this call to succeed.
                section.SectionInformation.ProtectSection("CustomProtectionProvider");
                // Save writes the change back to the configuration file.
                config.Save();
                Console.WriteLine("Connection string section was encrypted.");
            }
            else
            {
                Console.WriteLine("Connection string section is already encrypted or missing.");
            }
        }

        public static void DecryptConnectionString(this Configuration config)
        {
            if (config.GetSection("connectionStrings") is ConnectionStringsSection section 
                && section.SectionInformation.IsProtected)
            {
                // Unprotecting uses the provider recorded in the section, so no provider name is
                // needed here.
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
