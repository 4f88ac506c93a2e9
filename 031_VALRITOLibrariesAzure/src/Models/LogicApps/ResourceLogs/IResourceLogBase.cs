/*
 * Declares the properties shared by resource log entries: six settable strings that describe the
 * entry's source and operation, and a DateTime Time.
 */
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Api.Custom;
using Newtonsoft.Json;
using System;

namespace VALRITO.Libraries.Azure.Models.LogicApps.ResourceLogs
{
    public interface IResourceLogBase
    {
        string Category { get; set; }
        string Level { get; set; }
        string Location { get; set; }
        string OperationName { get; set; }
        string ResourceId { get; set; }
        DateTime Time { get; set; }
        string Type { get; set; }
    }
}
