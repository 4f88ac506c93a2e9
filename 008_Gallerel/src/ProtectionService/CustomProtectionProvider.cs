using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Gallerel.ProtectionService
{
    /// <summary>
    /// The provider registered as "CustomProtectionProvider" under configProtectedData. A section
    /// is kept as one EncryptedData element holding its XML protected with the Data Protection API
    /// for the service's account (ProtectedData, which Mono also implements).
    /// </summary>
    public class CustomProtectionProvider : ProtectedConfigurationProvider
    {
        public override XmlNode Encrypt(XmlNode node)
        {
            var document = new XmlDocument();
            var encrypted = document.CreateElement("EncryptedData");
            encrypted.InnerText = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(node.OuterXml), null, DataProtectionScope.CurrentUser));
            return encrypted;
        }

        public override XmlNode Decrypt(XmlNode encryptedNode)
        {
            var document = new XmlDocument();
            document.LoadXml(Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(encryptedNode.InnerText), null, DataProtectionScope.CurrentUser)));
            return document.DocumentElement;
        }
    }
}
