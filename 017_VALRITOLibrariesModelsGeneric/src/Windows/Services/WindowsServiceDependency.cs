/*
 * A service this service is linked to: its name, display name and optional status. It can hold its
 * own dependencies, so the structure forms a tree of any depth.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Models.Generic.Windows.Services
{
    public class WindowsServiceDependency
    {
        public string ServiceName { get; set; }
        public string DisplayName { get; set; }
        public WindowsServiceStatus? Status { get; set; }
        public List<WindowsServiceDependency> WindowsServiceDependencies { get; set; }
    }
}
