/*
 * Reads and writes display field configurations through stored procedures. Each configuration
 * carries its list of display fields, and each field carries the detail object that matches its
 * type. Insert and Update write the configuration row and then reconcile its display field links
 * inside one transaction scope. After the scope ends, they reload the saved record through
 * SelectById. Every read goes through the private Query, which folds the joined result rows into
 * one object graph per configuration. Update reads the stored links through DisplayFields before
 * writing, so the reconcile steps can compare old against new.
 */
namespace VALRITO.Libraries.DAL.Config
{
	#region using statements

	using Base;
	using Common.Sql.DAL.Dapper;
	using Dapper;
	using global::Microsoft.Data.SqlClient;
	using Model.Config;
	using Model.Config.Comparers;
	using Model.Config.Interfaces;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Transactions;

	#endregion using statements

	public class DisplayFieldConfigurations : DataAccess
	{
		#region constructors

		public DisplayFieldConfigurations(string connectionString, string currentUser) : base(connectionString,
			currentUser)
		{
		}

		#endregion constructors

		#region methods

		[Obsolete("Use SelectById", true)]
		public DisplayFieldConfiguration SelectByKey(int displayFieldConfigurationId)
		{
			// Marked obsolete with error set to true, so any call to it fails to compile; it only
			// forwards to SelectById.
			return SelectById(displayFieldConfigurationId);
		}

		public DisplayFieldConfiguration SelectById(int displayFieldConfigurationId)
		{
			var p = new DynamicParameters();
			p.Add("@displayFieldConfigurationId", displayFieldConfigurationId);

			// FirstOrDefault gives null when the procedure returns no row for the id.
			return Query(p, "cnfg_DisplayFieldConfigurations_SelectByKey").FirstOrDefault();
		}

		public List<DisplayFieldConfiguration> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter,
			DisplayFieldViewType displayFieldViewType, string orderBy)
		{
			var p = new DynamicParameters();
			p.Add("@includeDeleted", includeDeleted);
			p.Add("@numberOfItems", numberOfItems);
			p.Add("@page", page);

			// The filter is left out when null or empty, while orderBy below is left out when null
			// or whitespace, so a whitespace-only filter is still sent.
			if (!string.IsNullOrEmpty(filter))
			{
				p.Add("@filter", filter);
			}

			// All and Unknown send no @viewType, so the procedure applies no view type
			// restriction; any other value is passed as given.
			switch (displayFieldViewType)
			{
				case DisplayFieldViewType.All:
				case DisplayFieldViewType.Unknown:
					break;

				default:
					p.Add("@viewType", displayFieldViewType);
					break;
			}

			if (!string.IsNullOrWhiteSpace(orderBy))
			{
				p.Add("@orderBy", orderBy);
			}

			return Query(p, "cnfg_DisplayFieldConfigurations_SelectAll").ToList();
		}

		/// <summary>
		/// Uses the same filter and view type rules as SelectAll but without paging or ordering, so
		/// it can supply the total behind a paged SelectAll.
		/// </summary>
		public int CountAll(bool includeDeleted, string filter, DisplayFieldViewType displayFieldViewType)
		{
			var p = new DynamicParameters();
			p.Add("@includeDeleted", includeDeleted);

			if (!string.IsNullOrEmpty(filter))
			{
				p.Add("@filter", filter);
			}

			switch (displayFieldViewType)
			{
				case DisplayFieldViewType.All:
				case DisplayFieldViewType.Unknown:
					break;

				default:
					p.Add("@viewType", displayFieldViewType);
					break;
			}

			return Count(p, "cnfg_DisplayFieldConfigurations_CountAll");
		}

		public DisplayFieldConfiguration Update(DisplayFieldConfiguration displayFieldConfiguration, Guid correlationId)
		{
			var p = new DynamicParameters();
			// The id must be set: .Value on a null DisplayFieldConfigurationId throws before any
			// database call.
			p.Add("@displayFieldConfigurationId", displayFieldConfiguration.DisplayFieldConfigurationId.Value);
			p.Add("@name", displayFieldConfiguration.Name);
			p.Add("@description", displayFieldConfiguration.Description);
			p.Add("@viewType", displayFieldConfiguration.ViewType);
			p.Add("@isDeleted", displayFieldConfiguration.IsDeleted);
			p.Add("@domainUser", currentUser);
			p.Add("@correlationId", correlationId);

			DisplayFieldConfiguration returnValue;

			// Connections opened inside the scope join its transaction, so the row update and
			// every link change commit or roll back together; disposing without Complete rolls
			// back.
			using (var transactionScope = new TransactionScope(TransactionScopeOption.Required))
			{
				var displayFields = new DisplayFields(connectionString, currentUser);
				// The stored links are read before anything is written, so the delete and
				// insert/update steps compare against the state before this call.
				var oldDisplayFields = displayFields.SelectForDisplayFieldConfiguration(displayFieldConfiguration.DisplayFieldConfigurationId.Value);

				returnValue = Query(p, "cnfg_DisplayFieldConfigurations_Update").First();
				// The row returned by the procedure takes the caller's field list, so the
				// reconcile steps use the saved id together with the requested fields.
				returnValue.DisplayFields = displayFieldConfiguration.DisplayFields;

				// Removal runs before inserts and updates. If DisplayFields is null, both steps
				// return and the links stay unchanged; if it is empty, every old link is deleted
				// and nothing is inserted.
				DeleteDisplayFieldsInDisplayFieldConfiguration(returnValue, oldDisplayFields, correlationId);
				InsertOrUpdateDisplayFieldsInDisplayFieldConfiguration(returnValue, oldDisplayFields, correlationId);

				transactionScope.Complete();
			}

			// Reloading after the scope returns the stored state, including the link rows and
			// their detail objects.
			return SelectById(returnValue.DisplayFieldConfigurationId.Value);
		}

