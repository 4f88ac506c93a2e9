/*
 * Serializable pair of strings, Schema and Settings, with no behaviour.
 */
using System;

namespace VALRITO.Models.Generic.AutoFields
{
    [Serializable]
    public class RemoteConfiguration
    {
        public string Schema { get; set; }
        public string Settings { get; set; }
    }
}
