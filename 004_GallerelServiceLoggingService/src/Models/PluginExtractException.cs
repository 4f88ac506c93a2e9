/*
 * Exception type for plugin extraction failures, with the standard constructor set of a
 * serializable exception.
 */
using System;
using System.Runtime.Serialization;

namespace Gallerel.Service.LoggingService.Models
{
    [Serializable]
    public class PluginExtractException : Exception
    {
        public PluginExtractException()
        {
        }

        public PluginExtractException(string message) : base(message)
        {
        }

        public PluginExtractException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Runs when the exception is rebuilt from serialized data; it adds no fields of its own.
        /// </summary>
        protected PluginExtractException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
