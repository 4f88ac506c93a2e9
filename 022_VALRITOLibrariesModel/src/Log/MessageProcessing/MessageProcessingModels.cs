/*
 * Carries one logged event through processing: its metadata, an optional context and a list of
 * bodies, each held as raw SqlBinary data. Flags on the event tell whether the content looks like
 * XML or JSON. A flag on the context tells whether it is compressed, and one on each body whether
 * it is fragmented.
 */
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;

namespace VALRITO.Libraries.Model.Log.MessageProcessing
{
    public class BodyToProcess
    {
        public int BodyId { get; set; }
        public bool IsFragmented { get; set; }
        /// <summary>
        /// Nullable, so an unknown size is distinct from zero.
        /// </summary>
        public long? Size { get; set; }
        public SqlBinary Body { get; set; }
    }
    public class ContextToProcess
    {
        public bool IsCompressed { get; set; }
        public SqlBinary Context { get; set; }
    }
    public class EventToProcess
    {
        public EventToProcess()
        {
            // Guid.Empty is already the default value; a new event reads it until an id is
            // assigned.
            EventId = Guid.Empty;
        }
        public Guid EventId { get; set; }
        public DateTimeOffset LogDateTime { get; set; }

        public Guid? MessageGUID { get; set; }
        public Guid? LocalInterchangeId { get; set; }
        public string ApplicationInterchangeId { get; set; }
        public long LogAgentValueId { get; set; }
        public string OriginalMessageTypeName { get; set; }
        public ProcessingState ProcessingState { get; set; }
        public LogDatabase LogDatabase { get; set; }
        public bool IsProbablyXML { get; set; }
        public bool IsProbablyJSON { get; set; } 
        public long? TotalSize { get; set; }
        public int? EndPointId { get; set; }
        public int? MessageTypeId { get; set; }
        public Direction EndPointDirection { get; set; }
        public EventDirection? EventDirection { get; set; }
        //Used for indexing
        public ContextToProcess ContextToProcess { get; set; }
        public List<BodyToProcess> BodiesToProcess { get; set; }
    }
}
