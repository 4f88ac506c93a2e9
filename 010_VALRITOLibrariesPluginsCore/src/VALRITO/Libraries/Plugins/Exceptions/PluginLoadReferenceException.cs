/*
 * Exception type that adds no state, passing each constructor's arguments unchanged to Exception,
 * so catch blocks can tell it apart by type.
 */
using System;
using System.Runtime.Serialization;

namespace VALRITO.Libraries.Plugins.Exceptions
{
    [Serializable()]
    public class PluginLoadReferenceException : Exception
    {
        public PluginLoadReferenceException() : base() { }
        public PluginLoadReferenceException(string message) : base(message) { }
        public PluginLoadReferenceException(string message, System.Exception inner) : base(message, inner) { }
        /// <summary>
        /// Restores the base exception's serialized state, as the Serializable attribute requires.
        /// </summary>
        protected PluginLoadReferenceException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
