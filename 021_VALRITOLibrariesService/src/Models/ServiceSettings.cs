/*
 * Plain settable implementation of IServiceSettings that holds connection, naming, caching and
 * debug options, with no validation or defaults of its own.
 */
using VALRITO.Libraries.Service.Contracts;

namespace VALRITO.Libraries.Service.Models
{
    public class ServiceSettings : IServiceSettings
    {
        public string Environment { get; set; }
        public string ConnectionString { get; set; }
        public bool EnableDebugOutput { get; set; }
        public double DefaultCacheTime { get; set; }
        public string ServiceName { get; set; }
        public string Customer { get; set; }
    }
}
