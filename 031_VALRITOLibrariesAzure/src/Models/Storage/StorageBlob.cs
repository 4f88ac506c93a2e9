/*
 * Plain blob description; Length is a non-nullable long, so 0 cannot tell an empty blob from an
 * unset one, while the dates are nullable.
 */
using System;

namespace VALRITO.Libraries.Azure.Models.Storage
{
    public class StorageBlob
    {
        public string FullName { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public DateTimeOffset? LastModifiedDate { get; set; }
        public DateTimeOffset? CreateDate { get; set; }
        public Uri Uri { get; set; }
        public long Length { get; set; }
    }
}
