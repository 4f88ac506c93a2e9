/*
 * Models a System config item with a nullable SystemId, its services and its contracts; new
 * instances start active and report the System kind. Inside this namespace the name System
 * resolves to this class, as Service and SearchResult rely on.
 */
using System;
using System.Collections.Generic;
using System.Data.Services.Common;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable()]
    [DataServiceKey("SystemId")]
    public class System : Interfaces.RepositoryItem
    {
        #region [ Constructors ]

        public System()
        {
            IsActive = true;
        }

        #endregion

        #region [ Properties (getter and setter) ]

        public int? SystemId { get; set; }
        public ICollection<Service> Services { get; set; }
        public List<Contract> Contracts { get; set; }

        #endregion

        #region [ Public methods ]

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.System;
        }

        #endregion
    }
}
