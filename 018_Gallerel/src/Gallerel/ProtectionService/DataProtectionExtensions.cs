/*
 * Encrypts or decrypts the connectionStrings section of a loaded configuration and saves the file.
 * Each method acts only when the section exists and is not already in the target state; otherwise
 * it just prints a message to the console.
 */
using System;
using System.Configuration;

namespace Gallerel.ProtectionService
{
    public static class DataProtectionExtensions
    {
        public static void EncryptConnectionString(this Configuration config)
        {
            ConnectionStringsSection connectionStrings = config.GetSection("connectionStrings") as ConnectionStringsSection;

            // If the section is missing or already encrypted, nothing is saved and only a message
            // is printed.
            if (connectionStrings != null && !connectionStrings.SectionInformation.IsProtected)
            {
                // The provider name must be registered in the configuration's protected-data
                // providers, or this call throws.
                connectionStrings.SectionInformation.ProtectSection("CustomProtectionProvider");

                // Without Save the encryption stays in memory and the file on disk keeps plain
                // text.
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
            ConnectionStringsSection connectionStrings = config.GetSection("connectionStrings") as ConnectionStringsSection;

            if (connectionStrings != null && connectionStrings.SectionInformation.IsProtected)
            {
                // Decryption uses whichever provider encrypted the section, so no provider name is
                // passed here.
                connectionStrings.SectionInformation.UnprotectSection();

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
