/*
 * Extension methods that compress custom value file bytes before storage and decompress them after
 * loading. They apply to custom fields whose ValueType has CustomFieldTypeId 2, to metadata whose
 * DataType is RepositoryItem, and to single values. The public methods check for null and the
 * type, then call private Compress or Decompress overloads that walk the value list; those in turn
 * call the byte-array overloads that wrap GZipCompressor. Decompression also fills each value's
 * ContentType from the restored bytes, and the object-level methods change the object they receive
 * and return that same reference.
 */
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Utils;
using System;
using System.Linq;

namespace VALRITO.Libraries.Core
{
	static class CustomValuesExtension
	{
		/// <summary>
		/// First, any RepositoryItem value marked FileChanged that carries FileBase64 has File
		/// decoded from that string; Convert.FromBase64String throws FormatException on malformed
		/// input. Then every metadata entry goes through CompressCustomValuesFile, which compresses
		/// the File of each value in RepositoryItem entries, changed or not. A null CustomMetaDatas
		/// skips both steps.
		/// </summary>
		public static T CompressNewCustomValuesFileBase64<T>(this T item) where T : IRepositoryItem
		{
			if (item.CustomMetaDatas != null)
			{
				foreach (CustomMetaData customMetadata in item.CustomMetaDatas)
				{
					if (customMetadata.DataType == CustomMetaDataType.RepositoryItem && customMetadata.CustomValues != null)
					{
						foreach (CustomValue customValue in customMetadata.CustomValues)
						{
							if (customValue.FileChanged && customValue.FileBase64 != null)
							{
								customValue.File = Convert.FromBase64String(customValue.FileBase64);
							}
						}
					}
				}

				// Assigning to the lambda parameter does not touch the list. The compression takes
				// effect because CompressCustomValuesFile changes each entry's values itself.
				item.CustomMetaDatas.ForEach(cmd => cmd = cmd.CompressCustomValuesFile());
			}

			return item;
		}

		public static CustomField CompressCustomValuesFile(this CustomField customField)
		{
			if (customField != null)
			{
				// ValueType is read without a null check, so any field passed here must have it
				// set.
				if (customField.ValueType.CustomFieldTypeId == 2)
				{
					customField = Compress(customField);
				}
			}

			return customField;
		}

		public static CustomMetaData CompressCustomValuesFile(this CustomMetaData customMetaData)
		{
			if (customMetaData != null)
			{
				if (customMetaData.DataType == CustomMetaDataType.RepositoryItem)
				{
					customMetaData = Compress(customMetaData);
				}
			}

			return customMetaData;
		}

		public static CustomField DecompressCustomValuesFile(this CustomField customField)
		{
			if (customField != null)
			{
				if (customField.ValueType.CustomFieldTypeId == 2)
				{
					customField = Decompress(customField);
				}
			}

			return customField;
		}

		public static CustomMetaData DecompressCustomValuesFile(this CustomMetaData customMetaData)
		{
			if (customMetaData != null)
			{
				if (customMetaData.DataType == CustomMetaDataType.RepositoryItem)
				{
					customMetaData = Decompress(customMetaData);
				}
			}

			return customMetaData;
		}

		public static CustomValue CompressFile(this CustomValue customValue)
		{
			// Compresses when the value's type has CustomFieldTypeId 2 or when File is non-null,
			// so a value with no ValueType but with bytes is still compressed. With id 2 and a
			// null File, the byte overload returns null unchanged.
			if (customValue != null && ((customValue.ValueType != null && customValue.ValueType.CustomFieldTypeId == 2) || customValue.File != null))
			{
				customValue.File = Compress(customValue.File);
			}

			return customValue;
		}

		public static CustomValue DecompressFile(this CustomValue customValue)
		{
			if (customValue != null && ((customValue.ValueType != null && customValue.ValueType.CustomFieldTypeId == 2) || customValue.File != null))
			{
				customValue.File = Decompress(customValue.File);
				// ContentType is computed after decompression, so it sees the restored bytes and
				// not the compressed ones.
				customValue.ContentType = MimeTypes.GetContentType(customValue.Value, customValue.File, false);
			}

			return customValue;
		}

		private static CustomField Compress(CustomField customField)
		{
			if (customField.CustomValues != null)
			{
				if (customField.ValueType.CustomFieldTypeId == 2 && customField.CustomValues.Count > 0)
				{
					customField.CustomValues.ToList().ForEach(cv => {
						cv.File = Compress(cv.File);
					});
				}
			}
			return customField;
		}

		private static CustomMetaData Compress(CustomMetaData customMetaData)
		{
			if (customMetaData.CustomValues != null)
			{
				if (customMetaData.DataType == CustomMetaDataType.RepositoryItem && customMetaData.CustomValues.Count > 0)
				{
					customMetaData.CustomValues.ForEach(cv => {
						cv.File = Compress(cv.File);
					});
				}
			}

			return customMetaData;
		}

		private static CustomField Decompress(CustomField customField)
		{
			if (customField.CustomValues != null)
			{
				if (customField.ValueType.CustomFieldTypeId == 2 && customField.CustomValues.Count > 0)
				{
					// This repeats the type and count checks made by the public caller, then
					// decompresses each value's File and sets its ContentType from the result.
					customField.CustomValues.ToList().ForEach(cv => {
						cv.File = Decompress(cv.File);
						cv.ContentType = MimeTypes.GetContentType(cv.Value, cv.File, false);
					});
				}
			}

			return customField;
		}

		private static CustomMetaData Decompress(CustomMetaData customMetaData)
		{
			if (customMetaData.CustomValues != null)
			{
				if (customMetaData.DataType == CustomMetaDataType.RepositoryItem && customMetaData.CustomValues.Count > 0)
				{
					customMetaData.CustomValues.ForEach(cv => {
						cv.File = Decompress(cv.File);
						cv.ContentType = MimeTypes.GetContentType(cv.Value, cv.File, false);
					});
				}
			}

			return customMetaData;
		}

		/// <summary>
		/// Null and zero-length arrays come back as they are, without calling GZipCompressor.
		/// Decompress below uses the same guard, so an empty file stays empty on both paths.
		/// </summary>
		private static byte[] Compress(byte[] file)
		{
			if (file != null && file.Length > 0)
			{
				return GZipCompressor.Compress(file);
			}

			return file;
		}

		private static byte[] Decompress(byte[] file)
		{
			if (file != null && file.Length > 0)
			{
				return GZipCompressor.Decompress(file);
			}

			return file;
		}
	}
}
