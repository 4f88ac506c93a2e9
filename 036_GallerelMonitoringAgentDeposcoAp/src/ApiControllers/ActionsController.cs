/*
 * Serves the agent's action endpoints. It lists the available actions, renders paged tables of new
 * and SLA sales orders for one trading partner, and shows and saves per-partner warning and error
 * thresholds. GetSalesOrders and Edit choose a handler by category name, and Save reads the
 * category from the posted body. Both order handlers share one pipeline: match the Deposco
 * configuration by application name, obtain the orders, sort them by creation time, evaluate each
 * against the partner threshold, filter and paginate, then render a template into a
 * collection-json response. Exceptions inside the handlers are logged and rendered through the
 * shared Execute template, while an unknown category throws NotImplementedException to the caller.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Agent.Core.Models;
using Gallerel.Agent.Core.Services;
using Gallerel.Libraries.Contracts.MonitoringAgent.Pull;
using Gallerel.MonitoringAgent.Deposco.App.Helpers.Actions;
using Gallerel.MonitoringAgent.Deposco.App.Helpers.Evaluation;
using Gallerel.MonitoringAgent.Deposco.App.Models.Deposco;
using Gallerel.MonitoringAgent.Deposco.App.Models.Settings;
using Gallerel.MonitoringAgent.Deposco.App.Models.ViewModels;
using VALRITO.Libraries.Common.Mustache;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Action = VALRITO.Libraries.Models.Generic.Mustache.Actions.Action;

namespace Gallerel.MonitoringAgent.Deposco.App.ApiControllers
{
	[ApiController]
	[Authorize]
	public class ActionsController : BaseController
	{
		#region Fields
		private readonly IHttpClientFactory _httpClientFactory;
		/// <summary>
		/// Holds Deposco objects keyed by application name; the SLA handler reads its partner
		/// responses from here instead of calling the API service.
		/// </summary>
		private readonly DeposcoInternalHolder _deposcoInternalHolder;
		#endregion                                   Fields

		#region Construtor(s)
		public ActionsController
		(ISettingsService<SettingsModel> settingsService,
			IViewRenderService viewRenderService,
			IHttpContextAccessor httpContextAccessor,
			IHttpClientFactory httpClientFactory,
		DeposcoInternalHolder deposcoInternalHolder)
		: base(settingsService, viewRenderService, httpContextAccessor)
		{
			_httpClientFactory = httpClientFactory;
			_deposcoInternalHolder = deposcoInternalHolder;
		}
		#endregion                                   Construtor(s)

		private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger("Gallerel Monitoring Agent - (Actions Controller)");

		#region Methods
		#region GET Actions
		/// <summary>
		/// Wraps each action returned for the filter in its own collection item. The item keeps the
		/// action as its data, unchanged.
		/// </summary>
		[Route("api/actions")]
		[HttpGet]
		public VALRITO.Models.Generic.Api.Collection_Json.ApiCollection Get(string filter = "")
		{
			VALRITO.Models.Generic.Api.Collection_Json.Collection collection = new() {
				Version = "1.0.0",
				Items = new List<VALRITO.Models.Generic.Api.Collection_Json.Item>(),
			};

			foreach (Action item in ActionsHelper.GetActions(filter))
			{
				VALRITO.Models.Generic.Api.Collection_Json.Item i = new() {
					Data = item
				};
				collection.Items.Add(i);
			}

			return new VALRITO.Models.Generic.Api.Collection_Json.ApiCollection { Collection = collection };
		}
		#endregion                                   GET Actions

		#region GET SalesOrders
		/// <summary>
		/// Fixes the sort to the descending caret and leaves includeAllSalesOrders false, so
		/// callers of this route only see orders that fail the status filter in the handlers.
		/// </summary>
		[Route("api/getSalesOrders")]
		[HttpGet]
		public async Task<VALRITO.Models.Generic.Api.Collection_Json.ApiCollection> GetSalesOrders(string resourceName, string categoryName, string applicationName, int page)
		{
			// Get New SalesOrders
			if (VALRITO.Libraries.Common.Generic.Strings.Compare(categoryName, CategoryTypes.NEWSALESORDERS.Name))
			{
				return await NewSalesOrders(resourceName, categoryName, applicationName, page, Models.Constants.FontAwesome_CaretDown, false);
			}

			// Get SLA New SalesOrders
			if (VALRITO.Libraries.Common.Generic.Strings.Compare(categoryName, CategoryTypes.SLASALESORDERS.Name))
			{
				return await SLANewSalesOrders(resourceName, categoryName, applicationName, page, Models.Constants.FontAwesome_CaretDown, false);
			}

			// Not caught here, so an unknown category reaches the caller as an exception rather
			// than a rendered error template.
			throw new NotImplementedException("No get sales orders matches the provided category Name: " + categoryName);	
		}

		/// <summary>
		/// Queries the Deposco API directly for the partner's new orders. Configuration lookup,
		/// fetching, sorting, evaluation and paging all run inside one try block.
		/// </summary>
		[Route("api/newsalesorders")]
		[HttpGet]
		public async Task<VALRITO.Models.Generic.Api.Collection_Json.ApiCollection> NewSalesOrders(string resourceName, string categoryName, string applicationName,  int page, string sortIcon,  bool includeAllSalesOrders = false)
		{
			try
			{
				// A zero or negative page becomes 1, so page=0 or page=-3 both show the first
				// page.
				if (page <= 0)
				{
					page = 1;
				}

				if (sortIcon == null)
				{
					sortIcon = Models.Constants.FontAwesome_CaretDown;
				}

				SalesOrdersView salesOrdersView = new SalesOrdersView(resourceName);

				// Find matching configuration
				var config = ActionsHelper.GetMatchingDeposcoConfiguration(_settingsService, applicationName);
				// A missing configuration returns the not-found response at once and skips the API
				// call, the evaluation and the template.
				if (config == null)
				{
					_logger.Error("Could not find Deposco configuration that matches the provided application name " + applicationName + " from the setting serivce.");
					return Response_BadRequest("404", "Not Found", "Could not find Deposco configuration that matches the provided application name " + applicationName + ".");
				}

				// A fresh service is built for each request from the matched configuration, the
				// settings service and the client factory.
				DeposcoApiService deposcoApiService = new DeposcoApiService(config, _settingsService, _httpClientFactory);
				// When includeAllSalesOrders is false, only orders older than the warning time
				// span are requested; the 10000 argument is passed to the service unchanged.
				Models.DeposcoApiResponses.PartnerSalesOrdersResponse? response = null;
				
				// Get New SalesOrders from API
				if (includeAllSalesOrders)
				{							
					// All new Sales Orders
					response = await deposcoApiService.GetAllNewSalesOrders(resourceName);
				}
				else
				{
					// Only get New Sales Orders older then the warning threshold.
					response = await deposcoApiService.GetNewSalesOrdersOlderThanWarningTimeSpan(resourceName, 10000);
				}

				// A null response is replaced with an empty instance so the sorting, evaluation
				// and paging below work on an object.
				if (response == null)
				{
					response = new();
				}
				// Orders are always sorted newest first and re-sorted oldest first only when
				// sortIcon compares equal to "fa-caret-up". Example: orders created at 09:00 and
				// 11:00 give [11:00, 09:00] by default and [09:00, 11:00] with the up caret.
				response.Order = response.Order.OrderByDescending(i => i.CreatedDateTime).ToList();
				if (VALRITO.Libraries.Common.Generic.Strings.Compare(sortIcon, "fa-caret-up", true))
				{
					response.Order = response.Order.OrderBy(i => i.CreatedDateTime).ToList();
				}

				// TimeSpan Evalutions
				var categoryId = ActionsHelper.GetCategoryIdFromCategoryname(categoryName);

				// The threshold is looked up per application, partner and category, so the same
				// partner can carry different spans for new and SLA orders.
				TimeSpanThreshold threshold = ActionsHelper.GetTimeSpanThreshold(_settingsService, applicationName, resourceName, categoryId, out bool isNew);
				// Every order is evaluated against the error and warning spans before the status
				// filter and the pagination below are applied.
				response.Order.ForEach(order =>
				{
					EvaluationHelper.EvaluateIfOrderExceededThreshold(order, threshold.ErrorTimeSpan, threshold.WarningTimeSpan);
				});

				int totalRecords = 0;
				List<Models.DeposcoApiResponses.Order> list=new();
				// With includeAllSalesOrders, every order is paged. Otherwise Success orders are
				// dropped first, so totalRecords counts only the rest. Example: 30 orders with 25
				// Success give totalRecords 5.
				if (includeAllSalesOrders == true){
					list = ActionsHelper.ToPaginatedList(response.Order, page, out totalRecords);
				}
				else
				{
					// Get all orders besides those with StatusCode 0
					list = response.Order.Where(order => order.StatusCode != ResourceStatusCode.Success).ToList();
					list = ActionsHelper.ToPaginatedList(list, page, out totalRecords);
				}

				salesOrdersView.IncludeAllSalesOrders = includeAllSalesOrders;
				salesOrdersView.Order = list;
				// Pagination is built from the filtered total, the current page and the per-page
				// constant, and GeneratePages runs after construction.
				salesOrdersView.Pagination = new(totalRecords, page, Models.Constants.NumberOfItemsPerPage);
				salesOrdersView.Pagination.GeneratePages();
				salesOrdersView.SortIcon = sortIcon;
				salesOrdersView.ErrorTimeSpan = threshold.ErrorTimeSpan;
				salesOrdersView.WarningTimeSpan = threshold.WarningTimeSpan;


				// Prepare Template
				return await GenerateTemplateApiCollection("_templates/NewSalesOrders/NewSalesOrders", salesOrdersView);

			}
			catch (Exception ex)
			{
				// The client sees only ex.Message in the rendered error, while the full exception,
				// including its stack trace, goes to the log.
				VALRITO.Models.Generic.Api.Collection_Json.Error error = new() {
					Title = "Error",
					Message = $"Could not get get Sales orders for '{resourceName}'. Exception: {ex.Message}"
				};

				_logger.Error($"Could not get get Sales orders for '{resourceName}'. Exception: {ex}");

				// Prepare Template
				return await GenerateTemplateApiCollection("Shared/General/Execute", error);
			}
		}

		/// <summary>
		/// Follows the same pipeline as NewSalesOrders, but it reads the orders held for the
		/// application instead of querying the API. Here the configuration lookup only gates the
		/// request, since the matched configuration is not used afterwards.
		/// </summary>
		[Route("api/slanewsalesorders")]
		[HttpGet]
		public async Task<VALRITO.Models.Generic.Api.Collection_Json.ApiCollection> SLANewSalesOrders(string resourceName, string categoryName, string applicationName, int page, string sortIcon, bool includeAllSalesOrders = false)
		{
			try
			{
				if (page <= 0) {
					page = 1;
				}

				SalesOrdersView salesOrdersView = new(resourceName);

				// Check SortIcon
				if (sortIcon == null) { 
					sortIcon = Models.Constants.FontAwesome_CaretDown;
				}

				// Get matching configuration
				Models.Settings.DeposcoConfiguration? config = ActionsHelper.GetMatchingDeposcoConfiguration(_settingsService, applicationName);

				if (config == null)
				{
					_logger.Error("Could not find Deposco configuration that matches the provided application name " + applicationName + " from the setting serivce.");
					return Response_BadRequest("404", "Not Found", "Could not find Deposco configuration that matches the provided application name " + applicationName + ".");
				}

				// Get SLA New Sales Order
				Models.DeposcoApiResponses.PartnerSalesOrdersResponse? response = null;
				// If the application has no held entry, or no partner name matches, response stays
				// null and an empty response is used below.
				if (_deposcoInternalHolder.Deposcos.TryGetValue(applicationName, out var deposco))
				{
					var responses = deposco.GetTradingPartnersNewSalesOrdersSlaTodayResponse();
					// The partner name is compared with the third argument set to true; if several
					// responses match, the first one wins.
					response = responses.FirstOrDefault(partnerResponse => VALRITO.Libraries.Common.Generic.Strings.Compare(partnerResponse.PartnerName, resourceName, true));
				}

				if (response == null)
				{
					response = new();
				}
				response.Order = response.Order.OrderByDescending(i => i.CreatedDateTime).ToList();
				if (VALRITO.Libraries.Common.Generic.Strings.Compare(sortIcon, "fa-caret-up", true))
				{
					response.Order = response.Order.OrderBy(i => i.CreatedDateTime).ToList();
				}

				// TimeSpan Evalutions
				var categoryId = ActionsHelper.GetCategoryIdFromCategoryname(categoryName);
				TimeSpanThreshold threshold = ActionsHelper.GetTimeSpanThreshold(_settingsService, applicationName, resourceName, categoryId, out bool isNew);
				response.Order.ForEach(order =>
				{
					EvaluationHelper.EvaluateIfOrderExceededThreshold(order, threshold.ErrorTimeSpan, threshold.WarningTimeSpan);
				});

				int totalRecords = 0;
				List<Models.DeposcoApiResponses.Order> list = new();
				// includeAllSalesOrders defaults to false, so the dispatch from GetSalesOrders
				// always takes the filtered branch.
				if (includeAllSalesOrders == true)
				{
					list = ActionsHelper.ToPaginatedList(response.Order, page, out totalRecords);
				}
				else
				{
					// Get all orders besides those with StatusCode 0
					list = response.Order.Where(order => order.StatusCode != ResourceStatusCode.Success).ToList();
					list = ActionsHelper.ToPaginatedList(list, page, out totalRecords);
				}

				salesOrdersView.IncludeAllSalesOrders = includeAllSalesOrders;
				salesOrdersView.Order = list;
				salesOrdersView.Pagination = new(totalRecords, page, Models.Constants.NumberOfItemsPerPage);
				salesOrdersView.Pagination.GeneratePages();
				salesOrdersView.SortIcon = sortIcon;
				salesOrdersView.ErrorTimeSpan = threshold.ErrorTimeSpan;
				salesOrdersView.WarningTimeSpan = threshold.WarningTimeSpan;


				// Prepare Template
				return await GenerateTemplateApiCollection("_templates/SlaSalesOrders/SlaSalesOrders", salesOrdersView);

			}
			catch (Exception ex)
			{
				VALRITO.Models.Generic.Api.Collection_Json.Error error = new() 
				{
					Title = "Error",
					Message = $"Could not get get Sales orders for '{resourceName}'. Exception: {ex.Message}"
				};

				_logger.Error($"Could not get get Sales orders for '{resourceName}'. Exception: {ex}");

				// Prepare Template
				return await GenerateTemplateApiCollection("Shared/General/Execute", error);
			}
		}
		#endregion                                   GET SalesOrders

		#region GET EDIT SalesOrders
		/// <summary>
		/// New and SLA categories share one threshold editor, and the category name later selects
		/// which threshold is loaded.
		/// </summary>
		[Route("api/edit")]
		[HttpGet]
		public async Task<VALRITO.Models.Generic.Api.Collection_Json.ApiCollection> Edit(string resourceName, string categoryName, string applicationName)
		{
			// Edit New Sales Orders Threshold times.
			if (VALRITO.Libraries.Common.Generic.Strings.Compare(categoryName, CategoryTypes.NEWSALESORDERS.Name) || VALRITO.Libraries.Common.Generic.Strings.Compare(categoryName, CategoryTypes.SLASALESORDERS.Name))
			{
				return await EditPartnerOrdersThreshold(resourceName, categoryName, applicationName);
			}

			throw new NotImplementedException(categoryName + " is not implemented yet.");
		}

		/// <summary>
		/// Loads the stored threshold for the partner and category, or the one the helper supplies
		/// when none exists. The helper reports that case through isNew, which the Edit template
		/// receives.
		/// </summary>
		private async Task<VALRITO.Models.Generic.Api.Collection_Json.ApiCollection> EditPartnerOrdersThreshold(string resourceName, string categoryName, string applicationName)
		{
			try 
			{
				TimeSpanThreshold? threshold = null;
				var editViewModel = new EditViewModel(resourceName);

				// Get the exisiting trading partner threshold or create a new one.
				var categoryId = ActionsHelper.GetCategoryIdFromCategoryname(categoryName);
				bool isNew;

				threshold = ActionsHelper.GetTimeSpanThreshold(_settingsService, applicationName, resourceName, categoryId, out isNew);

				SetEditViewModel(editViewModel, threshold, isNew);


				// Prepare Template
				return await GenerateTemplateApiCollection("_templates/Edit/Edit", editViewModel);
			}
			catch (Exception ex)
			{
				// This message embeds the whole exception, not only ex.Message as the order
				// handlers do.
				VALRITO.Models.Generic.Api.Collection_Json.Error error = new() 
				{ 
					Title = "Error",
					Message = $"Could not get Edit threshold page for partner '{resourceName}'.Exception: {ex}"
				};
				
				_logger.Error($"Could not get Edit threshold page for partner '{resourceName}'.Exception: {ex}");
				
				// Prepare Template
				return await GenerateTemplateApiCollection("Shared/General/Execute", error);
			}
		}
		#endregion                                   GET EDIT SalesOrders

		#region POST Save
		/// <summary>
		/// Application, category and resource names come from the posted body, not from the query
		/// string. Both categories reach the same saver, and the category name decides which
		/// threshold is stored.
		/// </summary>
		[Route("api/save")]
		[HttpPost]
		public VALRITO.Models.Generic.Api.Collection_Json.ApiCollection Save([FromBody] ActionPostRequest postRequest)
		{
			string resourceName = "";
			string categoryName;
			string applicationName;


			RequestParametersFromBody(postRequest, out resourceName, out categoryName, out applicationName);

			if (VALRITO.Libraries.Common.Generic.Strings.Compare(categoryName, CategoryTypes.NEWSALESORDERS.Name))
			{
				return SavePartnerThresholdConfiguration(postRequest, resourceName, applicationName, categoryName);
			}

			if (VALRITO.Libraries.Common.Generic.Strings.Compare(categoryName, CategoryTypes.SLASALESORDERS.Name))
			{
				return SavePartnerThresholdConfiguration(postRequest, resourceName, applicationName, categoryName);
			}

			throw new NotImplementedException(categoryName + " is not implemented yet.");	
		}

		/// <summary>
		/// Checks that Data is present and deserializes it into an EditViewModel. It then updates
		/// the matched configuration in memory and finally persists the settings. The persisting
		/// call sits outside the try block, so its failures are not turned into the 500 response
		/// here.
		/// </summary>
		private VALRITO.Models.Generic.Api.Collection_Json.ApiCollection SavePartnerThresholdConfiguration(ActionPostRequest postRequest, string resourceName, string applicationName, string categoryName)
		{
			// Built up front and handed to the settings save as the message returned on success.
			VALRITO.Models.Generic.Api.Collection_Json.Error savedMessage = new()
			{
				Title = "Success",
				Message = "Partner specific threshold configuration saved Successfully"
			};

			try
			{
				// Check if data object is null
				var jsonData = postRequest.Data;
				if (string.IsNullOrEmpty(jsonData))
				{
					_logger.Error("Data threshold object from the Edit view is null. Partner: " + resourceName + ", Application: " + applicationName);

					return Response_BadRequest("400", "Bad Request", "Threshold object is null");
				}

				// Convert the data into EditView model
				var editView = JsonConvert.DeserializeObject<EditViewModel>(jsonData, new JsonSerializerSettings() { DateParseHandling = DateParseHandling.None });
				// A body of literal "null" deserializes to null without throwing, while malformed
				// JSON throws and ends in the 500 response.
				if (editView == null)
				{
					_logger.Error("Could not convert the data into EditView model. data: " + jsonData);

					return Response_BadRequest("400", "Bad Request", "Could not convert the data into EditView model.");
				}

				// Get the configuration that contains execution & type attributes, by matching the application from the view and configurations name in order to save the partner specific threshold.
				var config = ActionsHelper.GetMatchingDeposcoConfiguration(_settingsService, applicationName);

				if (config == null)
				{
					_logger.Error("Could not find Deposco configuration that matches the provided application name " + applicationName + " from the setting serivce.");
					return Response_BadRequest("404", "Not Found", "Could not find Deposco configuration that matches the provided application name " + applicationName + ".");
				}

				var categoryId = ActionsHelper.GetCategoryIdFromCategoryname(categoryName);
				// The tenant code comes from the matched configuration, together with the partner
				// name and the category id derived from the name.
				config.AddOrUpdateSpecificSalesOrders(editView, config.TenantCode, resourceName, categoryId);
				_logger.Debug($"Add/Update partner specific threshold configuration for {resourceName} to the {config.Name} configuration.");

			}
			catch (Exception ex)
			{
				var message = $"Could not Save threshold configuration for '{resourceName}'. Exception: {ex}";
				_logger.Error(message);

				// The client gets only ex.Message, while the log holds the full exception.
				return Response_InternalServerError("500", "Exception", ex.Message);
			}

			// Saves the current configuration to the settings
			return SaveConfigurationToSettings(savedMessage, false);
		}

		#endregion

		#region Private Methods
		/// <summary>
		/// Takes the threshold interface, so any threshold implementation can fill the view. It
		/// copies both spans and the isNew flag.
		/// </summary>
		private static void SetEditViewModel(EditViewModel editViewModel, ITimeSpanThreshold threshold, bool isNew)
		{
			editViewModel.WarningTimeSpan = threshold.WarningTimeSpan;
			editViewModel.ErrorTimeSpan = threshold.ErrorTimeSpan;
			editViewModel.IsNew = isNew;
		}
		#endregion
		#endregion Methods
	}
}
