using System;

namespace VALRITO.Libraries.Plugins.Core.MessageEncodingPlugin.Interfaces
{
    /// <summary>
    /// Interface for the Message Encoding Plugin
    /// </summary>
    public interface IMessageEncodingPluginBase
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
        /// Description of the Plugin
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Version of the Plugin
        /// </summary>
        string Version { get; }
    }
}
