/*
 * Key Vault key record with no members beyond the shared base.
 */
namespace VALRITO.Libraries.Azure.Models.KeyVault
{
    public class KeyVaultKeyDto : KeyVaultKeySecretBase
    {
    }
}
