/*
 * Describes an App Service certificate as returned in JSON, with Newtonsoft attributes mapping
 * each key onto a property. Certificate adds ResourceGroupName, derived from the resource Id path.
 * CertificateProperties holds the certificate body, its Key Vault link and its binding details,
 * and HostingEnvironmentProfile names the hosting environment.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.AppServices.Certificates;

public class Certificate : AzureResource
{
    [JsonProperty("properties")]
    public CertificateProperties Properties { get; set; }

    public string ResourceGroupName
    {
        get
        {
            // Splitting "/subscriptions/s1/resourceGroups/rg1/providers/..." on '/' gives an empty
            // first element from the leading slash, so index 4 is "rg1". A blank or slash-free Id
            // yields null, and an Id with a slash but fewer than five segments throws
            // IndexOutOfRangeException.
            if (!string.IsNullOrWhiteSpace(Id) && Id.Contains("/"))
            {
                return Id.Split('/')[4];
            }
            return null;
        }
    }
}

public class CertificateProperties
{
    [JsonProperty("canonicalName")]
    public string CanonicalName { get; set; }

    [JsonProperty("cerBlob")]
    public string CerBlob { get; set; }

    /// <summary>
    /// Non-nullable, so a missing key leaves DateTime.MinValue. Valid below is nullable and stays
    /// null when its key is absent.
    /// </summary>
    [JsonProperty("expirationDate")]
    public DateTime ExpirationDate { get; set; }

    [JsonProperty("friendlyName")]
    public string FriendlyName { get; set; }

    [JsonProperty("hostNames")]
    public List<string> HostNames { get; set; }

    [JsonProperty("hostingEnvironmentProfile")]
    public HostingEnvironmentProfile HostingEnvironmentProfile { get; set; }

    /// <summary>
    /// Bound to "IssueDate" with a capital I. Newtonsoft falls back to a case-insensitive match, so
    /// "issueDate" also binds.
    /// </summary>
    [JsonProperty("IssueDate")]
    public DateTime IssueDate { get; set; }

    [JsonProperty("issuer")]
    public string Issuer { get; set; }

    [JsonProperty("keyVaultId")]
    public string KeyVaultId { get; set; }

    [JsonProperty("keyVaultSecretName")]
    public string KeyVaultSecretName { get; set; }

    [JsonProperty("keyVaultSecretStatus")]
    public string KeyVaultSecretStatus { get; set; }

    [JsonProperty("password")]
    public string Password { get; set; }

    [JsonProperty("pfxBlob")]
    public string PfxBlob { get; set; }

    [JsonProperty("publicKeyHash")]
    public string PublicKeyHash { get; set; }

    [JsonProperty("selfLink")]
    public string SelfLink { get; set; }

    [JsonProperty("serverFarmId")]
    public string ServerFarmId { get; set; }

    [JsonProperty("siteName")]
    public string SiteName { get; set; }

    [JsonProperty("subjectName")]
    public string SubjectName { get; set; }

    [JsonProperty("thumbprint")]
    public string Thumbprint { get; set; }

    [JsonProperty("valid")]
    public bool? Valid { get; set; }

    [JsonProperty("webSpace")]
    public string WebSpace { get; set; }

    [JsonProperty("tags")]
    public Dictionary<string, string> Tags { get; set; }
}

public class HostingEnvironmentProfile
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("type")]
    public string Type { get; set; }
}
