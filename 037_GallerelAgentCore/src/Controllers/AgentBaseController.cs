using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Gallerel.Agent.Core.Models;
using Gallerel.Agent.Core.Services;
using Gallerel.Libraries.Contracts.MonitoringAgent.Pull;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using VALRITO.Models.Generic.Api.Collection_Json;

namespace Gallerel.Agent.Core.Controllers
{
    /// <summary>
    /// Base of an agent's API controllers: its settings and view rendering, Collection+JSON
    /// answers with their HTTP status, and the agent's identity in the Source answer.
    /// </summary>
    public abstract class AgentBaseController<T> : ControllerBase
    {
        #region Fields
        protected readonly ISettingsService<T> _settingsService;
        protected readonly IViewRenderService _viewRenderService;
        protected readonly IHttpContextAccessor _httpContextAccessor;

        private readonly string _machine;
        private readonly string _environment;
        private readonly string _agentType;
        private readonly Type _versionSourceType;
        #endregion

        #region Constructor(s)
        protected AgentBaseController(ISettingsService<T> settingsService, IViewRenderService viewRenderService,
            string machine, string environment, string agentType, Type versionSourceType)
            : this(settingsService, viewRenderService, null, machine, environment, agentType, versionSourceType)
        {
        }

        /// <param name="versionSourceType">A type of the agent's own assembly; its version is the agent's version.</param>
        protected AgentBaseController(ISettingsService<T> settingsService, IViewRenderService viewRenderService,
            IHttpContextAccessor httpContextAccessor, string machine, string environment, string agentType, Type versionSourceType)
        {
            _settingsService = settingsService;
            _viewRenderService = viewRenderService;
            _httpContextAccessor = httpContextAccessor;
            _machine = machine;
            _environment = environment;
            _agentType = agentType;
            _versionSourceType = versionSourceType;
        }
        #endregion

        #region Responses
        protected ApiCollection Response_BadRequest(string code, string title, string message, List<Error> errors = null)
        {
            return ResponseError(HttpStatusCode.BadRequest, code, title, message, errors);
        }

        protected ApiCollection Response_InternalServerError(string code, string title, string message, List<Error> errors = null)
        {
            return ResponseError(HttpStatusCode.InternalServerError, code, title, message, errors);
        }

        /// <summary>
        /// Sets the HTTP status and returns the error on the collection, each of errors as an item.
        /// </summary>
        private ApiCollection ResponseError(HttpStatusCode statusCode, string code, string title, string message, List<Error> errors)
        {
            Response.StatusCode = (int)statusCode;

            var collection = new Collection
            {
                Error = new Error { Code = code, Title = title, Message = message },
                Items = new List<Item>()
            };
            errors?.ForEach(error => collection.Items.Add(new Item { Data = error }));

            return new ApiCollection { Collection = collection };
        }

        /// <summary>
        /// Saves the current settings (changed in place by the caller) and answers with the message
        /// as the single item. notify tells whether the change is announced to the settings'
        /// listeners.
        /// </summary>
        protected ApiCollection SaveConfigurationToSettings(Error message, bool notify)
        {
            _settingsService.WriteTo(_settingsService.CurrentValue, notify);

            return new ApiCollection
            {
                Collection = new Collection { Version = "1.0.0", Items = new List<Item> { new Item { Data = message } } }
            };
        }

        /// <summary>
        /// Returns the model both as item data and as the rendered view HTML in the template.
        /// </summary>
        protected async Task<ApiCollection> GenerateTemplateApiCollection(string template, object model)
        {
            var collection = new Collection
            {
                Version = "1.0.0",
                Items = new List<Item> { new Item { Data = model } },
                Template = new Template { data = new List<object> { await _viewRenderService.RenderToStringAsync(template, model) } }
            };

            return new ApiCollection { Collection = collection };
        }

        /// <summary>
        /// Fills in who answers: the agent's version, machine, environment and type.
        /// </summary>
        protected Source Source_Ok(Source source)
        {
            source.Version = _versionSourceType.Assembly.GetName().Version?.ToString();
            source.Server = _machine;
            source.Environment = _environment;
            source.AgentType = _agentType;

            return source;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Reads the URL-encoded resource, category and application names of a posted action.
        /// </summary>
        protected static void RequestParametersFromBody(ActionPostRequest postRequest, out string resourceName, out string categoryName, out string applicationName)
        {
            resourceName = WebUtility.UrlDecode(postRequest.ResourceName ?? "");
            categoryName = WebUtility.UrlDecode(postRequest.CategoryName ?? "");
            applicationName = WebUtility.UrlDecode(postRequest.ApplicationName ?? "");
        }
        #endregion
    }
}
