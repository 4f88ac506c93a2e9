/*
 * Manages display field configurations over the DisplayFieldConfigurations context. It offers
 * paged lists and counts filtered by DisplayFieldViewType, lookups by id, name or message view,
 * and save, delete and restore. Restore is built on GetById and Save, and IsNameAvailable reuses
 * the same name lookup as GetByName. No values are compressed here.
 */
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Core
{
	public class DisplayFieldConfigurationManager : BaseManager
	{
		private readonly DisplayFieldConfigurations displayFieldConfigurationContext;

		public DisplayFieldConfigurationManager(string connectionString, string domainUser) : base(connectionString, domainUser)
		{
			displayFieldConfigurationContext = new DisplayFieldConfigurations(connectionString, domainUser);
		}

		public DisplayFieldConfiguration GetById(int displayFieldConfigurationId)
		{
			return displayFieldConfigurationContext.SelectById(displayFieldConfigurationId);
		}

		/// <summary>
		/// The leading true or false passed to SelectAll and CountAll is the only difference
		/// between the All and Active variants. filter, viewType and orderBy have no defaults here
		/// and must be supplied.
		/// </summary>
		public List<DisplayFieldConfiguration> GetAll(int numberOfItems, int page, string filter, DisplayFieldViewType viewType, string orderBy)
		{
			return displayFieldConfigurationContext.SelectAll(true, numberOfItems, page, filter, viewType, orderBy);
		}

		public List<DisplayFieldConfiguration> GetAllActive(int numberOfItems, int page, string filter, DisplayFieldViewType viewType, string orderBy)
		{
			return displayFieldConfigurationContext.SelectAll(false, numberOfItems, page, filter, viewType, orderBy);
		}

		public int CountAll(string filter, DisplayFieldViewType viewType)
		{
			return displayFieldConfigurationContext.CountAll(true, filter, viewType);
		}

		public int CountAllActive(string filter, DisplayFieldViewType viewType)
		{
			return displayFieldConfigurationContext.CountAll(false, filter, viewType);
		}

		/// <summary>
		/// A non-null DisplayFieldConfigurationId selects Update, otherwise Insert. correlationId
		/// goes through GetGuid before reaching the context.
		/// </summary>
		public DisplayFieldConfiguration Save(DisplayFieldConfiguration displayFieldConfiguration, Guid correlationId)
		{
			if (displayFieldConfiguration.DisplayFieldConfigurationId != null)
				return displayFieldConfigurationContext.Update(displayFieldConfiguration, GetGuid(correlationId));

			return displayFieldConfigurationContext.Insert(displayFieldConfiguration, GetGuid(correlationId));
		}

		public DisplayFieldConfiguration GetByName(string name)
		{
			return displayFieldConfigurationContext.GetByName(name);
		}

		/// <summary>
		/// Returns null when no configuration has that id. Otherwise it clears IsDeleted and saves
		/// through Save, which applies GetGuid to the id once more.
		/// </summary>
		public DisplayFieldConfiguration Restore(int displayFieldConfigurationId, Guid correlationId)
		{
			var item = GetById(displayFieldConfigurationId);

			if (item != null)
			{
				item.IsDeleted = false;
				return Save(item, GetGuid(correlationId));
			}

			return null;
		}

		public void Delete(DisplayFieldConfiguration displayFieldConfiguration, Guid correlationId)
		{
			displayFieldConfigurationContext.Delete(displayFieldConfiguration, GetGuid(correlationId));
		}

		/// <summary>
		/// The logViewId argument is forwarded to SelectForMessageView as the message view id.
		/// </summary>
		public DisplayFieldConfiguration GetByMessageViewId(int logViewId)
		{
			return displayFieldConfigurationContext.SelectForMessageView(logViewId);
		}

		/// <summary>
		/// True only when GetByName returns null.
		/// </summary>
		public bool IsNameAvailable(string name)
		{
			return displayFieldConfigurationContext.GetByName(name) == null;
		}
	}
}
