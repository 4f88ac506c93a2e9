/*
 * Plain storage queue model with no JSON mapping; nullable times and length stay null when
 * unknown, and Metadata is typed as an interface so any dictionary fits.
 */
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Azure.Models.Storage
{
    public class Queue
    {
        public string Name { get; set; }
        public DateTimeOffset? FirstMessageInsertionTime { get; set; }
        public DateTimeOffset? FirstMessageExpirationTime { get; set; }
        public int? Length { get; set; }
        public bool EncodeMessage { get; set; }
        public IDictionary<string, string> Metadata { get; set; }
        public Uri Uri { get; set; }
    }
}