		public DisplayFieldConfiguration SelectForMessageView(int messageViewId)
		{
			var p = new DynamicParameters();
			p.Add("@messageViewId", messageViewId);

			return Query(p, "cnfg_DisplayFieldConfigurations_SelectByMessageViewId").FirstOrDefault();
		}

		public DisplayFieldConfiguration Insert(DisplayFieldConfiguration displayFieldConfiguration, Guid correlationId)
		{
			var p = new DynamicParameters();
			p.Add("@name", displayFieldConfiguration.Name);
			p.Add("@description", displayFieldConfiguration.Description);
			p.Add("@viewType", displayFieldConfiguration.ViewType);
			p.Add("@domainUser", currentUser);
			p.Add("@correlationId", correlationId);

			DisplayFieldConfiguration returnValue;

			using (var transactionScope = new TransactionScope(TransactionScopeOption.Required))
			{
				returnValue = Query(p, "cnfg_DisplayFieldConfigurations_Insert").First();
				returnValue.DisplayFields = displayFieldConfiguration.DisplayFields;

				// A null old list makes every supplied field an insert.
				InsertOrUpdateDisplayFieldsInDisplayFieldConfiguration(returnValue, null, correlationId);

				transactionScope.Complete();
			}

			return SelectById(returnValue.DisplayFieldConfigurationId.Value);
		}

		private void DeleteDisplayFieldsInDisplayFieldConfiguration(DisplayFieldConfiguration displayFieldConfiguration, List<DisplayField> oldDisplayFields, Guid correlationId)
		{
			if (displayFieldConfiguration.DisplayFields == null)
			{
				return;
			}

			// Old links with no match in the new list under the comparer are removed. For example,
			// old fields 1, 2, 3 and new fields 2, 4 delete 1 and 3.
			var deletedDisplayFields = oldDisplayFields.Except<DisplayField>(displayFieldConfiguration.DisplayFields, new DisplayField_Id_Comparer()).ToList();

			foreach (var displayField in deletedDisplayFields)
			{
				var p = new DynamicParameters();
				p.Add("@displayFieldConfigurationId", displayFieldConfiguration.DisplayFieldConfigurationId.Value);
				p.Add("@displayFieldId", displayField.DisplayFieldId.Value);
				p.Add("@domainUser", currentUser);
				p.Add("@correlationId", correlationId);

				Execute(p, "cnfg_DisplayFieldsInDisplayFieldConfigurations_DeleteByDisplayFieldIdAndDisplayFieldConfigurationId");
			}
		}

		private void InsertOrUpdateDisplayFieldsInDisplayFieldConfiguration(DisplayFieldConfiguration displayFieldConfiguration, List<DisplayField> oldDisplayFields,
			Guid correlationId)
		{
			// An empty list returns here, because removals are handled by the delete step.
			if (displayFieldConfiguration.DisplayFields == null ||
			    displayFieldConfiguration.DisplayFields.Count == 0)
			{
				return;
			}

			if (oldDisplayFields == null)
			{
				oldDisplayFields = new List<DisplayField>();
			}

			foreach (var displayField in displayFieldConfiguration.DisplayFields)
			{
				var p = new DynamicParameters();
				p.Add("@displayFieldId", displayField.DisplayFieldId.Value);
				p.Add("@displayFieldConfigurationId", displayFieldConfiguration.DisplayFieldConfigurationId.Value);

				// A whitespace-only renaming is stored as null.
				if (!string.IsNullOrWhiteSpace(displayField.ArtifactRenaming))
				{
					p.Add("@artifactRenaming", displayField.ArtifactRenaming);
				}
				else
				{
					p.Add("@artifactRenaming", null);
				}

				p.Add("@order", displayField.Order);
				p.Add("@domainUser", currentUser);
				p.Add("@correlationId", correlationId);

				var cmp = new DisplayField_Id_Comparer();

				// A field not among the old links is inserted; a matched one is updated only when
				// its renaming or order differs.
				if (!oldDisplayFields.Contains(displayField, cmp))
				{
					Execute(p, "cnfg_DisplayFieldsInDisplayFieldConfigurations_Insert");
				}
				else
				{
					// Single throws if the old list holds more than one match for this field.
					var oldDisplayField = oldDisplayFields.Single(df => cmp.Equals(df, displayField));

					//Only execute Update if the field has changed
					if (oldDisplayField.ArtifactRenaming != displayField.ArtifactRenaming ||
					    oldDisplayField.Order != displayField.Order)
					{
						Execute(p, "cnfg_DisplayFieldsInDisplayFieldConfigurations_Update");
					}
				}
			}
		}

