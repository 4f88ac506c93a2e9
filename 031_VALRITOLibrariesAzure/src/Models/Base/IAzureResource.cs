/*
 * Describes an Azure resource: the Id, Name and Type from IAzureResourceReference, plus a Location
 * and a Tags map from string to string.
 */
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Api.Custom;
using VALRITO.Libraries.Azure.Models.Base;
using VALRITO.Libraries.Common.Extentions;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VALRITO.Libraries.Azure.Models.Base
{
    /// <summary>
    /// Azure Rscource Model
    /// </summary>
    public interface IAzureResource : IAzureResourceReference
    {
        string Location { get; set; }
        Dictionary<string, string> Tags { get; set; }
    }
}
