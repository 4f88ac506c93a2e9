using System;
using System.Collections.Generic;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Model.Log.MessageProcessing;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Utils.Helpers;

namespace Gallerel.Service.LoggingService.Helpers
{
    /// <summary>
    /// Binds processed events to the repository when the system parameter AllowRepositoryAutomapping
    /// is true.
    /// </summary>
    internal class RepositoryBindingHelper
    {
        public RepositoryBindingHelper(ref IServiceSettings settings, string currentUser)
        {
            var parameter = new SystemParameterManager(settings.ConnectionString, currentUser).GetByKey(SystemParameterKeys.AllowRepositoryAutomapping);
            AllowRepositoryBinding = parameter != null && bool.TryParse(parameter.Value, out var allow) && allow;
        }

        public bool AllowRepositoryBinding { get; }

        /// <summary>
        /// The data layer holds no call that maps an event onto repository items, so a binding asked
        /// for is refused; the caller marks the event partially processed.
        /// </summary>
        public void RepositoryBinding(LogAuditHelper logAuditHelper, IDictionary<string, object> contextProperties, ref EventToProcess eventToProcess, int messageTypeId)
        {
            throw new NotSupportedException($"Repository automapping of message type {messageTypeId} is not available in this data layer");
        }
    }
}
