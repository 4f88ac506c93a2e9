using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.RepositoryParameters;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Model.Log.MessageProcessing;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Utils.Helpers;
using ConfigService = VALRITO.Libraries.Model.Config.Service;
using ConfigSystem = VALRITO.Libraries.Model.Config.System;

namespace Gallerel.Service.LoggingService.Helpers
{
    /// <summary>
    /// Binds processed events to the repository when the system parameter AllowRepositoryAutomapping
    /// is true. The event's context names the items by repository type (context properties
    /// "Integration", "Service", "System" and "Contract"); each named item is found by name, or
    /// created when its AutomappingOperationsOn* repository parameter allows Create. The event's end
    /// point and message type are then bound to the contract's transport contract: a new contract is
    /// created with them, an existing one gets them only when its parameter allows Update.
    /// </summary>
    internal class RepositoryBindingHelper
    {
        private readonly RepositoryParameterManager _repositoryParameterManager;
        private readonly IntegrationManager _integrationManager;
        private readonly ServiceManager _serviceManager;
        private readonly SystemManager _systemManager;
        private readonly ContractManager _contractManager;
        private readonly TransportContractManager _transportContractManager;
        private readonly AuditManager _auditManager;

        public RepositoryBindingHelper(ref IServiceSettings settings, string currentUser)
        {
            var parameter = new SystemParameterManager(settings.ConnectionString, currentUser).GetByKey(SystemParameterKeys.AllowRepositoryAutomapping);
            AllowRepositoryBinding = parameter != null && bool.TryParse(parameter.Value, out var allow) && allow;

            _repositoryParameterManager = new RepositoryParameterManager(settings.ConnectionString, currentUser);
            _integrationManager = new IntegrationManager(settings.ConnectionString, currentUser);
            _serviceManager = new ServiceManager(settings.ConnectionString, currentUser);
            _systemManager = new SystemManager(settings.ConnectionString, currentUser);
            _contractManager = new ContractManager(settings.ConnectionString, currentUser);
            _transportContractManager = new TransportContractManager(settings.ConnectionString, currentUser);
            _auditManager = new AuditManager(settings.ConnectionString, currentUser);
        }

        public bool AllowRepositoryBinding { get; }

