/*
 * Details of a Windows service: its names, description, executable path, account, delayed-start
 * flag, optional startup type and status. It also holds two lists, one for the services that
 * depend on it and one for the services it depends on. Both lists stay null until assigned.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Models.Generic.Windows.Services
{
    public class WindowsServiceDetails
    {
        public string ServiceName { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string PathToExecutable { get; set; }

        public string AccountName { get; set; }

        public bool DelayedAutoStart { get; set; }

        public WindowsServiceStartupType? StartupType { get; set; }

        public WindowsServiceStatus? Status { get; set; }

        public List<WindowsServiceDependency> DependentServices { get; set; }

        public List<WindowsServiceDependency> ServicesDependedOn { get; set; }
    }
}
