using System;
using System.Collections.Generic;
using System.Data.Services.Common;
using System.Linq;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// Represents a "contract" between the receiving endpoint and the sender endpoint.
    /// The Transport Contract is a relationship class, which binds a service contract to
    /// an end-point. It also holds a lot of aggregated meta-data to optimize search of messages.
    /// </summary>
    /// <hidden>hidden</hidden>
    [Serializable()]
    [DataServiceKey("TransportContractId")]
    public class TransportContract : StandardNoneIsDeletedItem 
    {
        #region Properties
        // TransportContract ID from [FXACfg].
        public int? TransportContractId { get; set; }
        /// <summary>
        /// Service Service  from [FXACfg]
        /// </summary>
        public Service Service { get; set; }
        /// <summary>
        /// Contract from [FXACfg]
        /// </summary>
        public Contract Contract { get; set; }

        /// <summary>
        /// The endpoints that carry this service contract.
        /// </summary>
        public List<EndPoint> EndPoints { get; set; }

        public List<MessageType> MessageTypes { get; set; }

        #endregion Properties
        #region Public Methods
        public override int? GetItemId()
        {
            return TransportContractId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.TransportContract;
        }

        #endregion
    }
}
