/*
 * Reads app registrations and their owners from Microsoft Graph through one client that the
 * constructor authenticates with a client secret against the Azure public cloud. Both list methods
 * request pages of up to 999 items, with a count and the eventual-consistency header. They then
 * follow the page's next link until none is returned, and gather every item before mapping it to
 * the library's models. Every AppRegistration built here, whether listed or fetched by id,
 * receives the tenant id stored at construction.
 */
using Azure.Identity;
using VALRITO.Libraries.Azure.Models.AppRegistrations;
using VALRITO.Libraries.Azure.Models.EventGrids.EventSubscriptions;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Applications.Item.Owners;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VALRITO.Libraries.Azure.Managers
{
    public class AppRegistrationManager
    {
        #region Properties

        /// <summary>
        /// Created once in the constructor and shared by every query, so all requests run under the
        /// same app credentials.
        /// </summary>
        private readonly GraphServiceClient _graphClient;
        /// <summary>
        /// Passed into each AppRegistration the manager builds.
        /// </summary>
        private readonly string _tenantId;

        #endregion

        #region Constructors

        public AppRegistrationManager(string tenantId, string clientId, string secret)
        {
            _tenantId = tenantId;

            // The ".default" scope asks for the application permissions already granted to the
            // client app, as the client-credentials flow requires.
            var scopes = new[] { @"https://graph.microsoft.com/.default" };

            // Tokens come from the Azure public cloud authority host; the credential fetches and
            // caches them when Graph calls are made.
            _graphClient = new GraphServiceClient(new ClientSecretCredential(tenantId, clientId, secret,
                                                                             new ClientSecretCredentialOptions
                                                                             {
                                                                                 AuthorityHost = AzureAuthorityHosts.AzurePublicCloud
                                                                             }), scopes);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Graph's Applications indexer takes the application's object id. A null id is sent as an
        /// empty string.
        /// </summary>
        public async Task<List<Owner>> GetOwners(string objectId)
        {
            var owners = new List<DirectoryObject>();

            var r = await _graphClient.Applications[objectId ?? ""].Owners.GetAsync((requestConfiguration) =>
                                                                              {
                                                                                  // Graph accepts $count only together with the
                                                                                  // ConsistencyLevel: eventual header, and 999 is the
                                                                                  // page size requested.
                                                                                  requestConfiguration.QueryParameters.Expand = null;
                                                                                  requestConfiguration.QueryParameters.Count = true;
                                                                                  requestConfiguration.QueryParameters.Top = 999;
                                                                                  requestConfiguration.Headers.Add("ConsistencyLevel",
                                                                                      "eventual");
                                                                              });

            // Ends when a page or its Value is null, or after a page with no next link. For
            // example, 2,500 owners arrive as 999, 999 and 502, and the loop breaks after adding
            // the third page.
            while (r?.Value != null)
            {
                owners.AddRange(r.Value);

                if (String.IsNullOrEmpty(r.OdataNextLink))
                {
                    break;
                }

                // The next link already carries the original query options, so no request
                // configuration is passed.
                r = await _graphClient.Applications[objectId ?? ""].Owners.WithUrl(r.OdataNextLink).GetAsync();
            }

            // Every owner keeps its Id. The remaining fields depend on the runtime type of the
            // directory object.
            return owners.Select((directoryObject) =>
                                 {
                                     var owner = new Owner
                                     {
                                         Id = directoryObject.Id
                                     };

                                     // Type patterns are tried in order. Any object that is not a
                                     // User, Group or ServicePrincipal keeps only its Id and gets
                                     // the OwnerType "Unknown".
                                     switch (directoryObject)
                                     {
                                         case User user:
                                             owner.DisplayName = user.DisplayName;
                                             owner.Mail = user.Mail;
                                             owner.UserPrincipalName = user.UserPrincipalName;
                                             owner.UserType = user.UserType;
                                             owner.Surname = user.Surname;
                                             owner.Created = user.CreatedDateTime;
                                             owner.JobTitle = user.JobTitle;
                                             owner.GivenName = user.GivenName;
                                             owner.MobilePhone = user.MobilePhone;
                                             owner.OfficeLocation = user.OfficeLocation;
                                             owner.OwnerType = "User";

                                             break;
                                         case Group group:
                                             owner.DisplayName = group.DisplayName;
                                             owner.Mail = group.Mail;
                                             owner.OwnerType = "Group";

                                             break;
                                         case ServicePrincipal servicePrincipal:
                                             owner.DisplayName = servicePrincipal.DisplayName;
                                             owner.OwnerType = "ServicePrincipal";

                                             break;
                                         default:
                                             owner.OwnerType = "Unknown";

                                             break;
                                     }

                                     return owner;
                                 }).ToList();
        }

        /// <summary>
        /// Each Application is fetched with federatedIdentityCredentials expanded, so that data
        /// reaches the AppRegistration model.
        /// </summary>
        public async Task<List<AppRegistration>> GetAllAppRegistrations()
        {
            var apps = new List<Application>();

            var r = await _graphClient.Applications.GetAsync((requestConfiguration) =>
                                                             {
                                                                 requestConfiguration.QueryParameters.Expand =
                                                                     new[] { @"federatedIdentityCredentials" };
                                                                 requestConfiguration.QueryParameters.Count = true;
                                                                 requestConfiguration.QueryParameters.Top = 999;
                                                                 requestConfiguration.Headers.Add("ConsistencyLevel",
                                                                     "eventual");
                                                             });

            while (r?.Value != null)
            {
                apps.AddRange(r.Value);

                if (String.IsNullOrEmpty(r.OdataNextLink))
                {
                    break;
                }

                // Pages after the first are fetched from the next link alone.
                r = await _graphClient.Applications.WithUrl(r.OdataNextLink).GetAsync();
            }

            return apps.Select((app) => { return new AppRegistration(app, _tenantId); }).ToList();
        }

        /// <summary>
        /// Makes one request without an expand, unlike GetAllAppRegistrations, so
        /// federatedIdentityCredentials are not requested here.
        /// </summary>
        public async Task<AppRegistration> GetAppRegistration(string id)
        {
            var result = await _graphClient.Applications[id].GetAsync();

            return new AppRegistration(result, _tenantId);
        }

        #endregion
    }
}
