using System;
using System.Collections.Generic;
using VALRITO.Libraries.Model.Config;

namespace VALRITO.Libraries.Core
{
    /// <summary>
    /// Port manager with no caching. Delete and Restore are soft changes to IsDeleted that go
    /// through Save.
    /// </summary>
    public class PortManager
    {
        #region Private variables
        private readonly DAL.Config.Ports _portsContext;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor that instatiates a global context to be used in transactions
        /// </summary>
        /// <param name="connectionString">The database connection string used for transactions</param>
        /// <param name="domainUser">A user associated for all transactions</param>

        public PortManager(string connectionString, string domainUser)
        {
            _portsContext =  new DAL.Config.Ports(connectionString, domainUser);
        }

        #endregion
        #region Public methods

        #region Gets

        #region All

        /// <summary>
        /// Get all active ports
        /// </summary>
        /// <param name="numberOfItems"></param>
        /// <param name="page"></param>
        /// <param name="filter"></param>
        /// <param name="includeProcessed"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        public IEnumerable<Port> GetAllActive(int numberOfItems, int page, string filter, bool includeProcessed, string orderBy = "")
        {
            return _portsContext.SelectAll(false, numberOfItems, page, includeProcessed, filter, orderBy);
        }

        /// <summary>
        /// Get all ports
        /// </summary>
        /// <param name="numberOfItems"></param>
        /// <param name="page"></param>
        /// <param name="filter"></param>
        /// <param name="includeProcessed"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        public IEnumerable<Port> GetAll(int numberOfItems, int page, string filter, bool includeProcessed, string orderBy = "")
        {
            return _portsContext.SelectAll(true, numberOfItems, page, includeProcessed, filter, orderBy);
        }
        #endregion

        #region Count

        /// <summary>
        /// Count all active ports
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="includeProcessed"></param>
        /// <returns></returns>
        public virtual int CountAllActive(string filter, bool includeProcessed)
        {
            return _portsContext.CountAll(false, includeProcessed, filter);
        }

        /// <summary>
        /// Count all ports
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="includeProcessed"></param>
        /// <returns></returns>
        public virtual int CountAll(string filter, bool includeProcessed)
        {
            return _portsContext.CountAll(true, includeProcessed, filter);
        }

        #endregion

        #endregion

        /// <summary>
        /// Saves the Port supplied
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public virtual Port Save(Port port)
        {
            // Checked before PortId is read, so a null port raises ArgumentNullException instead
            // of a NullReferenceException.
            if (port == null)
            {
                throw new ArgumentNullException("port");
            }

            // PortId decides between update and insert, and the returned object replaces the one
            // passed in.
            if (port.PortId.HasValue)
            {
                port = _portsContext.Update(port);
            }
            else
            {
                port = _portsContext.Insert(port);
            }

            return port;
        }

        /// <summary>
        /// Set the Port IsDeleted = true
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public Port Delete(int key)
        {
            // No null check, so a missing id throws a NullReferenceException on the next line.
            var port = GetById(key);
            // Soft delete: the row is kept and only its IsDeleted flag is saved.
            port.IsDeleted = true;
            return this.Save(port);
        }

        /// <summary>
        /// Set the Port IsDeleted = false
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public Port Restore(int key)
        {
            // As in Delete, a missing id throws on the next line.
            var port = GetById(key);
            port.IsDeleted = false;
            return this.Save(port);
        }

        /// <summary>
        /// Returns the Port object from the supplied key
        /// </summary>
        /// <param name="portId"></param>
        /// <returns></returns>
        [Obsolete("Use GetById")]
        public Port GetByKey(int portId)
        {
            return this.GetById(portId);
        }

        /// <summary>
        /// Returns the Port object from the supplied key
        /// </summary>
        /// <param name="portId"></param>
        /// <returns></returns>
        public Port GetById(int portId)
        {
            var port = _portsContext.SelectById(portId);
            return port;
        }
        #endregion
    }
}
