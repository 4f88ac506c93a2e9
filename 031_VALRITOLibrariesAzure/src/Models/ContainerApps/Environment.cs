/*
 * Models a container apps environment: the resource itself, its system data, and a properties tree
 * that covers logging, KEDA and Dapr versions, custom domain, workload profiles and peer
 * authentication. The DTO classes are declared at namespace level, so code outside ContainerApp
 * that names SystemDataDto or PropertiesDto gets these classes. Inside ContainerApp, its own
 * nested types of the same names take precedence. The subscription and the resource group are
 * derived from Id, just as in ContainerApp.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Azure.Models.Base;

namespace VALRITO.Libraries.Azure.Models.ContainerApps;

public class Environment : AzureResourceReference
{
    public string Location { get; set; }

    public Dictionary<string, string> Tags { get; set; }

    public SystemDataDto SystemData { get; set; }

    public PropertiesDto Properties { get; set; }

    /// <summary>
    /// Uses the same slash split as ContainerApp: index 2 of /subscriptions/s1/... is s1, and a
    /// blank Id or one with no slash gives null.
    /// </summary>
    public string SubscriptionId => string.IsNullOrWhiteSpace(Id) || !Id.Contains("/") ? null : Id.Split('/')[2];

    public string ResourceGroupName => string.IsNullOrWhiteSpace(Id) || !Id.Contains("/") ? null : Id.Split('/')[4];
}

public class SystemDataDto
{
    public string CreatedBy { get; set; }

    public string CreatedByType { get; set; }

    public DateTime CreatedAt { get; set; }

    public string LastModifiedBy { get; set; }

    public string LastModifiedByType { get; set; }

    public DateTime LastModifiedAt { get; set; }
}

public class PropertiesDto
{
    public string ProvisioningState { get; set; }

    public string DaprAIInstrumentationKey { get; set; }

    public string DaprAIConnectionString { get; set; }

    /// <summary>
    /// The service sends an object here, which is kept as it is read.
    /// </summary>
    public object VnetConfiguration { get; set; }

    public string DefaultDomain { get; set; }

    public string StaticIp { get; set; }

    public AppLogsConfigurationDto AppLogsConfiguration { get; set; }

    public bool ZoneRedundant { get; set; }

    public KedaConfigurationDto KedaConfiguration { get; set; }

    public DaprConfigurationDto DaprConfiguration { get; set; }

    public string EventStreamEndpoint { get; set; }

    public CustomDomainConfigurationDto CustomDomainConfiguration { get; set; }

    public List<WorkloadProfileDto> WorkloadProfiles { get; set; }

    public string InfrastructureResourceGroup { get; set; }

    public PeerAuthenticationDto PeerAuthentication { get; set; }
}

public class AppLogsConfigurationDto
{
    public string Destination { get; set; }

    public LogAnalyticsConfigurationDto LogAnalyticsConfiguration { get; set; }
}

public class LogAnalyticsConfigurationDto
{
    public string CustomerId { get; set; }

    public string SharedKey { get; set; }
}

public class KedaConfigurationDto
{
    public string Version { get; set; }
}

public class DaprConfigurationDto
{
    public string Version { get; set; }
}

public class CustomDomainConfigurationDto
{
    public string CustomDomainVerificationId { get; set; }

    public string DnsSuffix { get; set; }

    public string CertificateValue { get; set; }

    public string CertificatePassword { get; set; }

    public string Thumbprint { get; set; }

    public string SubjectName { get; set; }

    /// <summary>
    /// This is nullable, so a null or absent expiration stays null instead of becoming
    /// DateTime.MinValue, unlike the non-nullable times in SystemDataDto.
    /// </summary>
    public DateTime? ExpirationDate { get; set; }
}

public class WorkloadProfileDto
{
    public string WorkloadProfileType { get; set; }

    public string Name { get; set; }
}

public class PeerAuthenticationDto
{
    public MtlsDto Mtls { get; set; }
}

public class MtlsDto
{
    /// <summary>
    /// A missing enabled key reads as false.
    /// </summary>
    public bool Enabled { get; set; }
}
