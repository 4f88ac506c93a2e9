/*
 * Checks that an event logged with the Unparsed Interchange type takes the message type named by
 * its body instead. EventProcessingHelper reads the root element of the first stored body and
 * looks up its namespace#name key in the message type dictionary it was given. The resolved id is
 * returned and also written back into the event passed by ref, together with the flag that the
 * body looks like XML.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Text;
using DtaSpy;
using Gallerel.Service.LoggingService.BizTalk.Helpers;
using Gallerel.Service.LoggingService.Helpers;
using Gallerel.Service.LoggingService.Models;
using LazyCache;
using VALRITO.Libraries.Common.Cache;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log.MessageProcessing;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Utils.Helpers;
using Xunit;

namespace Backend.Tests.Logging
{
    public class BizTalkMessageTypeTests
    {
        [Fact]
        public void BizTalkInterchangeTakesTheMessageTypeItsBodyNames()
        {
            // A configuration database of this test's own, whose cache already knows agent 7 as a BizTalk
            // log agent (else cnfg_LogAgents_SelectByValueId answers it); both names' types exist.
            const string connectionString = "Data Source=127.0.0.1;Initial Catalog=BizTalkMessageTypeTest;User ID=t;Password=t";
            new CachingService(CacheManager.Instance.GetCache(connectionString)).Add("LogAgentManager_IsLogAgentBizTalkLogAgent_7", true);
            // Names map to message type ids. urn:orders#Order is the namespace and local name of
            // the body's root element, joined by #.
            var messageTypes = new ConcurrentDictionary<string, int> { ["Unparsed Interchange"] = 1, ["urn:orders#Order"] = 42 };
            IServiceSettings settings = new ExtendedServiceSettings { ServiceName = "LoggingTest", ConnectionString = connectionString };
            var helper = new EventProcessingHelper(ref settings, "test", false, 10, new ConcurrentDictionary<int, IList<SearchField>>(),
                new ConcurrentDictionary<KeyValuePair<int, int>, LogPoint>(), messageTypes, new MessageProcessingBizTalkHelper(ref settings, "test"));

            var body = new MemoryStream();
            // The body is written through BizTalkMessagePartStream so it is stored in the part
            // format the helper reads. The using block ends writing before the bytes are taken.
            using (var part = new BizTalkMessagePartStream(body, StreamMode.Write))
            {
                var xml = Encoding.UTF8.GetBytes("<Order xmlns=\"urn:orders\"><Id>1</Id></Order>");
                part.Write(xml, 0, xml.Length);
            }
            var eventToProcess = new EventToProcess
            {
                LogAgentValueId = 7,
                OriginalMessageTypeName = "Unparsed Interchange",
                BodiesToProcess = new List<BodyToProcess> { new BodyToProcess { Body = new SqlBinary(body.ToArray()) } }
            };

            Assert.Equal(42, helper.CreateMessageTypeIfNotExists(new LogAuditHelper("test", "test"), null, ref eventToProcess));
            Assert.Equal(42, eventToProcess.MessageTypeId);
            Assert.True(eventToProcess.IsProbablyXML);
        }
    }
}
