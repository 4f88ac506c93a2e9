using System.Threading.Tasks;

namespace Gallerel.Agent.Core.Services
{
    public interface IViewRenderService
    {
        /// <summary>
        /// Renders the view ~/Views/{viewName}.cshtml with the model, without a layout.
        /// </summary>
        Task<string> RenderToStringAsync(string viewName, object model);
    }
}
