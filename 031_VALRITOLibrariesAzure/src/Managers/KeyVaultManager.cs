/*
 * Lists Azure Key Vault vaults, keys and secrets, building a client-secret credential from the
 * connection's tenant id, client id and client secret on every call. GetKeyVaults and
 * GetKeyVaultsInSubscription walk Azure Resource Manager from subscription to resource groups to
 * vaults and, when asked, call GetKeys and GetSecrets with each vault's URI. Those two copy only
 * the metadata returned by the properties listings, with no secret values or key material, and
 * skip managed entries. Errors on single items are swallowed, so an entry or vault that fails is
 * silently left out of the result.
 */
using Azure.Identity;
using Azure.ResourceManager;
using Azure.ResourceManager.KeyVault;
using Azure.Security.KeyVault.Keys;
using Azure.Security.KeyVault.Secrets;
using VALRITO.Libraries.Azure.Connections;
using VALRITO.Libraries.Azure.Models.KeyVault;
using VALRITO.Libraries.Common.Generic;
using System;
using System.Collections.Generic;
using System.Linq;


namespace VALRITO.Libraries.Azure.Managers
{
    public class KeyVaultManager : _BaseManager
	{
        public KeyVaultManager(AzureApiConnection azureApiConnection) : base(azureApiConnection) 
        {
            _azureApiConnection = azureApiConnection;
        }


        /// <summary>
        /// Goes through new Uri, which throws UriFormatException for a string that is not an
        /// absolute URI.
        /// </summary>
        public List<KeyVaultSecretDto> GetSecrets(string keyVaultUrl)
		{
            return GetSecrets(new Uri(keyVaultUrl));
		}

        /// <summary>
        /// Items arrive through the pageable listing. The try covers only the copy into the DTO, so
        /// an error raised while fetching a page still leaves the method.
        /// </summary>
        public List<KeyVaultSecretDto> GetSecrets(Uri keyVaultUrl) 
        {
            var secretClient = new SecretClient(keyVaultUrl, new ClientSecretCredential(_azureApiConnection.TenantId, _azureApiConnection.ClientId, _azureApiConnection.ClientSecret));
            var item = new List<KeyVaultSecretDto>();
            foreach (SecretProperties secret in secretClient.GetPropertiesOfSecrets())
            {
                try
                {
                    // Managed secrets are skipped, so Managed is always false in the returned
                    // DTOs.
                    if (secret.Managed)
                        continue;

                    item.Add(new()
                    {
                        Id = secret.Id,
                        VaultUri = secret.VaultUri,
                        Name = secret.Name,
                        Version = secret.Version,
                        ContentType = secret.ContentType,
                        Managed = secret.Managed,
                        KeyId = secret.KeyId,
                        Enabled = secret.Enabled,
                        NotBefore = secret.NotBefore,
                        ExpiresOn = secret.ExpiresOn,
                        CreatedOn = secret.CreatedOn,
                        UpdatedOn = secret.UpdatedOn,
                        RecoverableDays = secret.RecoverableDays,
                        RecoveryLevel = secret.RecoveryLevel,
                    });
                }
                catch { }
            }
            return item;
        }


        public List<KeyVaultKeyDto> GetKeys(string keyVaultUrl)
        {
            return GetKeys(new Uri(keyVaultUrl));
        }

        /// <summary>
        /// Mirrors GetSecrets for keys, copying Exportable where secrets copy ContentType and
        /// KeyId.
        /// </summary>
        public List<KeyVaultKeyDto> GetKeys(Uri keyVaultUrl)
        {
            var client = new KeyClient(keyVaultUrl, new ClientSecretCredential(_azureApiConnection.TenantId, _azureApiConnection.ClientId, _azureApiConnection.ClientSecret));
            var item = new List<KeyVaultKeyDto>();
            foreach (KeyProperties key in client.GetPropertiesOfKeys())
            {
                try
                {
                    if (key.Managed)
                        continue;

                    item.Add(new()
                    {
                        Id = key.Id,
                        VaultUri = key.VaultUri,
                        Name = key.Name,
                        Version = key.Version,
                        Managed = key.Managed,
                        Enabled = key.Enabled,
                        NotBefore = key.NotBefore,
                        ExpiresOn = key.ExpiresOn,
                        CreatedOn = key.CreatedOn,
                        UpdatedOn = key.UpdatedOn,
                        RecoverableDays = key.RecoverableDays,
                        RecoveryLevel = key.RecoveryLevel,
                        Exportable = key.Exportable,
                    });
                }
                catch { }
            }
            return item;
        }


