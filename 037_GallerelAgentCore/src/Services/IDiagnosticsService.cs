using System;
using System.Threading.Tasks;
using VALRITO.Models.Generic.File;

namespace Gallerel.Agent.Core.Services
{
    public interface IDiagnosticsService
    {
        /// <summary>
        /// Builds a zip with the agent's log files and the name and version of the type's assembly.
        /// </summary>
        Task<Transfer> GetDiagnosticFile(Type type);
    }
}
