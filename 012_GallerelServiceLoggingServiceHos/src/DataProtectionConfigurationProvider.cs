using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Gallerel.Service.LoggingServiceHost
{
    /// <summary>
    /// Protects configuration sections with the data protection API (ProtectedData), like the
    /// framework's DPAPI provider, which Mono does not implement. The attribute
    /// useMachineProtection="true" ties the data to the machine instead of the user.
    /// </summary>
    public class DataProtectionConfigurationProvider : ProtectedConfigurationProvider
    {
        private DataProtectionScope _scope = DataProtectionScope.CurrentUser;

        public override void Initialize(string name, NameValueCollection config)
        {
            if (bool.TryParse(config["useMachineProtection"], out var machine) && machine)
                _scope = DataProtectionScope.LocalMachine;
            config.Remove("useMachineProtection");
            base.Initialize(name, config);
        }

        public override XmlNode Encrypt(XmlNode node)
        {
            var cipher = ProtectedData.Protect(Encoding.UTF8.GetBytes(node.OuterXml), null, _scope);
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml("<EncryptedData><CipherData><CipherValue>" + Convert.ToBase64String(cipher) + "</CipherValue></CipherData></EncryptedData>");
            return document.DocumentElement;
        }

        public override XmlNode Decrypt(XmlNode encryptedNode)
        {
            var cipher = Convert.FromBase64String(encryptedNode.SelectSingleNode("//CipherValue").InnerText);
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(Encoding.UTF8.GetString(ProtectedData.Unprotect(cipher, null, _scope)));
            return document.DocumentElement;
        }
    }
}