		/// <summary>
		/// Only the configuration delete procedure runs here; the scope lets it join any ambient
		/// transaction of the caller.
		/// </summary>
		public virtual void Delete(DisplayFieldConfiguration displayFieldConfiguration, Guid correlationId)
		{
			var p = new DynamicParameters();
			p.Add("@displayFieldConfigurationId", displayFieldConfiguration.DisplayFieldConfigurationId.Value);
			p.Add("@domainUser", currentUser);
			p.Add("@correlationId", correlationId);

			using (var transactionScope = new TransactionScope(TransactionScopeOption.Required))
			{
				Execute(p, "cnfg_DisplayFieldConfigurations_Delete");

				transactionScope.Complete();
			}
		}

		public DisplayFieldConfiguration GetByName(string name)
		{
			var p = new DynamicParameters();
			p.Add("@name", name);

			// Returns null when no configuration has this name.
			return Query(p, "cnfg_DisplayFieldConfigurations_SelectByName").FirstOrDefault();
		}

		/// <summary>
		/// The split list cuts each joined row into nine objects in the mapped type order. The
		/// callback's return value is discarded; the result is the list built inside the callback.
		/// Rows of one configuration must arrive next to each other, because only the previous
		/// configuration is compared.
		/// </summary>
		private IEnumerable<DisplayFieldConfiguration> Query(DynamicParameters p, string procedureName)
		{
			DisplayFieldConfiguration current = null;
			DisplayField currentDisplayField = null;
			var displayFieldConfigurations = new List<DisplayFieldConfiguration>();

			using (var conn = GetSqlConnection())
			{
				conn.Query<DisplayFieldConfiguration, DisplayField, EventDetail, Repository, SearchField, SearchFieldDataType, EventComment, ResourceDetail, ResourceDynamicValue, DisplayFieldConfiguration>(procedureName,
					(dfc, df, ed, r, sf, sfdt, ec, rd, rdv) =>
					{
						// A new configuration starts whenever the id differs from the previous
						// row's.
						if (current == null || current.DisplayFieldConfigurationId != dfc.DisplayFieldConfigurationId)
						{
							dfc.DisplayFields = new List<DisplayField>();
							displayFieldConfigurations.Add(dfc);
							current = dfc;
							currentDisplayField = null;
						}

						// A field repeated across rows is added once; currentDisplayField keeps
						// pointing at it, so detail columns from later rows attach to that field.
						if (df != null && !current.DisplayFields.Any(displayField => displayField.DisplayFieldId == df.DisplayFieldId))
						{
							current.DisplayFields.Add(df);
							currentDisplayField = df;
						}

						// For Event, Repository, SearchField and Comment fields, the first
						// non-null detail is kept; resource details and dynamic values below are
						// overwritten by each later row.
						if (ed != null && df.DisplayFieldType == DisplayFieldType.Event && currentDisplayField.EventDetail == null)
						{
							currentDisplayField.EventDetail = ed;
						}

						if (r != null && df.DisplayFieldType == DisplayFieldType.Repository && currentDisplayField.Repository == null)
						{
							currentDisplayField.Repository = r;
						}

						if (sf != null && df.DisplayFieldType == DisplayFieldType.SearchField && currentDisplayField.SearchField == null)
						{
							currentDisplayField.SearchField = sf;
							// The data type travels with the search field and may be null.
							currentDisplayField.SearchField.SearchFieldDataType = sfdt;
						}

						if (ec != null && df.DisplayFieldType == DisplayFieldType.Comment && currentDisplayField.EventComment == null)
						{
							currentDisplayField.EventComment = ec;
						}

						if (rd != null && currentDisplayField.DisplayFieldType == DisplayFieldType.ResourceDetail)
						{
							currentDisplayField.ResourceDetail = rd;
						}

						if (rdv != null && currentDisplayField.DisplayFieldType == DisplayFieldType.ResourceDynamicValue)
						{
							currentDisplayField.ResourceDynamicValue = rdv;
						}

						return dfc;
					}, p, null, true, "DisplayFieldId,EventDetailId,RepositoryId,SearchFieldId,SearchFieldDataTypeId,EventCommentId,ResourceDetailId,ResourceDynamicValueId",
					null, CommandType.StoredProcedure);
			}

			// Configurations are listed in the order their first row arrived.
			return displayFieldConfigurations;
		}

		#endregion methods
	}
}
