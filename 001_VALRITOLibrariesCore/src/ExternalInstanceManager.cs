/*
 * Forwards external-instance reads and writes to an ExternalInstances data context built from the
 * given connection string and domain user. Each "All" and "Active" pair calls the same context
 * method, passing true for the all variant and false for the active one. Save picks update or
 * insert from the id, and Restore reloads a row before updating it.
 */
using System.Collections.Generic;
using System.Linq;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;

namespace VALRITO.Libraries.Core
{
	public class ExternalInstanceManager
	{
		private readonly ExternalInstances externalInstanceContext;

		public ExternalInstanceManager(string connectionString, string domainUser)
		{
			externalInstanceContext = new ExternalInstances(connectionString, domainUser);
		}
		public IList<ExternalInstance> GetAll()
		{
			return externalInstanceContext.SelectAll(true);
		}
		public IList<ExternalInstance> GetAllActive()
		{
			return externalInstanceContext.SelectAll(false);
		}
		/// <summary>
		/// The paged overloads pass numberOfItems, page, filter and orderBy through unchanged and
		/// copy the result into a list with ToList.
		/// </summary>
		public IList<ExternalInstance> GetAll(int numberOfItems, int page, string filter = "" , string orderBy = "" )
		{
			return externalInstanceContext.SelectAll(true, numberOfItems, page, filter, orderBy).ToList();
		}
		public IList<ExternalInstance> GetAllActive(int numberOfItems, int page, string filter = "" , string orderBy = "" )
		{
			return externalInstanceContext.SelectAll(false, numberOfItems, page, filter, orderBy).ToList();
		}
		public int CountAll(string filter = "" )
		{
			return externalInstanceContext.CountAll(true, filter);
		}
		public int CountAllActive(string filter = "" )
		{
			return externalInstanceContext.CountAll(false, filter);
		}
		/// <summary>
		/// This is only an alias for GetById, and the Obsolete attribute makes callers get a
		/// compiler warning.
		/// </summary>
		[System.Obsolete("Use GetById")]
		public ExternalInstance GetByKey(int externalInstanceId)
		{
			return GetById(externalInstanceId);
		}
		public ExternalInstance GetById(int externalInstanceId)
		{
			return externalInstanceContext.SelectById(externalInstanceId);
		}
		public ExternalInstance GetByName(string name)
		{
			return externalInstanceContext.SelectByName(name);
		}
		public ExternalInstance Insert(ExternalInstance externalInstance, System.Guid correlationId)
		{
			return externalInstanceContext.Insert(externalInstance, correlationId);
		}
		public void Delete(ExternalInstance externalInstance, System.Guid correlationId)
		{
			externalInstanceContext.Delete(externalInstance, correlationId);
		}
		public ExternalInstance Restore(int externalInstanceId, System.Guid correlationId)
		{
			var externalInstance = GetById(externalInstanceId);
			// Restore loads the stored row, clears IsDeleted and writes the whole entity back with
			// Update, so the other fields are saved as they were read.
			externalInstance.IsDeleted = false;
			return externalInstanceContext.Update(externalInstance, correlationId);
		}
		public virtual ExternalInstance Save(ExternalInstance externalInstance, System.Guid correlationId)
		{
			// An instance with ExternalInstanceId 5 updates row 5, and one whose id is null is
			// inserted.
			if (externalInstance.ExternalInstanceId.HasValue)
				return externalInstanceContext.Update(externalInstance, correlationId);
			return externalInstanceContext.Insert(externalInstance, correlationId);
		}
		public bool IsNameAvailable(string externalInstanceName)
		{
			var externalInstance = externalInstanceContext.SelectByName(externalInstanceName);
			// A name counts as available only when SelectByName returns null.
			return externalInstance == null;
		}
	}
}
