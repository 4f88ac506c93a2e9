/*
 * Groups the current user with customer name, environment and environment color as one settings
 * object.
 */
using VALRITO.Libraries.Model.Config;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Model.Api.v1_0
{
    public class Settings
    {
        public User CurrentUser { get; set; }

        public string CustomerName { get; set; }

        public string Environment { get; set; }

        public string EnvironmentColor { get; set; }
    }
}
