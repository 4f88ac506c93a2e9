using VALRITO.Libraries.Azure.Connections.Interfaces;
using VALRITO.Libraries.Azure.Models;
using VALRITO.Libraries.Azure.Models.AppServices.Certificates;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace VALRITO.Libraries.Azure.Managers.AppServices.Certificates
{
    /// <summary>
    /// Manages certificates
    /// </summary>
    public class CertificateManager : _BaseResourceManager
    {
        public CertificateManager(IAzureApiConnection azureConnectionManager, String subscriptionId)
            : base(azureConnectionManager, subscriptionId) { }

        /// <summary>
        /// Gets a list of certificates in the subscription, excluding those whose name matches any of the exclude filters.
        /// </summary>
        public List<Certificate> GetCertificates(List<string> excludeFilters = null)
        {
            var certificates = GetList<Certificate>($"subscriptions/{_subscriptionId}/providers/Microsoft.Web/certificates", ApiVersion.V_2019_08_01);
            // Filtering only runs when there is at least one certificate and at least one filter;
            // otherwise the list from GetList is returned as is, which may be null.
            if (certificates != null && certificates.Count > 0 && excludeFilters != null && excludeFilters.Count > 0)
            {
                var filteredCertificates = new List<Certificate>();
                foreach (var certificate in certificates)
                {
                    // Each filter is a regular expression matched anywhere in the certificate
                    // name, so a pattern like "test" also excludes names such as "mytest-cert";
                    // anchor it with ^ and $ for exact matches. An invalid pattern makes
                    // Regex.IsMatch throw.
                    if (excludeFilters != null && !excludeFilters.Any(x => Regex.IsMatch(certificate.Name, x)))
                    {
                        filteredCertificates.Add(certificate);
                    }
                }
                // A new list is returned, so the caller never gets the list from GetList once
                // filters have been applied.
                return filteredCertificates;
            }
            return certificates;
        }

        /// <summary>
        /// Gets a list of certificates by resource group in the subscription, excluding those whose name matches any of the exclude filters.
        /// </summary>
        /// <param name="resourceGroupName">Name of the resource group.</param>
        public List<Certificate> GetCertificatesByResourceGroup(string resourceGroupName, List<string> excludeFilters = null)
        {
            var certificates = GetList<Certificate>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/certificates", ApiVersion.V_2019_08_01);
            // Same filtering rules as GetCertificates: a regex match anywhere in the name excludes
            // the certificate, and a null or empty filter list returns the result unchanged.
            if (certificates != null && certificates.Count > 0 && excludeFilters != null && excludeFilters.Count > 0)
            {
                var filteredCertificates = new List<Certificate>();
                foreach (var certificate in certificates)
                {
                    if (excludeFilters != null && !excludeFilters.Any(x => Regex.IsMatch(certificate.Name, x)))
                    {
                        filteredCertificates.Add(certificate);
                    }
                }
                return filteredCertificates;
            }
            return certificates;
        }

        /// <summary>
        /// Gets a certificate by resource group.
        /// </summary>
        /// <param name="resourceGroupName">Name of the resource group.</param>
        /// <param name="name">Name of the certificate.</param>
        public Certificate GetCertificate(string resourceGroupName, string name)
        {
            // The certificate name is placed into the path without escaping.
            return Get<Certificate>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/certificates/{name}", ApiVersion.V_2019_08_01);
        }
    }
}
