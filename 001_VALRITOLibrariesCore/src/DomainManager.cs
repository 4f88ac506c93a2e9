using System;
using System.Collections.Generic;
using System.Linq;
using DomainConstants = VALRITO.Libraries.DAL.Config.Domains;

using VALRITO.Libraries.DAL;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model;
using System.Data.SqlClient;
using VALRITO.Libraries.Core.Interfaces;

namespace VALRITO.Libraries.Core
{
  /// <summary>
  /// This manager wraps the domain data context. Only Save goes through the retry policy. Restore
  /// and Delete call the context directly.
  /// </summary>
  public class DomainManager : BaseManager
  {
    readonly DAL.Config.Domains domainContext;

    public DomainManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser)
    {
      this.domainContext = new DAL.Config.Domains(databaseConnectionString, currentUser);
    }

    /// <summary>
    /// Selects all Domains, including deleted ones
    /// </summary>
    /// <returns>List of Domains</returns>
    public List<Domain> GetAll()
    {
      // The arguments true, -1, -1 include deleted domains and turn off paging. This differs from
      // the parameterised overload, whose default excludes deleted ones.
      return GetAll(true, -1, -1, "", "");
    }


    /// <summary>
    /// Selects Domains
    /// </summary>
    /// <param name="includeDeleted">Include already deleted Domains in result set</param>
    /// <param name="numberOfItems">Number of Domains to return (-1 = all)</param>
    /// <param name="page">Offset to return from (-1 = all)</param>
    /// <param name="filter">Filter name</param>
    /// <returns>List of Domains</returns>
    public List<Domain> GetAll(bool includeDeleted = false, int numberOfItems = -1, int page = -1, String filter = "", string orderBy = "")
    {
      // ToList materialises the context result, so callers get a list they can enumerate more than
      // once.
      return domainContext.SelectAll(includeDeleted, numberOfItems, page, filter, orderBy).ToList();
    }

    public int CountAll(bool includeDeleted = false, string filter = "")
    {
      // Null is passed as the third argument of the context count, so only the deleted flag and
      // the name filter restrict it.
      return domainContext.CountAll(includeDeleted, filter, null);
    }

    /// <summary>
    /// Saves the specified domain.
    /// </summary>
    /// <param name="domain">The domain.</param>
    /// <returns>The saved domain</returns>
    public Domain Save(Domain domain, Guid correlationId)
    {
      // A non-null DomainId means the domain already exists and is updated. A null id means it is
      // inserted. Callers must leave DomainId null for new domains.
      if (domain.DomainId != null)
      {
        // The update runs inside the BaseManager policy, so a failed call may be attempted more
        // than once.
        return policy.Execute<Domain>(() => domainContext.Update(domain, GetGuid(correlationId)));
      }
      else
      {
        return policy.Execute<Domain>(() => domainContext.Insert(domain, GetGuid(correlationId)));
      }
    }

    /// <summary>
    /// Restore a Domain
    /// </summary>
    /// <param name="domainId">The identifier of the Domain to restore</param>
    public void Restore(int domainId, Guid correlationId)
    {
      domainContext.Restore(domainId, GetGuid(correlationId));
    }

    /// <summary>
    /// Delete a Domain
    /// </summary>
    /// <param name="domainId">The identifier of the Domain to delete</param>
    public void Delete(int domainId, Guid correlationId)
    {
      domainContext.Delete(domainId, GetGuid(correlationId));
    }

    /// <summary>
    /// Selects Domain by key
    /// </summary>
    /// <param name="domainId">Domain key</param>
    /// <returns>Domain object</returns>
    public Domain GetById(int domainId)
    {
      return domainContext.SelectById(domainId);
    }

    /// <summary>
    /// Selects Domain by name
    /// </summary>
    /// <param name="name">Name of the Domain</param>
    /// <returns>Domain object</returns>
    public Domain GetByName(string name)
    {
      return domainContext.SelectByName(name);
    }

    /// <summary>
    /// Check name availability
    /// </summary>
    /// <param name="name">Name of the Domain</param>
    /// <returns>true or false if available</returns>
    public bool IsNameAvailable(string name)
    {
      // A name counts as available only when SelectByName returns null. The check and a later Save
      // are separate calls, so the name can be taken in between.
      return domainContext.SelectByName(name) == null;
    }
  }
}
