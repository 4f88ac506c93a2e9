using System;
using System.Collections.Generic;
using System.Reflection;
using Gallerel.Service.LoggingService.Models;
using LazyCache;
using VALRITO.Libraries.Common.Cache;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log.MessageProcessing;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Utils.Helpers;
using Xunit;
using ConfigService = VALRITO.Libraries.Model.Config.Service;

namespace Backend.Tests.Logging
{
    public class RepositoryBindingTests
    {
        /// <summary>
        /// The parameters and the service lookups are answered from the managers' cache of a
        /// connection string of its own. Its database is a loopback port nobody listens on, so only
        /// a call that gets past the cache fails: here the insert of the missing service, when Create is allowed.
        /// </summary>
        [Fact]
        public void ServiceNamedInContextIsCreatedOnlyWhenMissingAndCreateIsAllowed()
        {
            var port = SqlServerStandIn.FreePort();

            var connectionString = $"Data Source=127.0.0.1,{port};Initial Catalog=Binding{Guid.NewGuid():N};User ID=t;Password=t;Connect Timeout=2";
            IAppCache cache = new CachingService(CacheManager.Instance.GetCache(connectionString));
            cache.Add("SystemParameterKeys_GetByKey_" + SystemParameterKeys.AllowRepositoryAutomapping, new SystemParameter { Value = "true" });
            cache.Add("Service_Name_Orders", new ConfigService { ServiceId = 4, Name = "Orders" });
            cache.GetOrAdd("Service_Name_Invoices", () => (ConfigService)null);

            IServiceSettings settings = new ExtendedServiceSettings { ServiceName = "BindingTest", ConnectionString = connectionString };
            var type = typeof(ExtendedServiceSettings).Assembly.GetType("Gallerel.Service.LoggingService.Helpers.RepositoryBindingHelper");
            var helper = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)[0].Invoke(new object[] { settings, "test" });
            Assert.True((bool)type.GetProperty("AllowRepositoryBinding").GetValue(helper));

            Exception Bind(string service, bool create)
            {
                var key = "RepositoryParameterManager_" + RepositoryParameterKeys.AutomappingOperationsOnServices;
                cache.Remove(key);
                cache.Add(key, new RepositoryParameter { Value = "{\"Create\":" + (create ? "true" : "false") + ",\"Update\":false}" });
                var args = new object[] { new LogAuditHelper("test", "test"), new Dictionary<string, object> { ["Service"] = service }, new EventToProcess { EndPointId = 3 }, 5 };
                try
                {
                    type.GetMethod("RepositoryBinding").Invoke(helper, args);
                    return null;
                }
                catch (TargetInvocationException ex)
                {
                    return ex.InnerException;
                }
            }

            Assert.Null(Bind("Orders", true));
            Assert.Null(Bind("Invoices", false));

            var insert = Bind("Invoices", true);
            Assert.NotNull(insert);
            Assert.Contains("Services.Insert", insert.StackTrace);
        }
    }
}
