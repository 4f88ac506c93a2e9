/*
 * Manages custom metadata definitions over the CustomMetaDatas context. The list methods and Save
 * run results through DecompressCustomValuesFile, and Save also compresses before writing. GetById
 * and GetByName return the context's object without decompression. CountUses and GetUses pass
 * their filters, repository types and role ids to the context unchanged. DecompressCustomMetaDatas
 * is internal static, so other classes in this assembly can reuse it on lists they load.
 */
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Core
{
	public class CustomMetaDataManager : BaseManager
	{
		private readonly CustomMetaDatas _customMetadataContext;

		public CustomMetaDataManager(string connectionString, string domainUser)
			: base(connectionString, domainUser)
		{
			_customMetadataContext = new CustomMetaDatas(connectionString, domainUser);
		}

		/// <summary>
		/// The All variant passes true ahead of the caller's arguments; GetAllActive differs only
		/// by passing false. Every filter, including the nullable type and repository-type filters,
		/// reaches SelectAll as given.
		/// </summary>
		public IList<CustomMetaData> GetAll(int numberOfItems, int page, string filter = "", CustomMetaDataType? customMetaDataTypeId = null, CustomMetaDataRepositoryTypes? repositoryTypes = null, bool onlySearchable = false, string orderBy = "")
		{
			return DecompressCustomMetaDatas(_customMetadataContext.SelectAll(true, numberOfItems, page, filter, customMetaDataTypeId, repositoryTypes, onlySearchable, orderBy));
		}

		public IList<CustomMetaData> GetAllActive(int numberOfItems, int page, string filter = "", CustomMetaDataType? customMetadataTypeId = null, CustomMetaDataRepositoryTypes? repositoryTypes = null, bool onlySearchable = false, string orderBy = "")
		{
			return DecompressCustomMetaDatas(_customMetadataContext.SelectAll(false, numberOfItems, page, filter, customMetadataTypeId, repositoryTypes, onlySearchable, orderBy));
		}

		/// <summary>
		/// Takes the same filters as GetAll without paging or ordering, so a count matching a
		/// listed page needs the same filter values.
		/// </summary>
		public int CountAll(string filter = "", CustomMetaDataType? customMetadataTypeId = null, CustomMetaDataRepositoryTypes? repositoryTypes = null, bool onlySearchable = false)
		{
			return _customMetadataContext.CountAll(true, filter, customMetadataTypeId, repositoryTypes, onlySearchable);
		}

		public int CountAllActive(string filter = "", CustomMetaDataType? customMetadataTypeId = null, CustomMetaDataRepositoryTypes? repositoryTypes = null, bool onlySearchable = false)
		{
			return _customMetadataContext.CountAll(false, filter, customMetadataTypeId, repositoryTypes, onlySearchable);
		}

		/// <summary>
		/// Obsolete alias that calls GetById with basicModel and includeDeletedCustomValues both
		/// false.
		/// </summary>
		[Obsolete("Use GetById")]
		public CustomMetaData GetByKey(int id)
		{
			return GetById(id);
		}

		/// <summary>
		/// Unlike the list methods and Save, this result is not passed through
		/// DecompressCustomValuesFile, so any file bytes stay as the context returns them.
		/// </summary>
		public CustomMetaData GetById(int customMetadataId, bool basicModel = false, bool includeDeletedCustomValues = false)
		{
			return _customMetadataContext.SelectById(customMetadataId, basicModel, includeDeletedCustomValues);
		}

		public CustomMetaData GetByName(string name)
		{
			return _customMetadataContext.SelectByName(name);
		}

		/// <summary>
		/// A non-null CustomMetaDataId picks Update, otherwise Insert. Only metadata whose DataType
		/// is RepositoryItem has its values' files compressed before the write and decompressed in
		/// the returned object. Other data types pass through both steps unchanged.
		/// </summary>
		public CustomMetaData Save(CustomMetaData customMetadata, Guid correlationId)
		{
			if (customMetadata.CustomMetaDataId != null)
				return _customMetadataContext.Update(customMetadata.CompressCustomValuesFile(), GetGuid(correlationId)).DecompressCustomValuesFile();

			return _customMetadataContext.Insert(customMetadata.CompressCustomValuesFile(), GetGuid(correlationId)).DecompressCustomValuesFile();
		}

		/// <summary>
		/// Returns the metadata for the given repository types, decompressed in the same way as the
		/// other list methods.
		/// </summary>
		public List<CustomMetaData> GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes repositoryTypes)
		{
			return DecompressCustomMetaDatas(_customMetadataContext.SelectCustomMetaDatasForRepositoryTypes(repositoryTypes));
		}

		public List<CustomMetaData> GetCustomMetaDatasByContractId(int id)
		{
			return DecompressCustomMetaDatas(_customMetadataContext.SelectByContractId(id));
		}

		public List<CustomMetaData> GetCustomMetaDatasByEndPointId(int id)
		{
			return DecompressCustomMetaDatas(_customMetadataContext.SelectByEndPointId(id));
		}

		public List<CustomMetaData> GetCustomMetaDatasByMessageTypeId(int id)
		{
			return DecompressCustomMetaDatas(_customMetadataContext.SelectByMessageTypeId(id));
		}

		public List<CustomMetaData> GetCustomMetaDatasBySystemId(int id)
		{
			return DecompressCustomMetaDatas(_customMetadataContext.SelectBySystemId(id));
		}

		public List<CustomMetaData> GetCustomMetaDatasByServiceId(int id)
		{
			return DecompressCustomMetaDatas(_customMetadataContext.SelectByServiceId(id));
		}

		public List<CustomMetaData> GetCustomMetaDatasByIntegrationId(int id)
		{
			return DecompressCustomMetaDatas(_customMetadataContext.SelectByIntegrationId(id));
		}

		public List<CustomMetaData> GetCustomMetaDatasByResourceId(int id)
		{
			return DecompressCustomMetaDatas(_customMetadataContext.SelectByResourceId(id));
		}

		/// <summary>
		/// Pure pass-through to the context. Unless given, includeDeleted, filter and roleIds keep
		/// their defaults of false, an empty string and null.
		/// </summary>
		public int CountUses(List<CustomMetaDataFilter> customMetadataFilters, CustomMetaDataRepositoryTypes repositoryTypes, bool includeDeleted = false, string filter = "", List<int> roleIds = null)
		{
			return _customMetadataContext.CountUses(customMetadataFilters, repositoryTypes, includeDeleted, filter, roleIds);
		}

		/// <summary>
		/// numberOfItems and page default to -1 and are handed to the context unchanged, so their
		/// meaning is set by the context's GetUses. The CustomMetaDataUses rows come back without
		/// any decompression step.
		/// </summary>
		public List<CustomMetaDataUses> GetUses(List<CustomMetaDataFilter> customMetaDataFilters, CustomMetaDataRepositoryTypes repositoryTypes, int numberOfItems = -1, int page = -1, bool includeDeleted = false, string filter = "", string orderBy = "", List<int> roleIds = null)
		{
			return _customMetadataContext.GetUses(customMetaDataFilters, repositoryTypes, numberOfItems, page, includeDeleted, filter, orderBy, roleIds);
		}

		public void Delete(CustomMetaData customMetadata, Guid correlationId)
		{
			_customMetadataContext.Delete(customMetadata, GetGuid(correlationId));
		}

		/// <summary>
		/// Delegates to the context's Restore. CustomFieldTypeManager, by contrast, restores by
		/// clearing IsDeleted and saving.
		/// </summary>
		public void Restore(CustomMetaData customMetadata, Guid correlationId)
		{
			_customMetadataContext.Restore(customMetadata, GetGuid(correlationId));
		}

		/// <summary>
		/// Returns the same list after decompressing each entry; null or empty input is returned as
		/// is. The reference returned by DecompressCustomValuesFile is dropped, so this relies on
		/// that call changing each entry's values in place.
		/// </summary>
		internal static List<CustomMetaData> DecompressCustomMetaDatas(List<CustomMetaData> customMetadatas)
		{
			if (customMetadatas != null && customMetadatas.Count > 0)
			{
				customMetadatas.ForEach(cf => cf.DecompressCustomValuesFile());
			}
			return customMetadatas;
		}

		/// <summary>
		/// True only when SelectByName returns no metadata for that name.
		/// </summary>
		public bool IsNameAvailable(string customMetadataName)
		{
			return _customMetadataContext.SelectByName(customMetadataName) == null;
		}
	}
}
