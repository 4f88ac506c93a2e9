/*
 * Manages application records through an Applications data context. It offers lookups by id, name,
 * source ("monitor agent") id, message view and article, plus paged lists filtered by text and
 * source ids. The list and count calls pass true to the context for the "all" methods and false
 * for the "active" ones. Save sends work to Insert or Update depending on whether ApplicationId
 * has a value, and Restore builds on GetById and Save. No results are cached.
 */
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Core
{
    public class ApplicationManager : BaseManager
    {
        #region Declaration Section

        private readonly Applications _applicationContext;

        #endregion Declaration Section

        #region Constructors

        public ApplicationManager(string connectionString, string domainUser)
            : base(connectionString, domainUser)
        {
            _applicationContext = new Applications(connectionString, domainUser);
        }

        #endregion Constructors

        #region Get Queries

        public IList<Application> GetAll()
        {
            return this._applicationContext.SelectAll(true);
        }

        public IList<Application> GetAllActive()
        {
            return this._applicationContext.SelectAll(false);
        }

        /// <summary>
        /// Here sourceIds is a string, unlike the int array taken by the related-by-message-view
        /// queries. Both forms are handed to the context unchanged.
        /// </summary>
        public IList<Application> GetAll(int numberOfItems, int page, string filter = "", string sourceIds = "", string orderBy = "")
        {
            return this._applicationContext.SelectAll(true, numberOfItems, page, filter, sourceIds, orderBy).ToList();
        }

        public IList<Application> GetAllActive(int numberOfItems, int page, string filter = "", string sourceIds = "", string orderBy = "")
        {
            return this._applicationContext.SelectAll(false, numberOfItems, page, filter, sourceIds, orderBy).ToList();
        }

        public int CountAll(string filter = "", string sourceIds = "")
        {
            return this._applicationContext.CountAll(true, filter, sourceIds);
        }

        public int CountAllActive(string filter = "", string sourceIds = "")
        {
            return this._applicationContext.CountAll(false, filter, sourceIds);
        }
        
        public Application GetById(int applicationId)
        {
            return this._applicationContext.SelectById(applicationId);
        }

        public Application GetByName(string name)
        {
            return this._applicationContext.SelectByName(name);
        }

        /// <summary>
        /// Passes true for the "all" form; GetActiveByMonitorAgentId passes false for the same
        /// source id.
        /// </summary>
        public IList<Application> GetByMonitorAgentId(int sourceId)
        {
            return _applicationContext.SelectByMonitorAgentId(sourceId, true);
        }

        public IList<Application> GetActiveByMonitorAgentId(int sourceId)
        {
            return _applicationContext.SelectByMonitorAgentId(sourceId, false);
        }

        public IList<Application> GetAllByMessageViewId(int messageViewId)
        {
            return this._applicationContext.SelectAllByMessageViewId(messageViewId);
        }

        public List<Application> GetAllByArticleId(int articleId)
        {
            return _applicationContext.SelectAllByArticleId(articleId);
        }

        /// <summary>
        /// orderBy and sourceIds default to null rather than empty strings and reach the context as
        /// given. CountAllRelatedByMessageViewId takes the same filter and sourceIds, so counts and
        /// pages can be kept in step.
        /// </summary>
        public IList<Application> GetAllRelatedByMessageViewId(int messageViewId, int numberOfItems, int page, string filter = "", string orderBy = null, int[] sourceIds = null)
        {
            return _applicationContext.SelectAllRelatedByMessageViewId(messageViewId, numberOfItems, page, filter, orderBy, sourceIds);
        }

        public int CountAllRelatedByMessageViewId(int messageViewId, string filter = "", int[] sourceIds = null)
        {
            return _applicationContext.CountAllRelatedByMessageViewId(messageViewId, filter, sourceIds);
        }

        #endregion Get

        #region Insert, Update, Save

        public Application Insert(Application application, Guid correlationId)
        {
            return _applicationContext.Insert(application, GetGuid(correlationId));
        }

        public Application Update(Application application, Guid correlationId)
        {
            return _applicationContext.Update(application, GetGuid(correlationId));
        }

        /// <summary>
        /// A missing ApplicationId means insert, otherwise update. GetGuid is applied here and
        /// again inside Insert or Update, so the value passes through it twice.
        /// </summary>
        public Application Save(Application application, Guid correlationId)
        {
            if (!application.ApplicationId.HasValue)
            {
                return Insert(application, GetGuid(correlationId));
            }

            return Update(application, GetGuid(correlationId));
        }

        public void Delete(Application application, Guid correlationId)
        {
            this._applicationContext.Delete(application, GetGuid(correlationId));
        }

        /// <summary>
        /// GetById must find the record, since IsDeleted is set without a null check. The loaded
        /// record has an id, so Save takes the Update branch.
        /// </summary>
        public Application Restore(int applicationId, Guid correlationId)
        {
            Application application = this.GetById(applicationId);
            application.IsDeleted = false;

            return Save(application, GetGuid(correlationId));
        }

        #endregion Insert, Update, Save

        #region Boolean fxs

        /// <summary>
        /// Queries the context directly, the same call GetByName makes. True means the name lookup
        /// found no application.
        /// </summary>
        public bool IsNameAvailable(string applicationName)
        {
            if (_applicationContext.SelectByName(applicationName) == null)
            {
                return true;
            }

            return false;
        }
        #endregion

        #region SearchQuick
        /// <summary>
        /// numberOfItems and page default to -1 and are passed to the context unchanged, together
        /// with both id lists.
        /// </summary>
        public List<Application> GetAllByServiceIdsOrContractIds(List<int> serviceIds, List<int> contractIds, int numberOfItems = -1, int page = -1, string filter = "")
        {
            return _applicationContext.SelectByServiceIdsOrContractIds(serviceIds, contractIds, numberOfItems, page, filter);
        }
        #endregion
    }
}
