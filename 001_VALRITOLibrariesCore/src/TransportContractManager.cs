using System;
using System.Collections.Generic;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;

namespace VALRITO.Libraries.Core
{
    /// <summary>
    /// A read-only lookup over transport contracts, with no caching and no writes.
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
    }
}
