using System;
using System.IO;
using VALRITO.Libraries.Plugins.Core.MessageEncodingPlugin.Interfaces;

namespace VALRITO.Libraries.Plugins.Core.MessageEncodingPlugin
{
    /// <summary>
    /// Base class of the message-encoding plug-ins that convert a message body.
    /// </summary>
    public abstract class MessageEncodingPluginConvert : IMessageEncodingPluginConvert
    {
        public abstract Guid PluginGUID { get; }
        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract string Version { get; }
        public abstract MemoryStream Convert(MemoryStream data, out string encoding);
    }
}