        /// <summary>
        /// Looks up the subscription among all those the credential can list, then visits every
        /// resource group in it. Each vault adds one DTO; with getKeysAndSecrets set, its keys and
        /// secrets are listed too, otherwise both stay null.
        /// </summary>
        public List<KeyVaultResourceDto> GetKeyVaultsInSubscription(string subscriptionId, bool getKeysAndSecrets = false)
        {
            var response = new List<KeyVaultResourceDto>();

            var credential = new ClientSecretCredential(_azureApiConnection.TenantId, _azureApiConnection.ClientId, _azureApiConnection.ClientSecret);
            var client = new ArmClient(credential);

            var subscriptions = client.GetSubscriptions()?.ToList() ?? throw new Exception($"Subscriptions {subscriptionId} not found");
            // Throws when no listed subscription id matches the argument.
            var subscription = subscriptions?.FirstOrDefault(sub => Strings.Compare(sub.Data.SubscriptionId, subscriptionId, true)) ?? throw new Exception($"Subscription {subscriptionId} not found");
            var resourceGroups = subscription.GetResourceGroups()?.ToList() ?? new();

            foreach (var resourceGroup in resourceGroups)
            {
                // A failure in one resource group is caught here, so the remaining groups are
                // still visited.
                try
                {
                    var keyVaults = resourceGroup?.GetKeyVaults()?.ToList() ?? new();

                    foreach (var keyVault in keyVaults)
                    {
                        try
                        {
                            response.Add(new()
                            {
                                Name = keyVault.Data.Name,
                                KeyVaultUrl = keyVault.Data.Properties.VaultUri,
                                ResourceGroupName = resourceGroup!.Data.Name,
                                SubscriptionId = subscriptionId,
                                Keys = getKeysAndSecrets ? this.GetKeys(keyVault.Data.Properties.VaultUri) : default,
                                Secrets = getKeysAndSecrets ? this.GetSecrets(keyVault.Data.Properties.VaultUri) : default,
                            });
                        }
                        catch { }
                    }
                }
                catch { }
            }

            return response;
        }


        /// <summary>
        /// Works like GetKeyVaultsInSubscription but is limited to one named resource group, which
        /// must exist or an exception is thrown; here Tags are copied as well.
        /// </summary>
        public List<KeyVaultResourceDto> GetKeyVaults(string subscriptionId, string resourceGroupName, bool getKeysAndSecrets = false)
        {
            var response = new List<KeyVaultResourceDto>();

            var credential = new ClientSecretCredential(_azureApiConnection.TenantId, _azureApiConnection.ClientId, _azureApiConnection.ClientSecret);
            var client = new ArmClient(credential);

            var subscriptions = client.GetSubscriptions()?.ToList() ?? new();
            var subscription = subscriptions?.FirstOrDefault(sub => Strings.Compare(sub?.Data?.SubscriptionId, subscriptionId, true)) ?? throw new Exception($"Subscription {subscriptionId} not found");
            
            var resourceGroups = subscription.GetResourceGroups()?.ToList() ?? new();
            
            var resourceGroup = resourceGroups?.FirstOrDefault(rg => Strings.Compare(rg?.Data?.Name, resourceGroupName, true)) ?? throw new Exception($"ResourceGroup {resourceGroupName} not found");
            
            var keyVaults = resourceGroup.GetKeyVaults()?.ToList() ?? new();

            foreach (var keyVault in keyVaults)
            {
                try
                {
                    response.Add(new()
                    {
                        Name = keyVault?.Data?.Name,
                        KeyVaultUrl = keyVault?.Data?.Properties.VaultUri,
                        ResourceGroupName = resourceGroup.Data.Name,
                        SubscriptionId = subscriptionId,
                        Keys = getKeysAndSecrets ? GetKeys(keyVault?.Data?.Properties.VaultUri!) : default,
                        Secrets = getKeysAndSecrets ? GetSecrets(keyVault?.Data?.Properties.VaultUri!) : default,
                        Tags = keyVault?.Data?.Tags as Dictionary<string, string>
                    });
                }
                catch { }
            }
            return response;
        }


    }
}
