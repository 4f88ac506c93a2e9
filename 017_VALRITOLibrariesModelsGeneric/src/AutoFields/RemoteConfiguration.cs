/*
 * Serializable pair of strings that holds a schema and its settings.
 */
using System;

namespace VALRITO.Libraries.Models.Generic.AutoFields
{
    [Serializable]
    public class RemoteConfiguration
    {
        public string Schema { get; set; }
        public string Settings { get; set; }
    }
}
