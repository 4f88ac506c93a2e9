using VALRITO.Models.Generic.Api.Collection_Json;
using VALRITO.Models.Generic.File;
using log4net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Agent.Core.Services;
using Gallerel.MonitoringAgent.Deposco.App.Helpers;
using Gallerel.MonitoringAgent.Deposco.App.Models.Settings;
using System;
using System.Threading.Tasks;

namespace Gallerel.MonitoringAgent.Deposco.App.ApiControllers
{
    /// <summary>
    /// Controller responsible for handling diagnostics-related API requests.
    /// </summary>
    /// <remarks>
    /// This controller provides endpoints for downloading diagnostics information
    /// useful for troubleshooting monitoring agent issues.
    /// </remarks>
    [ApiController]
    [Authorize]
    public class DiagnosticsController : BaseController
    {
        private static readonly ILog _logger = LogManager.GetLogger("Gallerel Monitoring Agent - (Diagnostics Controller)");
        private readonly IDiagnosticsService _diagnosticsService;

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagnosticsController"/> class.
        /// </summary>
        /// <param name="settingsService">Service for accessing monitoring agent settings.</param>
        /// <param name="viewRenderService">Service for rendering partial views.</param>
        /// <param name="diagnosticsService">Service for generating diagnostic files.</param>
        public DiagnosticsController(ISettingsService<SettingsModel> settingsService, IViewRenderService viewRenderService,
            IDiagnosticsService diagnosticsService)
            : base(settingsService, viewRenderService)
        {
            _diagnosticsService = diagnosticsService;
        }

        /// <summary>
        /// Generates and downloads a diagnostics file containing information about the monitoring agent configuration.
        /// </summary>
        /// <remarks>
        /// This endpoint generates a diagnostics file that contains information about the endpoint
        /// and its configuration. The file can be used for troubleshooting purposes.
        /// </remarks>
        /// <returns>
        /// A <see cref="Transfer"/> object containing the diagnostics file details.
        /// </returns>
        /// <exception cref="Exception">Thrown when an error occurs while generating or accessing the diagnostics file.</exception>
        [HttpGet]
        [Route("api/diagnosticsdownload")]
        [ProducesResponseType(typeof(ApiCollection), StatusCodes.Status200OK)]
        public async Task<IActionResult> DiagnosticsDownload()
        {
            try
            {
                // The helper type is passed so the diagnostics file is built around that type.
                var result = await _diagnosticsService.GetDiagnosticFile(typeof(DeposcoApiHelper));

                // The file result is wrapped as the single item of a collection with no version,
                // matching the shape of the other endpoints.
                var apiCollection = new ApiCollection
                {
                    Collection = new Collection
                    {
                        Items =
                        [
                            new Item
                            {
                                Data = result
                            }
                        ]
                    }
                };

                return Ok(apiCollection);
            }
            catch (Exception exception)
            {
                // The full exception is logged before rethrowing; the bare throw keeps the
                // original stack trace for the caller.
                _logger.Error($"Failed to download the Diagnostics files. Exception: {exception}");

                throw;
            }
        }
    }
}
