/*
 * Base for the Deposco agent's API controllers. Its constructors pass the settings, the view
 * renderer, an optional HTTP context accessor, the machine name, the environment from the current
 * settings, the agent type and the HomeController type to AgentBaseController. Each instance gets
 * its own CachingService. It also validates raw settings JSON against SettingsModel and renders a
 * template into a collection-json response.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using VALRITO.Models.Generic;
using Gallerel.Agent.Core.Controllers;
using Gallerel.Agent.Core.Services;
using Gallerel.MonitoringAgent.Deposco.App.Models.Settings;
using LazyCache;
using Newtonsoft.Json;
using Gallerel.Agent.Core.Models;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Action = VALRITO.Libraries.Models.Generic.Mustache.Actions.Action;

namespace Gallerel.MonitoringAgent.Deposco.App.ApiControllers
{
	public class BaseController : AgentBaseController<SettingsModel>
	{
		protected static readonly log4net.ILog _logger = log4net.LogManager.GetLogger("Gallerel Monitoring Agent - (BaseController)");
		internal readonly IAppCache _cache;
		
		#region Construtor(s)
		public BaseController(
			ISettingsService<SettingsModel> settingsService,
			IViewRenderService viewRenderService)
			: base(
				  settingsService,
				  viewRenderService,
				  Environment.MachineName,
				  settingsService.CurrentValue.Environment,
				  agentType,
				  typeof(Controllers.HomeController))
		{
			_cache = new CachingService();
		}



		public BaseController(ISettingsService<SettingsModel> settingsService,
			IViewRenderService viewRenderService,
			IHttpContextAccessor httpContextAccessor)
			: base(
				  settingsService,
				  viewRenderService,
				  httpContextAccessor,
				  Environment.MachineName,
				  settingsService.CurrentValue.Environment,
				  agentType,
				  typeof(Controllers.HomeController))
		{
			_cache = new CachingService();
		}
		#endregion                                   Construtor(s)

    #region Private Constants
		/// <summary>
		/// Static, so it is already assigned when the constructor initializers pass it to the base
		/// class.
		/// </summary>
		private static string agentType = "Deposco";
		#endregion                                   Private Constants

		// Checks if the settings json is a valid object.
		internal static SettingsModelValidation SettingsJsonValidation(string settings)
		{
			// Validates the settings so the string object is actually serializeable into Deposco model
			SettingsModelValidation validation = new()
			{
				IsValid = true,
				Message = ""
			};

			// Try to Deserialize
			try
			{
				// Only a deserialization exception sets IsValid to false; input that deserializes
				// to null still leaves IsValid true.
				validation.SettingsModel = JsonConvert.DeserializeObject<SettingsModel>(settings);
			}
			catch
			{
				_logger.Error("Failed to Deserialize settings josn to Deposcos SettingsModel");

				validation.IsValid = false;
				validation.Message = "Correct the configuration to be able to save";

				return validation;
			}

				// Get as object
			return validation;
		}

		/// <summary>
		/// Produces one item whose data is the model and a template whose single data entry is the
		/// rendered string. Example: a view model rendered to HTML yields Items [model] and
		/// Template.data [html].
		/// </summary>
		internal async Task<VALRITO.Models.Generic.Api.Collection_Json.ApiCollection> GenerateTemplateApiCollection_local(string template, object model)
		{
			_logger.Debug("Generate Template");
			VALRITO.Models.Generic.Api.Collection_Json.Collection collection = new() { 
				Version = "1.0.0",
				Items = new()
			};

			// Add data to item object
			VALRITO.Models.Generic.Api.Collection_Json.Item item = new() { Data = model };
			collection.Items.Add(item);


			string output = await _viewRenderService.RenderToStringAsync(template, model);

			// Prepare template object
			System.Collections.Generic.List<object> d = new() { 
				output
			};

			collection.Template = new VALRITO.Models.Generic.Api.Collection_Json.Template { data = d };


			// Assign API Collection object
			VALRITO.Models.Generic.Api.Collection_Json.ApiCollection apiCollection = new()
			{
				Collection = collection
			};

			return apiCollection;
		}
	}
}
