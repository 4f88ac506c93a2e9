using System;

namespace VALRITO.Libraries.Model.Config
{
    [Flags]
    public enum CustomMetaDataRepositoryTypes
    {
        None = 0,
        Integrations = 1,
        Services = 2,
        MessageTypes = 4,
        EndPoints = 8,
        Systems = 16,
        Contracts = 32,
        Resources = 64,
        Articles = 128,
        /// <summary>
        /// Each member is one bit, so repository types combine as a mask.
        /// </summary>
        BPMs = 256,
        Domains = 512,
        /// <summary>
        /// 1023 is all ten bits above combined.
        /// </summary>
        All = 1023,

        /// <summary>
        /// Singular names for the single repository type of one item.
        /// </summary>
        Integration = Integrations,
        Service = Services,
        MessageType = MessageTypes,
        EndPoint = EndPoints,
        System = Systems,
        Contract = Contracts,
        Resource = Resources,
        Article = Articles,

        /// <summary>
        /// Not part of All.
        /// </summary>
        Country = 1024,
        ContractPrice = 2048,
        LookUp = 4096
    }
}
