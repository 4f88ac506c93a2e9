/*
 * Exception hierarchy for message transformation failures, where a stylesheet subtype and a body
 * subtype each carry a line and position, so callers can catch the base type or either case.
 */
using System;

namespace VALRITO.Libraries.Plugins.Core.AlarmPlugin
{
    public class TransformMessageException : Exception
    {
        public TransformMessageException() { }
        public TransformMessageException(string message) : base(message) { }
        public TransformMessageException(string message, Exception inner) : base(message, inner) { }
    }

    public class TransformMessageStylesheetException : TransformMessageException
    {
        /// <summary>
        /// No constructor sets this or LinePosition, so both stay 0 unless the thrower assigns them
        /// after construction.
        /// </summary>
        public int LineNumber { get; set; }
        public int LinePosition { get; set; }

        public TransformMessageStylesheetException() { }
        public TransformMessageStylesheetException(string message) : base(message) { }
        public TransformMessageStylesheetException(string message, Exception inner) : base(message, inner) { }
    }

    public class TransformMessageBodyException : TransformMessageException
    {
        /// <summary>
        /// These are declared separately from the stylesheet subtype's, so a handler catching only
        /// the base type must cast to read them.
        /// </summary>
        public int LineNumber { get; set; }
        public int LinePosition { get; set; }
        public TransformMessageBodyException() { }
        public TransformMessageBodyException(string message) : base(message) { }
        public TransformMessageBodyException(string message, Exception inner) : base(message, inner) { }
    }
}
