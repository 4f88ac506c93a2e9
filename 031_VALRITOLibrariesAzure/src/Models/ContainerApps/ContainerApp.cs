/*
 * Models a container app resource as nested DTOs: system data, properties with configuration and
 * template, and identity. The subscription and the resource group are derived from Id and are not
 * stored. No property here carries a JsonProperty attribute, so JSON keys match by property name
 * under whatever serializer settings read this type. Fields typed as object keep whatever shape
 * the serializer gives to the parts the model does not describe.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Azure.Models.Base;

namespace VALRITO.Libraries.Azure.Models.ContainerApps;

public class ContainerApp : AzureResourceReference
{
    /// <summary>
    /// Splits Id on '/'. An Id like /subscriptions/s1/resourceGroups/rg1/providers/... yields an
    /// empty first segment, so index 2 is s1. A blank Id, or one with no slash, gives null. An Id
    /// that has a slash but fewer than three segments makes the indexer throw.
    /// </summary>
    public string SubscriptionId => string.IsNullOrWhiteSpace(Id) || !Id.Contains("/") ? null : Id.Split('/')[2];

    /// <summary>
    /// Uses the same split as SubscriptionId; index 4 is rg1 in that example, and here at least
    /// five segments are needed.
    /// </summary>
    public string ResourceGroupName => string.IsNullOrWhiteSpace(Id) || !Id.Contains("/") ? null : Id.Split('/')[4];

    public string Location { get; set; }

    public Dictionary<string, string> Tags { get; set; }

    public SystemDataDto SystemData { get; set; }

    public PropertiesDto Properties { get; set; }

    public IdentityDto Identity { get; set; }

    /// <summary>
    /// Because it is nested, this is ContainerApp.SystemDataDto and does not clash with the
    /// top-level SystemDataDto in the same namespace.
    /// </summary>
    public class SystemDataDto
    {
        public string CreatedBy { get; set; }

        public string CreatedByType { get; set; }

        public DateTime CreatedAt { get; set; }

        public string LastModifiedBy { get; set; }

        public string LastModifiedByType { get; set; }

        public DateTime LastModifiedAt { get; set; }
    }

    /// <summary>
    /// Inside ContainerApp, the name PropertiesDto resolves to this nested class and not to the
    /// namespace-level one declared beside Environment.
    /// </summary>
    public class PropertiesDto
    {
        public string ProvisioningState { get; set; }

        public string RunningStatus { get; set; }

        public string ManagedEnvironmentId { get; set; }

        public string EnvironmentId { get; set; }

        public string WorkloadProfileName { get; set; }

        public List<string> OutboundIpAddresses { get; set; }

        public string LatestRevisionName { get; set; }

        public string LatestReadyRevisionName { get; set; }

        public string LatestRevisionFqdn { get; set; }

        public string CustomDomainVerificationId { get; set; }

        public ConfigurationDto Configuration { get; set; }

        public TemplateDto Template { get; set; }

        public string EventStreamEndpoint { get; set; }

        public List<string> DelegatedIdentities { get; set; }
    }

    public class ConfigurationDto
    {
        public object Secrets { get; set; }

        public string ActiveRevisionsMode { get; set; }

        public IngressDto Ingress { get; set; }

        public object Registries { get; set; }

        public object Dapr { get; set; }

        public int MaxInactiveRevisions { get; set; }

        public object Service { get; set; }
    }

    public class IngressDto
    {
        public string Fqdn { get; set; }

        public bool External { get; set; }

        public int TargetPort { get; set; }

        public int ExposedPort { get; set; }

        public string Transport { get; set; }

        public List<TrafficDto> Traffic { get; set; }

        public object CustomDomains { get; set; }

        public bool AllowInsecure { get; set; }

        public object IpSecurityRestrictions { get; set; }

        public object CorsPolicy { get; set; }

        public object ClientCertificateMode { get; set; }

        public object StickySessions { get; set; }
    }

    public class TrafficDto
    {
        public int Weight { get; set; }

        public bool LatestRevision { get; set; }
    }

    public class TemplateDto
    {
        public string RevisionSuffix { get; set; }

        public object TerminationGracePeriodSeconds { get; set; }

        public List<ContainerDto> Containers { get; set; }

        public object InitContainers { get; set; }

        public ScaleDto Scale { get; set; }

        public object Volumes { get; set; }

        public object ServiceBinds { get; set; }
    }

    public class ContainerDto
    {
        public string Image { get; set; }

        public string Name { get; set; }

        public ResourcesDto Resources { get; set; }
    }

    public class ResourcesDto
    {
        /// <summary>
        /// Cpu is a double, while Memory and EphemeralStorage stay strings, so their text is kept
        /// as it was read.
        /// </summary>
        public double Cpu { get; set; }

        public string Memory { get; set; }

        public string EphemeralStorage { get; set; }
    }

    public class ScaleDto
    {
        /// <summary>
        /// These are non-nullable ints, so absent keys read as 0.
        /// </summary>
        public int MinReplicas { get; set; }

        public int MaxReplicas { get; set; }

        public object Rules { get; set; }
    }

    public class IdentityDto
    {
        public string Type { get; set; }
    }
}
