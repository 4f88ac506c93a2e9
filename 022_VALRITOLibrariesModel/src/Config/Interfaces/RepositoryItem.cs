/*
 * Maps the exact runtime type of a repository item to its RepositoryTypes value, its id, and its
 * CustomMetaDataRepositoryTypes value. GetItemId first calls GetItemType, then casts to the
 * matched type to read that type's own id property. Because the matching tests exact type
 * equality, a subclass of Integration, Service or any other listed type is not recognised and
 * throws NotImplementedException. A new repository type must be added to all three methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Libraries.Model.Config.Interfaces
{
    public abstract class RepositoryItem : StandardItem, IRepositoryItem
    {
        #region Properties

        /// <summary>
        /// The item artifact renaming
        /// </summary>
        [Display(Name = "Artifact Renaming")]
        [StringLength(256)]
        public string ArtifactRenaming { get; set; }
        /// <summary>
        /// The list may be null on a new instance; nothing here sets it.
        /// </summary>
        public List<CustomField> CustomFields { get; set; }
        public List<CustomMetaData> CustomMetaDatas { get; set; }

        #endregion

        #region Types
        /// <summary>
        /// System here is the repository model type, as the cast to it in GetItemId shows, not the
        /// framework namespace.
        /// </summary>
        public RepositoryTypes GetItemType()
        {
            Type type = GetType();
            if (type == typeof(Integration)) return RepositoryTypes.Integration;

            if (type == typeof(Service)) return RepositoryTypes.Service;

            if (type == typeof(System)) return RepositoryTypes.System;

            if (type == typeof(MessageType)) return RepositoryTypes.MessageType;

            if (type == typeof(EndPoint)) return RepositoryTypes.EndPoint;

            if (type == typeof(Contract)) return RepositoryTypes.Contract;

            if (type == typeof(BPM)) return RepositoryTypes.BPM;

            if (type == typeof(Domain)) return RepositoryTypes.Domain;

            throw new NotImplementedException($"Could not find any implementation for repository type ({type})!!");
        }

        public override int? GetItemId()
        {
            // Any type GetItemType cannot map throws there before this switch runs. The throw
            // after the switch is reached only if a new RepositoryTypes value is returned without
            // a matching case here.
            switch (GetItemType())
            {
                case RepositoryTypes.Integration:
                    return ((Integration)this).IntegrationId;

                case RepositoryTypes.Service:
                    return ((Service)this).ServiceId;

                case RepositoryTypes.System:
                    return ((System)this).SystemId;

                case RepositoryTypes.MessageType:
                    return ((MessageType)this).MessageTypeId;

                case RepositoryTypes.EndPoint:
                    return ((EndPoint)this).EndPointId;

                case RepositoryTypes.Contract:
                    return ((Contract)this).ContractId;

                case RepositoryTypes.BPM:
                    return ((BPM)this).BPMId;

                case RepositoryTypes.Domain:
                    return ((Domain)this).DomainId;
            }
            throw new NotImplementedException($"Could not find any implementation for repository type ({GetType()})");
        }

        /// <summary>
        /// Same type checks, in the same order, as GetItemType, but they return the plural
        /// CustomMetaDataRepositoryTypes names.
        /// </summary>
        public CustomMetaDataRepositoryTypes GetCustomMetaDataRepositoryType()
        {
            Type type = GetType();
            if (type == typeof(Integration)) return CustomMetaDataRepositoryTypes.Integrations;

            if (type == typeof(Service)) return CustomMetaDataRepositoryTypes.Services;

            if (type == typeof(System)) return CustomMetaDataRepositoryTypes.Systems;

            if (type == typeof(MessageType)) return CustomMetaDataRepositoryTypes.MessageTypes;

            if (type == typeof(EndPoint)) return CustomMetaDataRepositoryTypes.EndPoints;

            if (type == typeof(Contract)) return CustomMetaDataRepositoryTypes.Contracts;

            if (type == typeof(BPM)) return CustomMetaDataRepositoryTypes.BPMs;

            if (type == typeof(Domain)) return CustomMetaDataRepositoryTypes.Domains;

            throw new NotImplementedException($"Could not find any implementation for repository type ({type})!!");
        }
        #endregion
    }
}
