/*
 * Caches the full list of mathematical operators under a single key for five minutes. A miss
 * builds a new MathematicalOperators context from the connection string alone.
 */
using LazyCache;
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Core
{
  public class MathematicalOperatorsManager : BaseManager
  {
    public MathematicalOperatorsManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser)
    { }

    public List<MathematicalOperator> GetAll()
    {
      // The method takes no arguments, so all callers share this one entry.
      var cacheKey = $"{nameof(MathematicalOperatorsManager)}_GetAll";
      return _cache.GetOrAdd(cacheKey, () => new MathematicalOperators(_connectionString).SelectAll(), TimeSpan.FromMinutes(5));
    }
  }
}
