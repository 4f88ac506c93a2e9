/*
 * Reads custom values through the CustomValues context and turns stored file bytes back into plain
 * bytes where needed. Single-value reads and CustomFieldId list reads run DecompressFile on each
 * value, and GetFileStream decompresses just the file into a reader. The CustomMetaDataId reads
 * and the default-table read return the context's lists without that step. Unlike the other
 * managers here, it does not derive from BaseManager and has no write methods.
 */
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Utils;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace VALRITO.Libraries.Core
{
	public class CustomValueManager
	{
		private readonly CustomValues customValueContext;

		public CustomValueManager(string connectionString, string domainUser)
		{
			customValueContext = new CustomValues(connectionString, domainUser);
		}

		/// <summary>
		/// A null from Select passes through, since DecompressFile returns null for null input.
		/// </summary>
		public CustomValue GetCustomValueById(int customValueId)
		{
			return customValueContext.Select(customValueId).DecompressFile();
		}

		/// <summary>
		/// Returns null when the value has no file. Otherwise it returns a reader over the
		/// decompressed bytes using Encoding.Default, holding the whole decompressed file in a
		/// MemoryStream. The caller owns the reader and should dispose it.
		/// </summary>
		public StreamReader GetFileStream(int customValueId)
		{
			var file = customValueContext.SelectFile(customValueId);

			if (file != null)
			{
				return new StreamReader(new MemoryStream(GZipCompressor.Decompress(file)), Encoding.Default);
			}

			return null;
		}

		public int CountByCustomFieldId(int customFieldId)
		{
			return customValueContext.CountByCustomFieldId(customFieldId);
		}

		public int CountByCustomFieldId(int customFieldId, bool includeDeleted, string filter)
		{
			return customValueContext.CountByCustomFieldId(customFieldId, includeDeleted, filter);
		}

		public List<CustomValue> GetByCustomFieldId(int customFieldId)
		{
			return DecompressCustomValues(customValueContext.SelectByCustomFieldId(customFieldId));
		}

		public List<CustomValue> GetByCustomFieldId(int customFieldId, int numberOfItems, int page, bool includeDeleted = false, string filter = "", bool basicModel = false)
		{
			return DecompressCustomValues(customValueContext.SelectByCustomFieldId(customFieldId, numberOfItems, page, includeDeleted, filter, basicModel));
		}

		public int CountByCustomMetaDataId(int customMetaDataId)
		{
			return customValueContext.CountByCustomMetaDataId(customMetaDataId);
		}

		public int CountByCustomMetaDataId(int customMetaDataId, bool includeDeleted, string filter, bool matchNameOnly = false)
		{
			return customValueContext.CountByCustomMetaDataId(customMetaDataId, includeDeleted, filter, matchNameOnly);
		}

		/// <summary>
		/// These metadata-keyed reads return values as loaded, without DecompressFile, so any File
		/// bytes are left in their stored form.
		/// </summary>
		public List<CustomValue> GetByCustomMetaDataId(int customMetaDataId)
		{
			return customValueContext.SelectByCustomMetaDataId(customMetaDataId);
		}

		public List<CustomValue> GetByCustomMetaDataId(int customMetaDataId, int numberOfItems, int page, bool includeDeleted = false, string filter = "", bool basicModel = false, bool matchNameOnly = false)
		{
			return customValueContext.SelectByCustomMetaDataId(customMetaDataId, numberOfItems, page, includeDeleted, filter, basicModel, matchNameOnly);
		}

		public List<CustomValue> GetDefaultTableValueByCustomMetaDataId(int customMetaDataId)
		{
			return customValueContext.SelectDefaultTableValueByCustomMetaDataId(customMetaDataId);
		}

		/// <summary>
		/// Decompresses each value in the list and returns that same list; null and empty lists are
		/// returned unchanged.
		/// </summary>
		private List<CustomValue> DecompressCustomValues(List<CustomValue> customValues)
		{
			if (customValues != null && customValues.Count > 0)
			{
				customValues.ForEach(cv => cv.DecompressFile());
			}

			return customValues;
		}
	}
}