        /// <summary>
        /// An event without an end point has nothing to bind. An event whose end point and message
        /// type are already in a transport contract of the named contract is left as it is, without
        /// looking up the other items. Every item created and every binding added is audited with
        /// the caller's correlation id; items that may not be created are skipped silently.
        /// </summary>
        public void RepositoryBinding(LogAuditHelper logAuditHelper, IDictionary<string, object> contextProperties, ref EventToProcess eventToProcess, int messageTypeId)
        {
            if (!eventToProcess.EndPointId.HasValue) return;

            var endPointId = eventToProcess.EndPointId.Value;
            var direction = eventToProcess.EndPointDirection;
            var correlationId = (Guid)logAuditHelper.CorrelationId;
            var contractName = GetName(contextProperties, RepositoryTypes.Contract);

            if (contractName != null && _transportContractManager.GetByMessageTypeIdAndEndPointId(messageTypeId, endPointId)
                    .Any(tc => string.Equals(tc.Contract?.Name, contractName, StringComparison.OrdinalIgnoreCase)))
                return;

            var system = FindOrCreate(logAuditHelper, contextProperties, RepositoryTypes.System, RepositoryParameterKeys.AutomappingOperationsOnSystems,
                _systemManager.GetByName, name => _systemManager.Save(new ConfigSystem { Name = name }, correlationId), out _);

            var integration = FindOrCreate(logAuditHelper, contextProperties, RepositoryTypes.Integration, RepositoryParameterKeys.AutomappingOperationsOnIntegrations,
                _integrationManager.GetByName, name => _integrationManager.Save(new Integration { Name = name }, correlationId), out _);
            var integrations = integration == null ? null : new List<Integration> { integration };

            // A new service takes the direction of the event's end point.
            var service = FindOrCreate(logAuditHelper, contextProperties, RepositoryTypes.Service, RepositoryParameterKeys.AutomappingOperationsOnServices,
                _serviceManager.GetByName, name => _serviceManager.Save(new ConfigService { Name = name, Direction = direction, System = system, Integrations = integrations }, correlationId), out _);

            var endPoint = new EndPoint { EndPointId = endPointId };
            var messageType = new MessageType { MessageTypeId = messageTypeId };

            // A new contract is inserted with its transport contract, which links the end point and
            // message type.
            var contract = FindOrCreate(logAuditHelper, contextProperties, RepositoryTypes.Contract, RepositoryParameterKeys.AutomappingOperationsOnContracts,
                _contractManager.GetByName, name => _contractManager.Save(new Contract
                {
                    Name = name,
                    Service = service,
                    System = system,
                    Integrations = integrations,
                    TransportContract = new TransportContract
                    {
                        Name = name,
                        Service = service,
                        EndPoints = new List<EndPoint> { endPoint },
                        MessageTypes = new List<MessageType> { messageType }
                    }
                }, correlationId), out var contractCreated);

            if (contract == null || contractCreated || !GetAutomappingOperation(RepositoryParameterKeys.AutomappingOperationsOnContracts).Update)
                return;

            // The transport contract is read on its own, so the update keeps its name and the links
            // it already has; the update only inserts the links that are new.
            var transportContract = _transportContractManager.GetById(contract.TransportContract.TransportContractId.Value);
            if (!transportContract.EndPoints.Any(e => e.EndPointId == endPointId)) transportContract.EndPoints.Add(endPoint);
            if (!transportContract.MessageTypes.Any(m => m.MessageTypeId == messageTypeId)) transportContract.MessageTypes.Add(messageType);

            _transportContractManager.Update(transportContract, correlationId);

            _auditManager.Save(logAuditHelper.CreateLog($"Repository automapping bound end point {endPointId} and message type {messageTypeId} to contract '{contract.Name}'",
                LogAuditStatus.Success, LogAuditLevel.Information));
        }

        /// <summary>
        /// The item named in the context for the repository type: the stored one, else a new one when
        /// the parameter allows Create, else null (also when the context names none).
        /// </summary>
        private T FindOrCreate<T>(LogAuditHelper logAuditHelper, IDictionary<string, object> contextProperties, RepositoryTypes repositoryType,
            string parameterKey, Func<string, T> getByName, Func<string, T> create, out bool created) where T : class
        {
            created = false;

            var name = GetName(contextProperties, repositoryType);
            if (name == null) return null;

            var item = getByName(name);
            if (item != null || !GetAutomappingOperation(parameterKey).Create) return item;

            item = create(name);
            created = true;

            _auditManager.Save(logAuditHelper.CreateLog($"Repository automapping created {repositoryType} '{name}'",
                LogAuditStatus.Success, LogAuditLevel.Information));

            return item;
        }

        /// <summary>
        /// The value of the context property named after the repository type, null when it is
        /// missing or blank.
        /// </summary>
        private static string GetName(IDictionary<string, object> contextProperties, RepositoryTypes repositoryType)
        {
            var name = contextProperties.TryGetValue(repositoryType.ToString(), out var value) ? value?.ToString() : null;
            return string.IsNullOrWhiteSpace(name) ? null : name;
        }

        /// <summary>
        /// The parameter's value is an AutomappingOperation in JSON, e.g. {"Create":true,"Update":false};
        /// a missing parameter allows neither.
        /// </summary>
        private AutomappingOperation GetAutomappingOperation(string parameterKey)
        {
            var parameter = _repositoryParameterManager.GetByKey(parameterKey);

            return string.IsNullOrWhiteSpace(parameter?.Value)
                ? new AutomappingOperation()
                : JsonConvert.DeserializeObject<AutomappingOperation>(parameter.Value);
        }
    }
}
