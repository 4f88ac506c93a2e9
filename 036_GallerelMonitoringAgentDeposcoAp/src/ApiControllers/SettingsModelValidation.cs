/*
 * Outcome of checking a settings JSON string: invalid with an empty message by default, holding
 * the parsed model read after IsValid.
 */
using Gallerel.MonitoringAgent.Deposco.App.Models.Settings;

namespace Gallerel.MonitoringAgent.Deposco.App.ApiControllers
{
    internal class SettingsModelValidation
    {
        public SettingsModelValidation()
        {
            Message = "";
            IsValid = false;
        }

        public bool IsValid { get; internal set; }
        public string Message { get; internal set; }
        public SettingsModel? SettingsModel { get; internal set; }
    }
}
