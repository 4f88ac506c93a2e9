/*
 * Renders a Razor view outside any real request. A blank HttpContext backed by the application's
 * services and an empty ActionContext stand in for the request. The view is located by path, and
 * its output is written into a StringWriter that becomes the result.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;

namespace Gallerel.Agent.Core.Services
{
    /// <summary>
    /// Renders Razor views to strings, so their HTML can travel in an API answer.
    /// </summary>
    public class ViewRenderService : IViewRenderService
    {
        private readonly IRazorViewEngine _viewEngine;
        private readonly ITempDataProvider _tempDataProvider;
        private readonly IServiceProvider _serviceProvider;

        public ViewRenderService(IRazorViewEngine viewEngine, ITempDataProvider tempDataProvider, IServiceProvider serviceProvider)
        {
            _viewEngine = viewEngine;
            _tempDataProvider = tempDataProvider;
            _serviceProvider = serviceProvider;
        }

        public async Task<string> RenderToStringAsync(string viewName, object model)
        {
            var httpContext = new DefaultHttpContext { RequestServices = _serviceProvider };
            var actionContext = new ActionContext(httpContext, new RouteData(), new ActionDescriptor());

            // Looked up by path only: viewName "Reports/Daily" gives ~/Views/Reports/Daily.cshtml.
            // With isMainPage false, no _ViewStart files are applied.
            var viewResult = _viewEngine.GetView(null, $"~/Views/{viewName}.cshtml", false);
            if (!viewResult.Success)
            {
                // A missing view throws here instead of rendering an empty string.
                throw new InvalidOperationException($"The view '{viewName}' was not found.");
            }

            using var writer = new StringWriter();
            // The model is set without metadata and model state starts empty, so a view that reads
            // validation state sees none.
            var viewData = new ViewDataDictionary(new EmptyModelMetadataProvider(), new ModelStateDictionary()) { Model = model };
            var viewContext = new ViewContext(actionContext, viewResult.View, viewData,
                new TempDataDictionary(httpContext, _tempDataProvider), writer, new HtmlHelperOptions());

            await viewResult.View.RenderAsync(viewContext);

            return writer.ToString();
        }
    }
}
