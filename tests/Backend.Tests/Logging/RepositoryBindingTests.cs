using System;
using System.Collections.Generic;
using System.Reflection;
using Gallerel.Service.LoggingService.Models;
using VALRITO.Libraries.Model.Log.MessageProcessing;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Utils.Helpers;
using Xunit;

namespace Backend.Tests.Logging
{
    public class RepositoryBindingTests : IClassFixture<SqlServerStandIn>
    {
        private readonly SqlServerStandIn _sqlServer;

        public RepositoryBindingTests(SqlServerStandIn sqlServer)
        {
            _sqlServer = sqlServer;
        }

        /// <summary>
        /// The stand-in's data file allows Create on services and contracts, not on systems and
        /// integrations, and Update on contracts; it holds contract 5 "Orders Contract" (transport
        /// contract 7, end point 2, message type 2) and no system, integration or service.
        /// </summary>
        [Fact]
        public void ItemsNamedInContextAreCreatedAndBoundAsTheirAutomappingParametersAllow()
        {
            IServiceSettings settings = new ExtendedServiceSettings { ServiceName = "BindingTest", ConnectionString = _sqlServer.ConnectionString + ";Application Name=" + Guid.NewGuid() };
            var type = typeof(ExtendedServiceSettings).Assembly.GetType("Gallerel.Service.LoggingService.Helpers.RepositoryBindingHelper");
            var helper = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)[0].Invoke(new object[] { settings, "test" });

            // An event of end point 1 and message type 3.
            void Bind(Dictionary<string, object> context) => type.GetMethod("RepositoryBinding").Invoke(helper,
                new object[] { new LogAuditHelper("test", "test") { CorrelationId = Guid.NewGuid() }, context, new EventToProcess { EndPointId = 1 }, 3 });

            Bind(new Dictionary<string, object> { ["System"] = "Warehouse", ["Integration"] = "Order Flow", ["Service"] = "Invoices", ["Contract"] = "Invoice Contract" });
            var calls = _sqlServer.Output;
            Assert.DoesNotContain("cnfg_Systems_Insert", calls);
            Assert.DoesNotContain("cnfg_Integrations_Insert", calls);
            Assert.Contains("cnfg_Services_Insert @name='Invoices'", calls);
            // The new contract's transport contract (9) is inserted with the event's end point and message type.
            Assert.Contains("cnfg_TransportContracts_Insert @name='Invoice Contract'", calls);
            Assert.Contains("cnfg_EndPointsInTransportContracts_Insert @endPointId=1 @transportContractId=9", calls);
            Assert.Contains("cnfg_MessageTypesInTransportContracts_Insert @messageTypeId=3 @transportContractId=9", calls);
            Assert.Matches("cnfg_Contracts_Insert @name='Invoice Contract' .*@serviceId=8 .*@transportContractId=9", calls);

            Bind(new Dictionary<string, object> { ["Contract"] = "Orders Contract" });
            calls = _sqlServer.Output;
            Assert.Contains("cnfg_TransportContracts_Update @name='Orders Contract'", calls);
            Assert.Contains("cnfg_EndPointsInTransportContracts_Insert @endPointId=1 @transportContractId=7", calls);
            Assert.Contains("cnfg_MessageTypesInTransportContracts_Insert @messageTypeId=3 @transportContractId=7", calls);
        }
    }
}
