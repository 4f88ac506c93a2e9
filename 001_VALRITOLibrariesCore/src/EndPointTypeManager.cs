using System;
using System.Collections.Generic;
using System.Linq;
using EndPointTypeConstants = VALRITO.Libraries.DAL.Config.EndPointTypes;

using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.DAL;
using VALRITO.Libraries.Core.Interfaces;

namespace VALRITO.Libraries.Core
{
  /// <summary>
  /// This manager reads endpoint types. The SystemParameterManager it builds is never used by any
  /// method here.
  /// </summary>
  public class EndPointTypeManager : BaseManager
  {
    readonly DAL.Config.EndPointTypes endPointTypesContext;
    readonly SystemParameterManager systemParameterManager;

    public EndPointTypeManager(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
      this.endPointTypesContext = new DAL.Config.EndPointTypes(connectionString, currentUser);
      this.systemParameterManager = new SystemParameterManager(connectionString, currentUser);
    }

    /// <summary>
    /// Selects an End Point Type by key.
    /// </summary>
    /// <param name="endPointTypeId">The end point type identifier.</param>
    /// <returns>The end point type.</returns>
    public EndPointType GetById(int endPointTypeId)
    {
      return endPointTypesContext.SelectById(endPointTypeId);
    }

    /// <summary>
    /// Selects all the End Point Types.
    /// </summary>
    /// <returns>List of all End Point Types</returns>
    public IList<EndPointType> GetAll()
    {
      return endPointTypesContext.SelectAll().ToList();
    }

    /// <summary>
    /// Selects all the End Point Types based on the offset and number of messages.
    /// </summary>
    /// <param name="numberOfItems">The number of items to fetch.</param>
    /// <param name="page">The page number.</param>
    /// <param name="filter">Filter the information</param>
    /// <returns>List of all End Point Types</returns>
    public IList<EndPointType> GetAll(int numberOfItems, int page, string filter = "")
    {
      return endPointTypesContext.SelectAll(numberOfItems, page, filter).ToList();
    }

    public IList<EndPointType> GetAllWithActiveEndPoints(int numberOfItems, int page, string filter = "")
    {
      // Passing false limits the result to types that have active endpoints. GetAllWithEndPoints
      // passes true, which counts deleted endpoints as well.
      return endPointTypesContext.SelectAllWithEndPoints(false, numberOfItems, page, filter).ToList();
    }

    public IList<EndPointType> GetAllWithEndPoints(int numberOfItems, int page, string filter = "")
    {
      return endPointTypesContext.SelectAllWithEndPoints(true, numberOfItems, page, filter).ToList();
    }

    public int CountAll(string filter = "")
    {
      // This counts every type, matching GetAll(numberOfItems, page, filter). The WithEndPoints
      // counts match their own list methods.
      return endPointTypesContext.CountAll(filter);
    }

    public int CountAllWithActiveEndPoints(string filter = "")
    {
      // This count matches GetAllWithActiveEndPoints. Use the same filter for both so the paging
      // is consistent.
      return endPointTypesContext.CountAllWithEndPoints(false, filter);
    }

    public int CountAllWithEndPoints(string filter = "")
    {
      return endPointTypesContext.CountAllWithEndPoints(true, filter);
    }
  }
}
