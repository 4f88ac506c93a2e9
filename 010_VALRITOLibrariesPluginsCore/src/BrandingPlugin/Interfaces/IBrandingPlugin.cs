using VALRITO.Libraries.Plugins.Core.BrandingPlugin.Models;
using System;

namespace VALRITO.Libraries.Plugins.Core.BrandingPlugin.Interfaces
{
    /// <summary>
    /// Branding plugins expose only identity and a style; they have no database id or settings.
    /// </summary>
    public interface IBrandingPlugin
    {
        /// <summary>
        /// Unique GUID of the Plugin
        /// </summary>
        Guid PluginGUID { get; }

        /// <summary>
        /// Friendly Name of the Plugin
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Version of the Plugin
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Method to get the branding Style
        /// </summary>
        BrandingStyle GetBrandingStyle();
    }
}
