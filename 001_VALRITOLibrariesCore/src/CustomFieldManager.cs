/*
 * Serves custom fields from the CustomFields data context, keeping their value files compressed in
 * storage and readable for callers. Each method here that returns CustomField objects passes them
 * through DecompressCustomValuesFile, and Save compresses the field just before Insert or Update.
 * Counts and IsNameAvailable go straight to the context. In each All and Active pair, the only
 * difference is the leading true or false given to SelectAll or CountAll.
 */
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Core
{
	public class CustomFieldManager : BaseManager
	{
		private readonly CustomFields customFieldContext;

		public CustomFieldManager(string connectionString, string domainUser)
			: base(connectionString, domainUser)
		{
			customFieldContext = new CustomFields(connectionString, domainUser);
		}

		/// <summary>
		/// Every argument after the leading true reaches SelectAll unchanged. The list that comes
		/// back is decompressed by DecompressCustomFields and returned as that same list.
		/// </summary>
		public IList<CustomField> GetAll(int numberOfItems, int page, string filter = "", int? customFieldTypeId = null, bool basicModel = false, string orderBy = "")
		{
			return DecompressCustomFields(customFieldContext.SelectAll(true, numberOfItems, page, filter, customFieldTypeId, basicModel, orderBy));
		}

		/// <summary>
		/// This is the unpaged overload: SelectAll is called with only the flag, with no paging,
		/// filter or ordering arguments.
		/// </summary>
		public IList<CustomField> GetAllActive()
		{
			return DecompressCustomFields(customFieldContext.SelectAll(false));
		}

		public IList<CustomField> GetAllActive(int numberOfItems, int page, string filter = "", int? customFieldTypeId = null, bool basicModel = false, string orderBy = "")
		{
			return DecompressCustomFields(customFieldContext.SelectAll(false, numberOfItems, page, filter, customFieldTypeId, basicModel, orderBy));
		}

		public int CountAll(string filter = "", int? customFieldTypeId = null)
		{
			return customFieldContext.CountAll(true, filter, customFieldTypeId);
		}

		public int CountAllActive(string filter = "", int? customFieldTypeId = null)
		{
			return customFieldContext.CountAll(false, filter, customFieldTypeId);
		}

		[Obsolete("Use GetById")]
		public CustomField GetByKey(int customFieldId, bool basicModel = false)
		{
			return GetById(customFieldId, basicModel);
		}

		public CustomField GetById(int customFieldId, bool basicModel = false, bool includeDeleted = false)
		{
			// A null result is returned as null, since DecompressCustomValuesFile checks for null
			// before touching the field.
			return customFieldContext.SelectById(customFieldId, basicModel, includeDeleted).DecompressCustomValuesFile();
		}

		public CustomField GetByName(string name)
		{
			return customFieldContext.SelectByName(name).DecompressCustomValuesFile();
		}

		/// <summary>
		/// A non-null CustomFieldId selects Update, otherwise Insert. The field is compressed right
		/// before the write, and the field the context returns is decompressed, so callers get
		/// readable files from the return value.
		/// </summary>
		public CustomField Save(CustomField customField, Guid correlationId)
		{
			if (customField.CustomFieldId != null)
				return customFieldContext.Update(customField.CompressCustomValuesFile(), GetGuid(correlationId)).DecompressCustomValuesFile();

			return customFieldContext.Insert(customField.CompressCustomValuesFile(), GetGuid(correlationId)).DecompressCustomValuesFile();
		}

		public List<CustomField> GetCustomFieldsByContractId(int id)
		{
			return DecompressCustomFields(customFieldContext.SelectByContractId(id));
		}

		public List<CustomField> GetCustomFieldsByEndPointId(int id)
		{
			return DecompressCustomFields(customFieldContext.SelectByEndPointId(id));
		}

		public List<CustomField> GetCustomFieldsByMessageTypeId(int id)
		{
			return DecompressCustomFields(customFieldContext.SelectByMessageTypeId(id));
		}

		public List<CustomField> GetCustomFieldsBySystemId(int id)
		{
			return DecompressCustomFields(customFieldContext.SelectBySystemId(id));
		}

		public List<CustomField> GetCustomFieldsByServiceId(int id)
		{
			return DecompressCustomFields(customFieldContext.SelectByServiceId(id));
		}

		public List<CustomField> GetCustomFieldsByIntegrationId(int id)
		{
			return DecompressCustomFields(customFieldContext.SelectByIntegrationId(id));
		}

		public void Delete(CustomField customField, Guid correlationId)
		{
			customFieldContext.Delete(customField, GetGuid(correlationId));
		}

		public void Restore(CustomField customField, Guid correlationId)
		{
			customFieldContext.Restore(customField, GetGuid(correlationId));
		}

		/// <summary>
		/// Returns the same list it receives; null or empty lists come back untouched. The result
		/// of DecompressCustomValuesFile is dropped, so this relies on that call changing each
		/// field's values in place.
		/// </summary>
		private List<CustomField> DecompressCustomFields(List<CustomField> customFields)
		{
			if (customFields != null && customFields.Count > 0)
			{
				customFields.ForEach(cf => cf.DecompressCustomValuesFile());
			}

			return customFields;
		}

		/// <summary>
		/// True only when SelectByName returns null. The found field is not decompressed, since
		/// only its presence matters.
		/// </summary>
		public bool IsNameAvailable(string customFieldName)
		{
			return customFieldContext.SelectByName(customFieldName) == null;
		}
	}
}
