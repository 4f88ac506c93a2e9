/*
 * Checks how custom values attached to repository-item metadata are packed before storage and
 * unpacked after reading, reaching the internal CustomValuesExtension through reflection. Packing
 * turns a changed file's Base64 text into gzipped bytes in File and leaves other metadata types
 * alone. Unpacking restores the bytes and sets a content type from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Model.Config;
using Xunit;

namespace Backend.Tests.Core
{
    public class CustomValueFilesTests
    {
        [Fact]
        public void RepositoryItemFiles_AreStoredGzippedAndReadBackWithTheirContentType()
        {
            // The managers pack files before they store an item and unpack them after reading.
            var extension = typeof(SystemParameterKeys).Assembly.GetType("VALRITO.Libraries.Core.CustomValuesExtension");
            // A PDF header followed by 1000 repeated letters compresses well, so the packed size
            // must come out smaller. The header also lets the unpacker name the content type.
            var file = Encoding.ASCII.GetBytes("%PDF-1.4\n" + new string('a', 1000));
            var attached = new CustomValue { Value = "contract.pdf", FileChanged = true, FileBase64 = Convert.ToBase64String(file) };
            // A Table value that already holds raw bytes. Packing must leave these bytes as they
            // are, because only repository items are packed.
            var table = new CustomValue { Value = "rows", File = new byte[] { 1, 2, 3 } };
            var item = new Integration
            {
                CustomMetaDatas = new List<CustomMetaData>
                {
                    new CustomMetaData { DataType = CustomMetaDataType.RepositoryItem, CustomValues = new List<CustomValue> { attached } },
                    new CustomMetaData { DataType = CustomMetaDataType.Table, CustomValues = new List<CustomValue> { table } },
                }
            };

            extension.GetMethod("CompressNewCustomValuesFileBase64").MakeGenericMethod(typeof(Integration)).Invoke(null, new object[] { item });

            Assert.Equal(new byte[] { 0x1F, 0x8B }, attached.File.Take(2));
            Assert.True(attached.File.Length < file.Length);
            Assert.Equal(new byte[] { 1, 2, 3 }, table.File);

            extension.GetMethod("DecompressCustomValuesFile", new[] { typeof(CustomMetaData) }).Invoke(null, new object[] { item.CustomMetaDatas[0] });
            Assert.Equal(file, attached.File);
            Assert.Equal("application/pdf", attached.ContentType);
        }

        [Fact]
        public void RepositoryItemMetadataWithoutValues_IsStoredAsItIs()
        {
            var extension = typeof(SystemParameterKeys).Assembly.GetType("VALRITO.Libraries.Core.CustomValuesExtension");
            var item = new Integration { CustomMetaDatas = new List<CustomMetaData> { new CustomMetaData { DataType = CustomMetaDataType.RepositoryItem } } };

            // Metadata with null CustomValues must pass through without being filled in and
            // without throwing.
            extension.GetMethod("CompressNewCustomValuesFileBase64").MakeGenericMethod(typeof(Integration)).Invoke(null, new object[] { item });

            Assert.Null(item.CustomMetaDatas[0].CustomValues);
        }
    }
}
