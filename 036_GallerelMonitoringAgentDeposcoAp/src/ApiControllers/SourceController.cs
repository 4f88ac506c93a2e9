/*
 * Answers GET api/Source with a Source built by SourceHelper from the Deposco holder and the
 * settings, cached so calls within a short window reuse one result.
 */
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Agent.Core.Services;
using Gallerel.Libraries.Contracts.MonitoringAgent.Pull;
using Gallerel.MonitoringAgent.Deposco.App.Helpers.ApiControllers;
using Gallerel.MonitoringAgent.Deposco.App.Models.Settings;
using System;
using System.Threading.Tasks;
using log4net;

namespace Gallerel.MonitoringAgent.Deposco.App.ApiControllers;

/// <summary>
///     SourceController
/// </summary>
[Route("api/[controller]")]
[ApiController]
[Authorize]
public class SourceController : BaseController
{
    private readonly DeposcoInternalHolder _deposcoInternalHolder;

    /// <summary>
    ///     Initializes a new instance of the <see cref="SourceController" /> class.
    /// </summary>
    public SourceController(
        DeposcoInternalHolder deposcoInternalHolder,
        ISettingsService<SettingsModel> settingsService, IViewRenderService viewRenderService)
        : base(settingsService, viewRenderService)
    {
        _deposcoInternalHolder = deposcoInternalHolder;
    }

    [HttpGet]
    public async Task<Source> Get()
    {
        // LazyCache runs the factory only on a miss for the key api/Source; the entry expires at
        // an absolute time DefaultCacheTime (10) seconds after it is added, so settings saved
        // meanwhile show up only after expiry.
        var source = await _cache.GetOrAddAsync("api/Source", async () =>
        {
            return await SourceHelper.GetSource(_deposcoInternalHolder, _settingsService);
        }, DateTimeOffset.Now.AddSeconds(Models.Constants.DefaultCacheTime));

        return Source_Ok(source);
    }

    /// <summary>
    ///     The logger
    /// </summary>
    protected static readonly ILog _logger = LogManager.GetLogger("Gallerel Monitoring Agent - (SourceController)");
}
