/*
 * Maps a Microsoft Graph Application and a tenant id into an AzureResource-style model that
 * Newtonsoft.Json serializes under the given property names. The constructor sets identity fields,
 * then builds the properties object holding one credential summary per Graph password credential,
 * each made by the credential class's own constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Graph.Models;
using Newtonsoft.Json;
using VALRITO.Libraries.Api.V1;
using VALRITO.Libraries.Azure.Models.Base;

namespace VALRITO.Libraries.Azure.Models.ApiManagementServices
{
    public class AppRegistration : AzureResource
    {

        public AppRegistration(Application a, string tenantId) 
        {
            this.Id = a.Id;
            // Appending the app id keeps names apart when display names repeat; for example
            // display name "Billing" with app id "abc" gives "Billing-[abc]".
            this.Name = a.DisplayName + "-[" + a.AppId + "]"; 
            this.Kind = "AppRegistration";
            this.TenantId = tenantId;
            this.AppId = a.AppId;

            this.Properties = new AppRegistrationProperties();
            // A null or empty credential collection becomes an empty list, so PasswordCredentials
            // is never null after construction.
            if (a.PasswordCredentials != null && a.PasswordCredentials.Count > 0)
            {
                this.Properties.PasswordCredentials = a.PasswordCredentials.ToList().Select(p => new AppRegistrationPasswordCredential(p)).ToList();
            }
            else
            {
                this.Properties.PasswordCredentials = new List<AppRegistrationPasswordCredential>();
            }


            
        }

        [JsonProperty("tentantId")]
        public string TenantId { get; set; }
        [JsonProperty("appId")]
        public string AppId { get; set; }
        [JsonProperty("properties")]
        public AppRegistrationProperties Properties { get; set; }

    }

    public class AppRegistrationProperties
    {
                [JsonProperty("passwordCredentials")]
                public List<AppRegistrationPasswordCredential>? PasswordCredentials { get; set; }
    }

    public class AppRegistrationPasswordCredential
    {
        
        /// <summary>
        /// Copies five fields from the Graph credential; nothing else on it is carried over.
        /// </summary>
        public AppRegistrationPasswordCredential(PasswordCredential p) 
        {
            this.DisplayName = p.DisplayName;
            this.EndDateTime = p.EndDateTime;
            this.StartDateTime = p.StartDateTime;
            this.KeyId = p.KeyId;
            this.Hint = p.Hint;
        }

        public string Hint { get; set; }
        public string DisplayName { get; set; }
        public DateTimeOffset? EndDateTime { get; set; }
        public DateTimeOffset? StartDateTime { get; set; }
        public Guid? KeyId { get; set; }

    }
}
