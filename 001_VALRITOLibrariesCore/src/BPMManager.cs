using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Core
{
    /// <summary>
    /// The BPM manager class
    /// </summary>
    public class BPMManager : BaseManager
    {
        private readonly BPMs bpmContext;

        /// <summary>
        /// Initialises a new instance of <see cref="BPMManager"/>.
        /// </summary>
        /// <param name="databaseConnectionString">Database connection string</param>
        /// <param name="currentUser">Current user</param>
        public BPMManager(string databaseConnectionString, string currentUser)
            : base(databaseConnectionString, currentUser)
        {
            bpmContext = new BPMs(databaseConnectionString, currentUser);
        }

        /// <summary>
        /// Get all BPM including deleted
        /// </summary>
        public List<BPM> GetAll()
        {
            // This overload includes deleted BPMs; -1 for size and page means no paging.
            return GetAll(true, -1, -1, "", "");
        }

        /// <summary>
        /// Get all BPM
        /// </summary>
        public List<BPM> GetAll(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "")
        {
            // The result of SelectAll is copied into a new list, so callers can change it without
            // affecting the data layer.
            return bpmContext.SelectAll(includeDeleted, numberOfItems, page, filter, orderBy).ToList();
        }

        /// <summary>
        /// Count all BPM
        /// </summary>
        public int CountAll(bool includeDeleted = false, string filter = "")
        {
            // The null is cast to string so the compiler picks the string overload of CountAll.
            return bpmContext.CountAll(includeDeleted, filter, (string)null);
        }

        /// <summary>
        /// Insert or update a BPM
        /// </summary>
        /// <param name="bpm">The BPM</param>
        /// <param name="correlationId">CorrelationId</param>
        public BPM Save(BPM bpm, Guid correlationId)
        {
            // A BPM with an id is updated and one without an id is inserted; both go through the
            // retry policy.
            if (bpm.BPMId.HasValue)
            {
                return policy.Execute(() => bpmContext.Update(bpm, GetGuid(correlationId)));
            }
            else
            {
                return policy.Execute(() => bpmContext.Insert(bpm, GetGuid(correlationId)));
            }
        }

        /// <summary>
        /// Restore a BPM
        /// </summary>
        /// <param name="bpmId">The BPM id to restored</param>
        /// <param name="correlationId">CorrelationId</param>
        public void Restore(int bpmId, Guid correlationId)
        {
            // Restore and Delete call the data layer directly, without the retry policy.
            bpmContext.Restore(bpmId, GetGuid(correlationId));
        }

        /// <summary>
        /// Delete a BPM
        /// </summary>
        /// <param name="bpmId">The BPM id to delete</param>
        /// <param name="correlationId">CorrelationId</param>
        public void Delete(int bpmId, Guid correlationId)
        {
            bpmContext.Delete(bpmId, GetGuid(correlationId));
        }

        /// <summary>
        /// Get a BPM by the BPM id
        /// </summary>
        /// <param name="bpmId">The BPM id</param>
        public BPM GetById(int bpmId)
        {
            return bpmContext.SelectById(bpmId);
        }

        /// <summary>
        /// Get a BPM by the BPM name
        /// </summary>
        /// <param name="name">The BPM name</param>
        public BPM GetByName(string name)
        {
            return bpmContext.SelectByName(name);
        }

        /// <summary>
        /// Checks wether a BPM name is available.
        /// </summary>
        /// <param name="name">The BPM name</param>
        public bool IsNameAvailable(string name)
        {
            // Any existing BPM with the name makes it unavailable, which may include deleted ones
            // depending on SelectByName.
            return bpmContext.SelectByName(name) == null;
        }
    }
}
