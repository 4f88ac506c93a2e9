/*
 * Builds a serializable snapshot of a Microsoft Graph Application object for one tenant. The
 * constructor copies the source field by field into new objects. Each AdditionalData is replaced
 * by a fresh empty instance, and each BackingStore is rebuilt from its two flags alone. Federated
 * credentials, pre-authorized applications and password credentials come out as empty lists when
 * the source has none, so readers need not null-check them. Owners is not set here and, unlike the
 * other members, has a public setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRITO.Libraries.Azure.Models.Base;
using Microsoft.Graph.Models;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.AppRegistrations;

public class AppRegistration : AzureResource
{
    /// <summary>
    /// tenantId is stored as given rather than read from the application. These are dereferenced
    /// without null checks, so each must be present on the input: a.VerifiedPublisher, a.Info,
    /// a.Web, a.Web.ImplicitGrantSettings, a.Api, their BackingStore members,
    /// a.Web.RedirectUriSettings and a.Api.Oauth2PermissionScopes.
    /// </summary>
    public AppRegistration(Microsoft.Graph.Models.Application a, string tenantId)
    {
        Id = a.Id;
        // Name joins display name and client id: DisplayName "Billing" with AppId "abc-123" gives
        // "Billing [abc-123]", so two registrations sharing a display name still get distinct
        // names.
        Name = $"{a.DisplayName} [{a.AppId}]";
        Kind = "AppRegistration";
        TenantId = tenantId;
        AppId = a.AppId;

        ServiceManagementReference = a.ServiceManagementReference;
        Notes = a.Notes;
        PublisherDomain = a.PublisherDomain;
        VerifiedPublisher = new VerifiedPublisher
        {
            VerifiedPublisherId = a.VerifiedPublisher.VerifiedPublisherId,
            AddedDateTime = a.VerifiedPublisher.AddedDateTime,
            DisplayName = a.VerifiedPublisher.DisplayName,
            OdataType = a.VerifiedPublisher.OdataType
        };
        

        // Only the listed Info fields are copied. AdditionalData starts empty and has no members,
        // so any extra properties on the source are not carried over.
        Info = new Info
        {
            AdditionalData = new AdditionalData(),
            BackingStore = new BackingStore
            {
                InitializationCompleted = a.Info.BackingStore.InitializationCompleted,
                ReturnOnlyChangedValues = a.Info.BackingStore.ReturnOnlyChangedValues
            },
            LogoUrl = a.Info.LogoUrl,
            MarketingUrl = a.Info.MarketingUrl,
            OdataType = a.Info.OdataType,
            PrivacyStatementUrl = a.Info.PrivacyStatementUrl,
            SupportUrl = a.Info.SupportUrl,
            TermsOfServiceUrl = a.Info.TermsOfServiceUrl
        };

        // RedirectUriSettings are projected one per source entry, keeping Index and Uri. ToList
        // materializes them here, so later reads do not re-run the projection against the source.
        Web = new Web
        {
            AdditionalData = new AdditionalData(),
            BackingStore = new BackingStore
            {
                InitializationCompleted = a.Web.BackingStore.InitializationCompleted,
                ReturnOnlyChangedValues = a.Web.BackingStore.ReturnOnlyChangedValues
            },
            HomePageUrl = a.Web.HomePageUrl,
            ImplicitGrantSettings = new ImplicitGrantSettings
            {
                AdditionalData = new AdditionalData(),
                BackingStore = new BackingStore
                {
                    InitializationCompleted = a.Web.ImplicitGrantSettings.BackingStore.InitializationCompleted,
                    ReturnOnlyChangedValues = a.Web.ImplicitGrantSettings.BackingStore.ReturnOnlyChangedValues
                },
                EnableAccessTokenIssuance = a.Web.ImplicitGrantSettings.EnableAccessTokenIssuance,
                EnableIdTokenIssuance = a.Web.ImplicitGrantSettings.EnableIdTokenIssuance,
                OdataType = a.Web.ImplicitGrantSettings.OdataType
            },
            LogoutUrl = a.Web.LogoutUrl,
            OdataType = a.Web.OdataType,
            RedirectUris = a.Web.RedirectUris,
            RedirectUriSettings = a.Web.RedirectUriSettings.Select(r => new RedirectUriSettings()
            {
                AdditionalData = new AdditionalData(),
                BackingStore = new BackingStore()
                {
                    InitializationCompleted = r.BackingStore.InitializationCompleted,
                    ReturnOnlyChangedValues = r.BackingStore.ReturnOnlyChangedValues
                },
                Index = r.Index,
                OdataType = r.OdataType,
                Uri = r.Uri
            }).ToList()
        };

        // KnownClientApplications entries are cast to object, and a null source list becomes an
        // empty list. Oauth2PermissionScopes and PreAuthorizedApplications are left unset by this
        // initializer and are filled in further down.
        Api = new Api
        {
            AcceptMappedClaims = a.Api.AcceptMappedClaims,
            AdditionalData = new AdditionalData(),
            BackingStore = new BackingStore()
            {
                InitializationCompleted = a.BackingStore.InitializationCompleted,
                ReturnOnlyChangedValues = a.BackingStore.ReturnOnlyChangedValues
            },
            KnownClientApplications = a.Api.KnownClientApplications?.Cast<object>().ToList() ?? new System.Collections.Generic.List<object>(),
            OdataType = a.Api.OdataType,
            RequestedAccessTokenVersion = a.Api.RequestedAccessTokenVersion
        };
        
        // Adding federated identity credentilas
        FederatedIdentityCredentials = new();
        // A null source collection leaves the list empty rather than null. Each credential keeps
        // only Description, Issuer, Name and Subject.
        if (a.FederatedIdentityCredentials != null)
        {
            foreach (var c in a.FederatedIdentityCredentials)
            {
                var cr = new FederatedIdentityCredential() {
                    Description = c.Description,
                    Issuer = c.Issuer,
                    Name = c.Name,
                    Subject = c.Subject
                };
                FederatedIdentityCredentials.Add(cr);
            }
        }
        
        // Each scope is copied into a new object with its Id and Value, in the same order as the
        // source list.
        Api.Oauth2PermissionScopes = new();
        foreach (var s in a.Api.Oauth2PermissionScopes)
        {
            Api.Oauth2PermissionScopes.Add(new Oauth2PermissionScope
            {
                AdditionalData = new AdditionalData(),
                AdminConsentDescription = s.AdminConsentDescription,
                AdminConsentDisplayName = s.AdminConsentDisplayName,
                BackingStore = new BackingStore()
                {
                    InitializationCompleted = s.BackingStore.InitializationCompleted,
                    ReturnOnlyChangedValues = s.BackingStore.ReturnOnlyChangedValues
                },
                Id = s.Id,
                IsEnabled = s.IsEnabled,
                OdataType = s.OdataType,
                Origin = s.Origin,
                Type = s.Type,
                UserConsentDescription = s.UserConsentDescription,
                UserConsentDisplayName = s.UserConsentDisplayName,
                Value = s.Value
            });
        }

        // Null and empty inputs both end as an empty list, so PreAuthorizedApplications is never
        // null after construction.
        if (a.Api.PreAuthorizedApplications != null && a.Api.PreAuthorizedApplications.Count > 0)
        {
            Api.PreAuthorizedApplications = a.Api.PreAuthorizedApplications.Select(p => new PreAuthorizedApplication()
            {
                AdditionalData = new(),
                AppId = p.AppId,
                BackingStore = new()
                {
                    InitializationCompleted = p.BackingStore.InitializationCompleted,
                    ReturnOnlyChangedValues = p.BackingStore.ReturnOnlyChangedValues
                },
                DelegatedPermissionIds = p.DelegatedPermissionIds,
                OdataType = p.OdataType
            }).ToList();
        }
        else
        {
            Api.PreAuthorizedApplications = new ();
        }

        // Properties is created first because the branch below assigns into it. A null or empty
        // PasswordCredentials source becomes an empty list; otherwise each entry is wrapped
        // one-for-one in an AppRegistrationPasswordCredential.
        Properties = new();
        if (a.PasswordCredentials != null && a.PasswordCredentials.Count > 0)
        {
            // Using pasword credentials in their own properties block to accomodate tags 
            Properties.PasswordCredentials = a.PasswordCredentials.Select(p => new AppRegistrationPasswordCredential(p)).ToList();
        }
        else
        {
            Properties.PasswordCredentials = new ();
        }
    }

    
    /// <summary>
    /// Written under the JSON key "tentantId", which differs from the property name, so consumers
    /// must read that exact key.
    /// </summary>
    [JsonProperty("tentantId")]
    public string TenantId { get; internal set; }
    
    [JsonProperty("appId")]
    public string AppId { get; internal set; }
    
    [JsonProperty("ServiceManagementReference")]
    public string ServiceManagementReference { get; internal set; }
    
    [JsonProperty("notes")]
    public string Notes { get; internal set; }
    
    [JsonProperty("publisherDomain")]
    public string PublisherDomain { get; internal set; }
    
    [JsonProperty("verifiedPublisher")]
    public VerifiedPublisher VerifiedPublisher { get; internal set; }

    [JsonProperty("federatedIdentityCredentials")]
    public List<FederatedIdentityCredential> FederatedIdentityCredentials { get; internal set; }

    /// <summary>
    /// Api has no JsonProperty attribute, so under default settings Newtonsoft writes it under its
    /// member name "Api".
    /// </summary>
    public Api Api { get; internal set; }

    [JsonProperty("properties")]
    public AppRegistrationProperties Properties { get; internal set; }

    [JsonProperty("info")]
    public Info Info { get; internal set; }

    [JsonProperty("web")]
    public Web Web { get; internal set; }
    
    /// <summary>
    /// The constructor does not set this, so it stays null until a caller assigns it.
    /// </summary>
    [JsonProperty("owners")]
    public List<Owner> Owners { get; set; }
}

/// <summary>
/// Holds the four credential fields the constructor copies. It has no JSON attributes, so under
/// default settings its property names serialize as written.
/// </summary>
public class FederatedIdentityCredential
{
    public string Name { get; internal set; }
    public string Description { get; internal set;} 
    public string Subject { get; internal set;}
    public string Issuer { get; internal set;}
}

/// <summary>
/// PreAuthorizedApplications is a public field rather than a property. Newtonsoft serializes public
/// fields too, under the key its attribute gives.
/// </summary>
public class Api
{
     [JsonProperty("preAuthorizedApplications")]
     public List<PreAuthorizedApplication> PreAuthorizedApplications;

    public object AcceptMappedClaims { get; internal set; }
    public AdditionalData AdditionalData { get; internal set; }
    public BackingStore BackingStore { get; internal set; }
    public List<object> KnownClientApplications { get; internal set; }
    public List<Oauth2PermissionScope> Oauth2PermissionScopes { get; internal set; }
    public object OdataType { get; internal set; }
    public object RequestedAccessTokenVersion { get; internal set; }
}

/// <summary>
/// Keeps only the two flags read from a source backing store; every copy in the AppRegistration
/// constructor sets both.
/// </summary>
public class BackingStore
{
    public bool ReturnOnlyChangedValues { get; internal set; }
    public bool InitializationCompleted { get; internal set; }
}

/// <summary>
/// Has no members, so each instance the constructor creates serializes as an empty JSON object.
/// </summary>
public class AdditionalData
{
}
