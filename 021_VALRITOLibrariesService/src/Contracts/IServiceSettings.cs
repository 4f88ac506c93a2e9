using VALRITO.Libraries.Service.Core;
using System;

namespace VALRITO.Libraries.Service.Contracts
{
    /// <summary>
    /// Interface IServiceSettings
    /// </summary>
    public interface IServiceSettings
    {
        /// <summary>
        /// Gets or sets the name of the service.
        /// </summary>
        /// <value>The name of the service.</value>
        string ServiceName { get; set; }

        /// <summary>
        /// Gets or sets the environment. Typically 'Test' or 'Prod'.
        /// </summary>
        /// <value>The environment.</value>
        string Environment { get; set; }

        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        /// <value>The connection string.</value>
        string ConnectionString { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [enable debug output].
        /// </summary>
        /// <value><c>true</c> if [enable debug output]; otherwise, <c>false</c>.</value>
        bool EnableDebugOutput { get; set; }

        /// <summary>
        /// Gets or sets the default cache time in seconds. Used when invalidating an element. If an element is invalidated, we wait x seconds before get new data in cache.
        /// </summary>
        /// <value>The default cache time.</value>
        double DefaultCacheTime { get; set; }
    }
}
