/*
 * Key Vault secret record that adds a content type and a key id to the base.
 */
namespace VALRITO.Libraries.Azure.Models.KeyVault
{
    public class KeyVaultSecretDto : KeyVaultKeySecretBase
    {
        public string ContentType { get; set; }
        public object KeyId { get; set; }
    }
}
