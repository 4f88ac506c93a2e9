/*
 * Declares the three string properties that identify an Azure resource by id, name and type;
 * IAzureResource extends it with location and tags.
 */
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Api.Custom;
using VALRITO.Libraries.Azure.Models.Base;
using VALRITO.Libraries.Common.Extentions;
using Newtonsoft.Json;
using System;

namespace VALRITO.Libraries.Azure.Models.Base
{
    /// <summary>
    /// Azure Rscource Reference Model
    /// </summary>
    public interface IAzureResourceReference
    {
        string Id { get; set; }
        string Name { get; set; }
        string Type { get; set; }
    }
}
