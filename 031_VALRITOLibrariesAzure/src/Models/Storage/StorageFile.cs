/*
 * Plain description of a file in a share: share name, path, size, dates and address, with a
 * concrete Dictionary for metadata where Queue uses an interface.
 */
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Azure.Models.Storage
{
    public class StorageFile
    {
        public string Name { get; set; }
        public DateTimeOffset? LastModifiedDate { get; set; }
        public DateTimeOffset? CreateDate { get; set; }
        public long Length { get; set; }
        public Uri Uri { get; set; }
        public string ShareName { get; set; }
        public Dictionary<string, string> MetaData { get; set; }
        public string Path { get; set; }
    }
}
