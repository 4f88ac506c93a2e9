/*
 * Builds sample request and response objects for the Swagger documentation of the log API, one
 * provider class per documented case, each returning a fresh object from GetExamples. The receipt
 * providers cover success, a validation error and a server error. The list providers wrap those
 * single receipts, so changing a single example also changes its list version. The three small
 * classes at the end pair an enum's integer value with its name.
 */
namespace Gallerel.LogApiHost.ApiControllers
{
    using Swagger.Net.Examples;

    using VALRITO.Libraries.Contracts.LogRestApi;
    using Newtonsoft.Json;
    using VALRITO.Libraries.Models.Generic.Api.Collection_Json;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Excluded from coverage because these classes only feed documentation and hold no logic worth
    /// testing.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class LogReceiptExampleOK : IExamplesProvider
    {
        public object GetExamples()
        {
            // A new EventId on each call, so no two generated samples share an identifier.
            return new LogReceipt
            {
                EventId = Guid.NewGuid(),
                Status = LogReceiptStatus.OK,
                ErrorMessage = null
            };
        }
    }

    [ExcludeFromCodeCoverage]
    internal class LogReceiptExampleError400 : IExamplesProvider
    {
        public object GetExamples()
        {
            // The validation errors are built as objects first, then serialized below, so the
            // sample shows a JSON array stored inside the string field ErrorMessage.
            var errors = new List<Error>
            {
                new Error()
                {
                    Title = "LogDateTime",
                     Message = "The LogDateTime field is required, and the value provided must be between 1990-01-01 00:00:00Z and 9999-12-12 23:59:59Z"
                }
            };

            // EventId is not set here and stays at its default.
            return new LogReceipt
            {
                Status = LogReceiptStatus.Error,
                ErrorMessage = JsonConvert.SerializeObject(errors)
            };
        }
    }

    [ExcludeFromCodeCoverage]
    internal class LogReceiptExampleError500 : IExamplesProvider
    {
        public object GetExamples()
        {
            // Unlike the 400 example, ErrorMessage here is plain text rather than serialized JSON.
            return new LogReceipt
            {
                Status = LogReceiptStatus.Error,
                ErrorMessage = "Log of Event failed. The Log Event is not formated as a valid JSON, [Error message]"
            };
        }
    }

    [ExcludeFromCodeCoverage]
    internal class LogReceiptsExampleOK : IExamplesProvider
    {
        public object GetExamples()
        {
            // Reuses the single-receipt provider; the cast is needed because GetExamples returns
            // object, and the list holds exactly one receipt.
            return new List<LogReceipt>
            {
                (LogReceipt)new LogReceiptExampleOK().GetExamples()
            };
        }
    }

    [ExcludeFromCodeCoverage]
    internal class LogReceiptsExampleError400 : IExamplesProvider
    {
        public object GetExamples()
        {
            // Same pattern as the success list, wrapping the 400 receipt.
            return new List<LogReceipt>
            {
                (LogReceipt)new LogReceiptExampleError400().GetExamples()
            };
        }
    }

    [ExcludeFromCodeCoverage]
    internal class LogReceiptsExampleError500 : IExamplesProvider
    {
        public object GetExamples()
        {
            // Same pattern again, wrapping the 500 receipt.
            return new List<LogReceipt>
            {
                (LogReceipt)new LogReceiptExampleError500().GetExamples()
            };
        }
    }

    [ExcludeFromCodeCoverage]
    internal class LogEventExample : IExamplesProvider
    {
        public object GetExamples()
        {
            // LogDateTime is read when GetExamples runs, so the sample timestamp is always the
            // current UTC time. Body is the UTF-8 bytes of an anonymous object serialized to JSON,
            // giving {"CustomerId":"123","CustomerName":"John Doe"}.
            var logEvent = new LogEvent
            {
                LogAgentValueId = 42,
                EndPointName = "INT101: Receive Hello World Log Events",
                EndPointUri = @"C:\temp\in",
                EndPointDirection = LogEventEndPointDirection.Incoming,
                EndPointTypeId = LogEventEndPointType.AzureFunction,
                OriginalMessageTypeName = "Hello.World.File/1.0",
                LogDateTime = DateTime.UtcNow, // Important to use UTC
                EventDirection = LogEventEventDirection.Received,
                ProcessingUser = @"DOMAIN\user",
                SequenceNo = 000000,
                EventNumber = 000000,
                LogText = "File OK", // Optional
                ApplicationInterchangeId = "", // Optional, Example: Singular \ComplexItemID2420010.1
                LocalInterchangeId = Guid.Empty, //  Optional
                LogStatus = 0, // Optional
                ProcessName = "My Process", // Optional outside BizTalk
                ProcessingMachineName = "localhost", // Important
                ProcessingModuleName = "INT101-HelloWorld-Application", // Important
                ProcessingModuleType = "FilePickup", // Optional
                ServiceInstanceActivityId = Guid.Empty, // Optional
                ProcessingTime = 80, // Optional, but is used to calculate processing time between EventNumber, Milliseconds
                Body = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { CustomerId = "123", CustomerName = "John Doe" })),
                Context = new Dictionary<string, string>
                {
                    {"CorrelationId", "064205E2-F7CF-43A6-B514-4B55536C2B67"},
                    {DefaultContextProperties.Filename, "HelloWorld.json"},
                }
            };

            return logEvent;
        }
    }


    /// <summary>
    /// Holds an endpoint type's integer value next to its enum name.
    /// </summary>
    public class LogEventEndPointTypeEnumName
    {
        public int EndPointTypeId { get; set; }
        public string EnumName { get; set; }
    }

    /// <summary>
    /// Same shape as the class above, for endpoint direction values.
    /// </summary>
    public class LogEventEndPointDirectionEnumName
    {
        public int EndPointDirection { get; set; }
        public string EnumName { get; set; }
    }

    public class LogEventEventDirectionEnumName
    {
        /// <summary>
        /// Nullable, unlike the other two value properties, so an event direction can be absent.
        /// </summary>
        public int? EventDirection { get; set; }
        public string EnumName { get; set; }
    }

}
