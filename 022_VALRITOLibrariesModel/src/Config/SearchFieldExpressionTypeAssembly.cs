/*
 * Identifies the plugin assembly behind a search field expression type by a required GUID and a
 * version string.
 */
using System;
using System.ComponentModel.DataAnnotations;
using VALRITO.Libraries.Model.Config.Interfaces;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable()]
    public class SearchFieldExpressionTypeAssembly
    {
        [Required]
        public Guid PluginGUID { get; set; }
        public string Version { get; set; }
    }
}
