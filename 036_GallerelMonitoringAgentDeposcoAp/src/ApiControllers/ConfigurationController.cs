/*
 * Reads and writes the agent's settings through the API. Get serializes the current settings to
 * compact JSON and returns them with a schema in a single-item collection. SaveConfiguration
 * parses the posted JSON string, rejects duplicate Deposco integration names with a bad-request
 * response, writes the model through the settings service and answers by calling Get. Other
 * failures are logged and rethrown as a new exception.
 */
using VALRITO.Models.Generic.Api.Collection_Json;
using VALRITO.Models.Generic.AutoFields;
using log4net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gallerel.Agent.Core.Services;
using Gallerel.MonitoringAgent.Deposco.App.Helpers.RemoteConfiguration;
using Gallerel.MonitoringAgent.Deposco.App.Helpers.RemoteConfiguration.Interface;
using Gallerel.MonitoringAgent.Deposco.App.Models;
using Gallerel.MonitoringAgent.Deposco.App.Models.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Gallerel.MonitoringAgent.Deposco.App.ApiControllers
{
    /// <summary>
    /// Configuration controller
    /// </summary>
    /// <seealso cref="BaseController" />
    [ApiController]
    [Authorize]
    public class ConfigurationController : BaseController
    {
        #region Private Fields

        private static readonly ILog _logger = LogManager.GetLogger("Gallerel Monitoring Agent - (Configuration Controller)");

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationController"/> class.
        /// </summary>
        /// <param name="settingsService">The settings service.</param>
        /// <param name="viewRenderService">The view render service.</param>
        /// <param name="httpContextAccessor">The HTTP context accessor.</param>
        public ConfigurationController(ISettingsService<SettingsModel> settingsService, IViewRenderService viewRenderService, IHttpContextAccessor httpContextAccessor) :
            base(settingsService, viewRenderService, httpContextAccessor)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        [HttpGet]
        [Route("api/configuration")]
        public async Task<ApiCollection> Get()
        {
            // The settings travel as one JSON string, not as a nested object, next to the schema
            // from RemoteConfigurationHelper.
            var remoteConfiguration = new RemoteConfiguration
            {
                Settings = JObject.FromObject(_settingsService.CurrentValue).ToString(Formatting.None),
                Schema = RemoteConfigurationHelper.GetSchema()
            };

            // The collection holds exactly one item and carries the fixed version 1.0.4.
            var result = new Collection
            {
                Version = "1.0.4",
                Items = [
                    new Item
                    {
                        Data = remoteConfiguration
                    }
                ]
            };

            return new ApiCollection
            {
                Collection = result
            };
        }

        /// <summary>
        /// Saves the Configuration.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <returns>System.String.</returns>
        /// <exception cref="System.Exception"></exception>
        [HttpPut]
        [Route("api/configuration")]             // GallerelMonitor
        [Route("api/saveconfiguration")]         // INT
        public async Task<ApiCollection> SaveConfiguration([FromBody] string settings)
        {
            // The bad-request return below leaves the try normally, so only thrown exceptions
            // reach the catch.
            try
            {
                // 1. Validate settings
                var validation = SettingsJsonValidation(settings);
                // A parse failure is thrown here and caught below, so the caller sees "Failed to
                // save Remote configuration. Exception: " followed by the validation message.
                if (!validation.IsValid)
                    throw new Exception(validation.Message);

                // 1.5 Validate model
                if (!IsValidConfiguration(validation.SettingsModel!, out var errors))
                    return Response_BadRequest("400", "Configuration error", "Please correct the configuration to be able to save.", errors);

                // 2. Save config
                _settingsService.WriteTo(validation.SettingsModel!);

                // 3. Return current config
                return await Get();
            }
            catch (Exception exception)
            {
                var errorText = "Failed to save Remote configuration.";

                _logger.Error($"{errorText} Exception: {exception}");

                // The full exception, stack trace included, goes only to the log; the new
                // exception carries just the original message and no inner exception.
                throw new Exception(errorText + $" Exception: {exception.Message}");
            }
        }

        /// <summary>
        /// Collects model-level errors and reports success only when none were added; a null
        /// integration list passes.
        /// </summary>
        private static bool IsValidConfiguration(SettingsModel settingsModel, out List<Error> errors)
        {
            errors = [];

            if (settingsModel.DeposcosConfigurations != null)
            {
                // Entries with null or empty names are skipped, and names are compared with the
                // default case-sensitive string comparison. Example: names A, A, empty, empty give
                // one group A of two, so a duplicate; names A and a give two groups and pass.
                var hasDuplicates = settingsModel.DeposcosConfigurations
                    .Where(b => !string.IsNullOrEmpty(b.Name))
                    .GroupBy(x => x.Name)
                    .Any(g => g.Count() > 1);

                if (hasDuplicates)
                {
                    // One error is added however many names repeat, and it does not say which name
                    // repeated.
                    errors.Add(new Error
                    {
                        Code = "INT-DUPLICATE-001",
                        Title = "Duplicate error",
                        Message = "Duplicates are not allowed. Make sure to use unique names for Deposco Integrations"
                    });
                }
            }

            return errors.Count == 0;
        }

        #endregion Public Methods
    }
}
