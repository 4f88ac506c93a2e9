/*
 * Thin manager over the CustomFieldTypes data context: paged lists and counts, lookups by id, name
 * or plugin GUID, and save, delete and restore. Unlike the custom field and metadata managers, it
 * has no compression step. Restore is built on GetById and Save rather than on a dedicated context
 * call.
 */
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Core
{
	public class CustomFieldTypeManager : BaseManager
	{
		private readonly CustomFieldTypes customFieldTypeContext;

		public CustomFieldTypeManager(string connectionString, string domainUser)
			: base(connectionString, domainUser)
		{
			customFieldTypeContext = new CustomFieldTypes(connectionString, domainUser);
		}

		public IList<CustomFieldType> GetAll(int numberOfItems, int page, string filter = "")
		{
			// ToList copies the context's result into a new List before it is returned as IList.
			return customFieldTypeContext.SelectAll(true, numberOfItems, page, filter).ToList();
		}

		public IList<CustomFieldType> GetAllActive(int numberOfItems, int page, string filter = "")
		{
			return customFieldTypeContext.SelectAll(false, numberOfItems, page, filter).ToList();
		}

		public int CountAll(string filter = "")
		{
			return customFieldTypeContext.CountAll(true, filter);
		}

		public int CountAllActive(string filter = "")
		{
			return customFieldTypeContext.CountAll(false, filter);
		}

		[Obsolete("Use GetById")]
		public CustomFieldType GetByKey(int customFieldTypeId)
		{
			return GetById(customFieldTypeId);
		}

		public CustomFieldType GetById(int customFieldTypeId)
		{
			return customFieldTypeContext.SelectById(customFieldTypeId);
		}

		public CustomFieldType GetByName(string name)
		{
			return customFieldTypeContext.SelectByName(name);
		}

		public CustomFieldType GetCustomFieldByPluginGUID(Guid pluginGUID)
		{
			return customFieldTypeContext.SelectByPluginGUID(pluginGUID);
		}

		/// <summary>
		/// A non-null CustomFieldTypeId picks Update, otherwise Insert. Here correlationId reaches
		/// the context as given, while Delete below passes it through GetGuid first.
		/// </summary>
		public CustomFieldType Save(CustomFieldType customField, Guid correlationId)
		{
			if (customField.CustomFieldTypeId != null)
				return customFieldTypeContext.Update(customField, correlationId);

			return customFieldTypeContext.Insert(customField, correlationId);
		}

		public void Delete(CustomFieldType customField, Guid correlationId)
		{
			customFieldTypeContext.Delete(customField, GetGuid(correlationId));
		}

		/// <summary>
		/// Loads the type, clears IsDeleted and saves it through Save. The key must name an
		/// existing type, because the result of GetById is used without a null check.
		/// </summary>
		public CustomFieldType Restore(int key, Guid correlationId)
		{
			var item = this.GetById(key);

			item.IsDeleted = false;

			return Save(item, correlationId);
		}
	}
}
