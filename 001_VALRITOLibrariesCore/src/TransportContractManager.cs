using System;
using System.Collections.Generic;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;

namespace VALRITO.Libraries.Core
{
    /// <summary>
    /// A lookup over transport contracts, with no caching; Update is its only write.
    /// </summary>
    public class TransportContractManager
    {
        private readonly TransportContracts transportContractsContext;

        public TransportContractManager(String connectionString, String domainUser)
        {
            this.transportContractsContext = new TransportContracts(connectionString, domainUser);
        }

        public TransportContract GetById(Int32 id)
        {
            return this.transportContractsContext.SelectById(id);
        }

        public TransportContract GetByName(String name)
        {
            return this.transportContractsContext.SelectByName(name);
        }

        /// <summary>
        /// Looks up by the contract id field, not by the row id that GetById uses.
        /// </summary>
        public TransportContract GetByContractId(Int32 contractId)
        {
            return this.transportContractsContext.SelectByContractId(contractId);
        }

        /// <summary>
        /// The list methods return the data layer's List as it is, without making a copy.
        /// </summary>
        public List<TransportContract> GetByServiceId(Int32 serviceId)
        {
            return this.transportContractsContext.SelectByServiceId(serviceId);
        }

        public List<TransportContract> GetByMessageTypeIdAndEndPointId(Int32 messageTypeId, Int32 endPointId)
        {
            return this.transportContractsContext.SelectByMessageTypeIdAndEndPointId(messageTypeId, endPointId);
        }

        /// <summary>
        /// Saves the transport contract and makes its end point and message type links match its
        /// lists: links missing from the lists are deleted, new ones inserted.
        /// </summary>
        public TransportContract Update(TransportContract transportContract, Guid correlationId)
        {
            return this.transportContractsContext.Update(transportContract, correlationId);
        }
    }
}
