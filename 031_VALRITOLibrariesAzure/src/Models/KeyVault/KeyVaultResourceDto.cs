/*
 * Groups one Key Vault resource with its URL, resource group, subscription id, and the lists of
 * its keys and secrets.
 */
namespace VALRITO.Libraries.Azure.Models.KeyVault
{
    using Base;
    using System;
    using System.Collections.Generic;

    public class KeyVaultResourceDto : AzureResource
    {
        public Uri KeyVaultUrl { get; set; }
        public string ResourceGroupName { get; set; }
        public string SubscriptionId { get; set; }

        public List<KeyVaultKeyDto> Keys { get; set; }

        public List<KeyVaultSecretDto> Secrets { get; set; }
    }
}
