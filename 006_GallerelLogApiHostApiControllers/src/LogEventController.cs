using VALRITO.Libraries.Common.Cache;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Contracts.LogRestApi;
using VALRITO.Libraries.Models.Generic.Api.Collection_Json;
using LazyCache;
using Gallerel.LogApi;
using Swagger.Net.Annotations;
using Swagger.Net.Examples;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;

namespace Gallerel.LogApiHost.ApiControllers
{
    /// <summary>
    /// Log Event Controller
    /// </summary>
    [RoutePrefix("api/LogEvent")]
    public class LogEventController : BaseApiController
    {
        private readonly string _databaseConnectionString = ConfigurationManager.ConnectionStrings["GallerelConfigDatabase"].ConnectionString;

        /// <summary>
        /// _cache Controller object
        /// </summary>
        private readonly IAppCache _cache;

        private readonly LogApiServiceApi _service;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogEventController"/> class.
        /// </summary>
        public LogEventController()
        {
            // Get cache container
            var container = CacheManager.Instance.GetCache(_databaseConnectionString);

            // The cache container is looked up by the configuration database connection string, so
            // controllers configured with the same string share one container.
            _cache = new CachingService(container);

            // The service is cached under its type name for five minutes, so every controller
            // instance created within that window reuses the same LogApiServiceApi instead of
            // building a new one per request.
            this._service = _cache.GetOrAdd<LogApiServiceApi>(nameof(LogApiServiceApi), () => new LogApiServiceApi(), TimeSpan.FromMinutes(5));
        }

        /// <summary>
        /// Main Api endpoint for LogApi ('/api/LogEvent/', [HttpPost]). Takes in a Log Event in the form of a Gallerel Log Event Schema.
        /// </summary>
        /// <param name="logEvent">A valid Gallerel Log Event</param>
        /// <returns>LogReceipt</returns>
        [HttpPost]
        [ActionName("LogEvent")]
        [SwaggerRequestExample(typeof(LogEvent), typeof(LogEventExample))]
        [SwaggerResponse(HttpStatusCode.OK, Description = "Status = OK", Type = typeof(LogReceipt))]
        [SwaggerResponseExample(HttpStatusCode.OK, typeof(LogReceiptExampleOK))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Status = Error, bad formated JSON or any other problem, i.e. a problem to reach the database.", Type = typeof(LogReceipt))]
        [SwaggerResponseExample(HttpStatusCode.InternalServerError, typeof(LogReceiptExampleError500))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "Status = Error, if any of the required fields in the Log Event are missing or invalid", Type = typeof(LogReceipt))]
        [SwaggerResponseExample(HttpStatusCode.BadRequest, typeof(LogReceiptExampleError400))]
        [Route("")]
        public HttpResponseMessage LogEvent([FromBody] LogEvent logEvent)
        {
            return this.LogEventInternalSingle(logEvent);
        }

        /// <summary>
        /// Main Api endpoint for LogApi ('/api/LogEvent/Batch', [HttpPost]). Takes in Log Events in the form of Gallerel Log Event Schemas (List based on Collection+JSON schema).
        /// </summary>
        /// <param name="logEvents">A list of Gallerel Log Events</param>
        /// <returns>LogReceipt</returns>
        [HttpPost]
        [ActionName("Batch")]
        [SwaggerRequestExample(typeof(LogEvent), typeof(LogEventExample))]
        [SwaggerResponse(HttpStatusCode.OK, Description = "Status = OK", Type = typeof(List<LogReceipt>))]
        [SwaggerResponseExample(HttpStatusCode.OK, typeof(LogReceiptsExampleOK))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Status = Error, bad formated JSON or any other problem, i.e. a problem to reach the database.", Type = typeof(List<LogReceipt>))]
        [SwaggerResponseExample(HttpStatusCode.InternalServerError, typeof(LogReceiptsExampleError500))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "Status = Error, if any of the required fields in the Log Event are missing or invalid", Type = typeof(List<LogReceipt>))]
        [SwaggerResponseExample(HttpStatusCode.BadRequest, typeof(LogReceiptsExampleError400))]
        [Route("Batch")]
        public HttpResponseMessage LogEvents([FromBody] List<LogEvent> logEvents)
        {
            // The batch body is a JSON list of events. Each event gets its own receipt in the
            // response.
            return this.LogEventInternalMulti(logEvents);
        }

        /// <summary>
        /// Used by V5 and earlier.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [Obsolete]
        [HttpPost]
        [ActionName("LogEventOld")]
        [Route("LogEvent")]
        [SwaggerResponse(HttpStatusCode.OK, Description = "Status = OK<br/><strong>LocalInterchangeId</strong> must be of type GUID or null<br/><strong>ServiceInstanceActivityId</strong> must be of type GUID or null<br/><strong>Body</strong> must be null or a base64 encoded string", Type = typeof(LogReceipt))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Status = Error", Type = typeof(LogReceipt))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "If required data is missing", Type = typeof(LogReceipt))]
        public HttpResponseMessage LogEventOld([FromBody] LogEvent data)
        {
            // Kept for older clients at the path api/LogEvent/LogEvent. It behaves the same as the
            // main single-event route.
            return this.LogEventInternalSingle(data);
        }

        /// <summary>
        /// Takes a Gallerel Log Event in the form of a Gallerel Log Object.
        /// <strong>Note!</strong> Makes a Schema validation, not an actual logging of an event.
        /// </summary>
        /// <param name="data"></param>
        /// <returns>HTTP Status 200 if validation was OK</returns>
        [HttpPost]
        [ActionName("Validate")]
        [SwaggerResponse(HttpStatusCode.OK, Description = "Status = OK<br/><strong>LocalInterchangeId</strong> must be of type GUID or null<br/><strong>ServiceInstanceActivityId</strong> must be of type GUID or null<br/><strong>Body</strong> must be null or a base64 encoded string", Type = typeof(LogReceipt))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Status = Error", Type = typeof(LogReceipt))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "If the required data is missing or invalid", Type = typeof(LogReceipt))]
        [Route("Validate")]
        public HttpResponseMessage Validate([FromBody] LogEvent data)
        {
            return this.LogEventInternalValidateSingle(data);
        }

        /// <summary>
        /// Takes a list of Gallerel Log Event in the form of Gallerel Log Objects.
        /// <strong>Note!</strong> Makes a Schema validation, not an actual logging of an event.
        /// </summary>
        /// <param name="data"></param>
        /// <returns>List of LogReceipt objects (JSON)</returns>
        [HttpPost]
        [ActionName("Validate")]
        [SwaggerResponse(HttpStatusCode.OK, Description = "Status = OK<br/><strong>LocalInterchangeId</strong> must be of type GUID or null<br/><strong>ServiceInstanceActivityId</strong> must be of type GUID or null<br/><strong>Body</strong> must be null or a base64 encoded string", Type = typeof(List<LogReceipt>))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Status = Error", Type = typeof(List<LogReceipt>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "If the required data is missing or invalid", Type = typeof(List<LogReceipt>))]
        [Route("Batch/Validate")]
        public HttpResponseMessage Validate([FromBody] List<LogEvent> data)
        {
            return this.LogEventInternalValidateMulti(data);
        }

        /// <summary>
        /// Try to deserialize the body of the request and returns specific error message.
        /// </summary>
        /// <param name="logEvents"></param>
        private void GetWhyFailed(List<LogEvent> logEvents)
        {
            // A present but empty list is reported directly. Only a null list, meaning binding
            // failed, goes on to inspect the raw body.
            if (logEvents != null && logEvents.Count == 0)
            {
                log.Warn("Log of Event failed, list of log events is empty. Please attach a populated list of Gallerel Log Events.");
                throw new Exception("Log of Event failed, list of log events is empty. Please attach a populated list of Gallerel Log Events.");
            }

            // Get the body, so we can convert it to a string we can parse, in order to get better error messages.
            StreamReader body = new StreamReader(Request.Content.ReadAsStreamAsync().GetAwaiter().GetResult(), Encoding.UTF8);
            // The body was already consumed when the parameter was bound. Rewinding lets it be
            // read again as text to explain why binding produced no events.
            body.BaseStream.Position = 0;
            var bodyAsString = body.ReadToEnd();

            // Find the error message why DeserializeObject could not deserialize the request.
            // First validate if the request is an IEnumerable.
            if (string.IsNullOrWhiteSpace(bodyAsString))
            {
                // A blank body gets its own message rather than a JSON parse error.
                throw new Exceptions.LogEventJsonException("Nothing to do, please attach a populated Gallerel JSON Log Event");
            }

            try
            {
                // First validate if the request is an IEnumerable.
                Jsons.TryDeserializeObject<List<LogEvent>>(bodyAsString, "body", out string logEventAsString, out List<Error> logEventAsErrors);
                // A non-null string from TryDeserializeObject is treated here as a failed parse of
                // the body as a list.
                if (logEventAsString != null)
                {
                    // Second check if it could be an event (and not an IEnumerable) element that failed.

                    Jsons.TryDeserializeObject<LogEvent>(bodyAsString, "body", out string logEventAsString2, out List<Error> logEventAsErrors2);
                    if (logEventAsString2 != null)
                    {
                        log.Warn("Log of Event failed, parameter body is not a valid JSON: " + logEventAsErrors.Select(e => e.Message).Aggregate((c, n) => c + "\r\n" + n) + " \r\nIncoming body:" + Convert.ToBase64String(Encoding.UTF8.GetBytes(bodyAsString)));
                    }

                    log.Warn("Log of Event failed, Log Event was not formatted as a valid JSON, " + logEventAsString);
                    // Always throws when the body is not a valid list. The message carries the
                    // parse errors and the base64 body, and it is returned to the client in the
                    // receipt.
                    throw new Exceptions.LogEventJsonException("Log Event was not formatted as a valid JSON, " + logEventAsString + ", Log of Event failed, parameter body is not a valid JSON: " + logEventAsErrors.Select(e => e.Message).Aggregate((c, n) => c + "\r\n" + n) + " \r\nIncoming body:" + Convert.ToBase64String(Encoding.UTF8.GetBytes(bodyAsString)));
                }
            }
            catch (Exceptions.LogEventJsonException ejme)
            {
                // Rethrown so the general catch below does not wrap the already descriptive
                // exception a second time.
                throw ejme;
            }
            catch (Exception e)
            {
                log.Warn("Log of Event failed, not a valid JSON, incoming event:" + Convert.ToBase64String(Encoding.UTF8.GetBytes(bodyAsString)), e);
                // Any other failure while inspecting the body is also surfaced as a
                // LogEventJsonException. The callers then return its message instead of a full
                // stack trace.
                throw new Exceptions.LogEventJsonException("Log Event was not formatted as a valid JSON: " + e.Message);
            }
        }

        /// <summary>
        /// Validates one event, stores it when valid, and returns its receipt. A validation failure
        /// returns 400 and is never stored.
        /// </summary>
        internal HttpResponseMessage LogEventInternalSingle(LogEvent logEvent)
        {
            try
            {
                ErrorsAndWarnings validateItem = ValidateItem(logEvent);

                // Failed validation?
                if (!validateItem.IsValid)
                {
                    return Response_Json_FromObject(validateItem.HttpStatus, this.Request, validateItem.ToLogReceipt());
                }

                // Internal process
                var responseFromInternalProcess = LogEventInternal(new List<LogEvent> { logEvent });

                // Convert to one receipt
                LogReceipt receipt = responseFromInternalProcess.Item2.FirstOrDefault();

                // Validation OK but with Warnings, add Warnings to the final receipt.
                if (validateItem.Warnings != null && validateItem.Warnings.Count > 0 && string.IsNullOrEmpty(receipt.ErrorMessage))
                {
                    // Is only used if the final returned receipt (from the DB?) isn't containg an ErrorMessage.
                    receipt.ErrorMessage = Newtonsoft.Json.JsonConvert.SerializeObject(validateItem.Warnings);
                }

                // The status reflects storage, not validation, because validation failures have
                // already returned with 400.
                return Response_Json_FromObject(responseFromInternalProcess.Item1, this.Request, receipt);
            }
            catch (Exceptions.LogEventJsonException jsonEx)
            {
                // Return a receipt to the client with a description on what is wrong.
                LogReceipt logReceiptResponse = new LogReceipt
                {
                    Status = LogReceiptStatus.Error,
                    ErrorMessage = jsonEx.Message
                };

                // JSON problems are answered with 500 and the exception message only. Other
                // failures below include the full exception text.
                return Response_Json_FromObject(HttpStatusCode.InternalServerError, this.Request, logReceiptResponse);
            }
            catch (Exception ex)
            {
                // Return a receipt to the client with a description on what is wrong.
                LogReceipt logReceiptResponse = new LogReceipt
                {
                    Status = LogReceiptStatus.Error,
                    ErrorMessage = ex.ToString()
                };
                return Response_Json_FromObject(HttpStatusCode.InternalServerError, this.Request, logReceiptResponse);
            }
        }

        private HttpResponseMessage LogEventInternalMulti(List<LogEvent> logEvents)
        {
            try
            {
                List<LogEvent> validLogEvents = new List<LogEvent>();
                List<LogReceipt> invalidLogEventsResponses = new List<LogReceipt>();

                // A null list means the request body could not be bound. GetWhyFailed throws in
                // that case and for an empty list, and the catches below turn that into a single
                // error receipt.
                if (logEvents == null || logEvents.Count == 0)
                {
                    GetWhyFailed(logEvents);
                }

                // Validate the items in the incoming list.
                // Invalid items are returned as a LogReceipt.
                // Valid items are in validLogEvents. We won't return the object back to the client at this point in time, we will wait until all returned receipts are done from the database procedure "LogEvents" below.
                for (int i = 0; i < logEvents.Count; i++)
                {
                    LogEvent logEvent = logEvents[i];
                    ErrorsAndWarnings validateItem = ValidateItem(logEvent);

                    if (validateItem.IsValid)
                    {
                        validLogEvents.Add(logEvent);
                    }
                    else
                    {
                        invalidLogEventsResponses.Add(validateItem.ToLogReceipt());
                    }
                }

                // Log the list of valid objects. When none is valid, the batch is answered with 400
                // and the receipts of the invalid events.
                var response = validLogEvents.Count > 0 ? LogEventInternal(validLogEvents) : (HttpStatusCode.BadRequest, new List<LogReceipt>());

                // Add other short receipts.
                var concatenatedList = response.Item2;
                // Receipts for stored events come first and receipts for invalid events follow, so
                // the order does not match the request. Clients match receipts by EventNumber.
                concatenatedList.AddRange(invalidLogEventsResponses);

                return Response_Json_FromObject(response.Item1, this.Request, concatenatedList);
            }
            catch (Exceptions.LogEventJsonException jsonEx)
            {
                // Return a receipt to the client with a description on what is wrong.
                LogReceipt logReceiptResponse = new LogReceipt
                {
                    Status = LogReceiptStatus.Error,
                    ErrorMessage = jsonEx.Message
                };

                // Batch routes always answer with a list, even for a single failure, so clients
                // can parse every response the same way.
                return Response_Json_FromObject(HttpStatusCode.InternalServerError, this.Request, new List<LogReceipt>() { logReceiptResponse });
            }
            catch (Exception ex)
            {
                // Return a receipt to the client with a description on what is wrong.
                LogReceipt logReceiptResponse = new LogReceipt
                {
                    Status = LogReceiptStatus.Error,
                    ErrorMessage = ex.ToString()
                };

                return Response_Json_FromObject(HttpStatusCode.InternalServerError, this.Request, new List<LogReceipt>() { logReceiptResponse });
            }
        }

        /// <summary>
        /// Internal logging.
        /// </summary>
        /// <param name="logEvents"></param>
        /// <returns></returns>
        private (HttpStatusCode, List<LogReceipt>) LogEventInternal(List<LogEvent> logEvents)
        {
            // An empty list here goes to GetWhyFailed, which throws for an empty list.
            if (logEvents == null || logEvents.Count == 0)
            {
                GetWhyFailed(logEvents);
                return (HttpStatusCode.InternalServerError, null);
            }

            var receipts = _service.LogEvents(logEvents);
            return (HttpStatusCode.OK, receipts);
        }

        private HttpResponseMessage LogEventInternalValidateSingle(LogEvent logEvent)
        {
            try
            {
                ErrorsAndWarnings validateItem = ValidateItem(logEvent);
                // Answers 400 when validation finds errors and 200 otherwise, including when there
                // are only warnings.
                return Response_Json_FromObject(validateItem.HttpStatus, this.Request, validateItem.ToLogReceipt());
            }
            catch (Exception ex)
            {
                // Return a receipt to the client with a description on what is wrong.
                LogReceipt logReceiptResponse = new LogReceipt
                {
                    Status = LogReceiptStatus.Error,
                    ErrorMessage = ex.ToString()
                };

                return Response_Json_FromObject(HttpStatusCode.InternalServerError, this.Request, logReceiptResponse);
            }
        }

        private HttpResponseMessage LogEventInternalValidateMulti(List<LogEvent> logEvents)
        {
            try
            {
                // Validation only; nothing is stored. Receipts keep the request order, unlike the
                // storing batch route.
                var newList = logEvents.Select(le => ValidateItem(le)).ToList();

                // One invalid event turns the whole validation response into 400. For example, two
                // valid events and one invalid event give 400 with three receipts.
                var httpStatusCode = (HttpStatusCode)(newList.Any(v => !v.IsValid) ? 400 : 200);

                return Response_Json_FromObject(httpStatusCode, this.Request, newList.Select(v => v.ToLogReceipt()).ToList());
            }
            catch (Exception ex)
            {
                // Return a receipt to the client with a description on what is wrong.
                LogReceipt logReceiptResponse = new LogReceipt
                {
                    Status = LogReceiptStatus.Error,
                    ErrorMessage = ex.ToString()
                };

                return Response_Json_FromObject(HttpStatusCode.InternalServerError, this.Request, new List<LogReceipt>() { logReceiptResponse });
            }
        }

        private ErrorsAndWarnings ValidateItem(LogEvent data)
        {
            // Attribute-based validation from the base controller supplies the first errors. The
            // date, enum and body checks below only add to that list, so one event can report
            // several problems at once.
            ErrorsAndWarnings returnErrorsAndWarnings = new ErrorsAndWarnings() { EventNumber = data?.EventNumber ?? 0, Errors = this.ValidateItem<LogEvent>(data) };
            if (data == null)
                return returnErrorsAndWarnings;

            // LogDateTime must lie between 1990-01-01 00:00:00Z and 9999-12-12 23:59:59Z
            // inclusive. An unset DateTimeOffset (year 1) falls below the lower bound, which is
            // how a missing date is caught.
            if (data.LogDateTime < new DateTimeOffset(1990, 1, 1, 0, 0, 0, TimeSpan.Zero) || data.LogDateTime > new DateTimeOffset(9999, 12, 12, 23, 59, 59, TimeSpan.Zero))
            {
                returnErrorsAndWarnings.Errors.Add(new Error { Title = "LogDateTime", Message = "The LogDateTime field is required and the value provided must be between 1990-01-01 00:00:00Z and 9999-12-12 23:59:59Z" });
            }

            if (!this.IsValidEnumInput(out var errorMessage, data.EndPointDirection))
            {
                returnErrorsAndWarnings.Errors.Add(new Error { Title = "EndPointDirection", Message = errorMessage });
            }

            // EventDirection is optional. It is only checked for a defined value when one was
            // sent.
            if (data.EventDirection.HasValue)
            {
                if (!this.IsValidEnumInput(out var errorMessage2, data.EventDirection.Value))
                {
                    returnErrorsAndWarnings.Errors.Add(new Error { Title = "EventDirection", Message = errorMessage2 });
                }
            }

            if (!this.IsValidEnumInput(out var errorMessage3, data.EndPointTypeId))
            {
                returnErrorsAndWarnings.Errors.Add(new Error { Title = "EndPointTypeId", Message = errorMessage3 });
            }

            // Test body.
            if (data.Body != null && data.Body.Length == 0)
            {
                // Get the body, so we can convert it to a string we can parse, in order to get better error messages.
                StreamReader bodyReader = new StreamReader(Request.Content.ReadAsStreamAsync().GetAwaiter().GetResult(), Encoding.UTF8);
                // Rewinds the request stream so the raw body is read from the start, even though
                // model binding has already read it once.
                bodyReader.BaseStream.Position = 0;
                var bodyIncoming = bodyReader.ReadToEnd();

                // Clearing Body here changes the event that is later passed on for storage, not
                // just the validation result.
                data.Body = null;
                returnErrorsAndWarnings.Warnings.Add(new Error { Title = "Body", Message = @"Warning! The Body object was removed since it is not a valid JSON / Base64 encoded body or the Body was empty when it should have been null. This is just a warning; the event was successfully logged in Gallerel" });
            }

            return returnErrorsAndWarnings;
        }

        private bool IsValidEnumInput<T>(out string errorMsg, T enumItem)
        {
            errorMsg = "";
            // Enum.IsDefined fails for any number with no named member, including combined flag
            // values, so a value that merely fits the type is still rejected.
            if (!Enum.IsDefined(typeof(T), enumItem))
            {
                // Casting to int assumes the enum's underlying type is int. The valid values are
                // listed as number and name pairs so the caller can see what to send.
                var vals = Enum.GetValues(typeof(T)).Cast<int>().Select(x => new KeyValuePair<int, string>(x, Enum.GetName(typeof(T), x))).ToList();
                // Strips the first eight characters, the length of the "LogEvent" prefix, so
                // LogEventEndPointType is reported as "EndPointType" in the message. Every enum
                // passed here must carry that prefix, or a shorter name throws and a different one
                // is cut in the wrong place.
                var typeName = typeof(T).Name.Substring(8); // Skip "LogEvent" to get a better error msg.

                errorMsg = $"Invalid Input: {typeName}. The following values are valid: {vals.KeyValuePairToString()}";

                return false;
            }

            return true;
        }

        /// <summary>
        /// Get a list of valid Endpoint Types
        /// </summary>
        [HttpGet]
        [ActionName("EndPointTypes")]
        [SwaggerResponse(HttpStatusCode.OK, Description = "List of Endpoint Types to use on a log event", Type = typeof(IEnumerable<LogEventEndPointTypeEnumName>))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unknown error")]
        [Route("EndPointTypes")]
        public HttpResponseMessage EndPointTypes()
        {
            try
            {
                List<LogEventEndPointTypeEnumName> mets = new List<LogEventEndPointTypeEnumName>();
                // The endpoint type list is built from every member name. Enum.Parse maps each
                // name back to its number.
                foreach (var name in Enum.GetNames(typeof(LogEventEndPointType)))
                {
                    mets.Add(new LogEventEndPointTypeEnumName { EndPointTypeId = (int)Enum.Parse(typeof(LogEventEndPointType), name), EnumName = name });
                }

                return Response_Json_FromObject(System.Net.HttpStatusCode.OK, this.Request, mets);
            }
            catch
            {
                // On failure the body is an empty string rather than a list.
                return Response_Json_FromObject(System.Net.HttpStatusCode.InternalServerError, this.Request, "");
            }
        }

        /// <summary>
        /// Get a list of valid Endpoint Direction
        /// </summary>
        [HttpGet]
        [ActionName("EndPointDirection")]
        [SwaggerResponse(HttpStatusCode.OK, Description = "List of Endpoint directions to use on a log event", Type = typeof(IEnumerable<LogEventEndPointDirectionEnumName>))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unknown error")]
        [Route("EndPointDirection")]
        public HttpResponseMessage EndPointDirection()
        {
            try
            {
                List<LogEventEndPointDirectionEnumName> mets = new List<LogEventEndPointDirectionEnumName>();
                // Every member of LogEventEndPointDirection is listed. Unlike EventDirection,
                // there is no filtering.
                foreach (LogEventEndPointDirection lded in Enum.GetValues(typeof(LogEventEndPointDirection)))
                {
                    mets.Add(new LogEventEndPointDirectionEnumName { EndPointDirection = (int)lded, EnumName = Enum.GetName(typeof(LogEventEndPointDirection), lded) });
                }

                return Response_Json_FromObject(System.Net.HttpStatusCode.OK, this.Request, mets);
            }
            catch
            {
                return Response_Json_FromObject(System.Net.HttpStatusCode.InternalServerError, this.Request, "");
            }
        }

        /// <summary>
        /// Get a list of valid Event Directions
        /// </summary>
        [HttpGet]
        [ActionName("EventDirection")]
        [SwaggerResponse(HttpStatusCode.OK, Description = "List of valid event directions to use on a log event", Type = typeof(IEnumerable<LogEventEventDirectionEnumName>))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unknown error")]
        [Route("EventDirection")]
        public HttpResponseMessage EventDirection()
        {
            try
            {
                List<LogEventEventDirectionEnumName> mets = new List<LogEventEventDirectionEnumName>();

                // Manual list creation to ignore "All" and "None" enums. Don't want these available over API as input.
                List<LogEventEventDirection> eventsToUse = new List<LogEventEventDirection>();
                eventsToUse.Add(LogEventEventDirection.Sent);
                eventsToUse.Add(LogEventEventDirection.SentSuccess);
                eventsToUse.Add(LogEventEventDirection.SentFailure);
                eventsToUse.Add(LogEventEventDirection.Received);
                eventsToUse.Add(LogEventEventDirection.ReceivedSuccess);
                eventsToUse.Add(LogEventEventDirection.ReceivedFailure);
                eventsToUse.Add(LogEventEventDirection.ProcessingStart);
                eventsToUse.Add(LogEventEventDirection.ProcessingEnd);
                eventsToUse.Add(LogEventEventDirection.ProcessingEndSuccess);
                eventsToUse.Add(LogEventEventDirection.ProcessingEndFailure);

                // A null entry named "Default" is listed first, because EventDirection may be
                // omitted.
                mets.Add(new LogEventEventDirectionEnumName { EventDirection = null, EnumName = $"Default" });

                foreach (LogEventEventDirection lded in eventsToUse)
                {
                    mets.Add(new LogEventEventDirectionEnumName { EventDirection = (int)lded, EnumName = Enum.GetName(typeof(LogEventEventDirection), lded) });
                }

                return Response_Json_FromObject(System.Net.HttpStatusCode.OK, this.Request, mets);
            }
            catch
            {
                return Response_Json_FromObject(System.Net.HttpStatusCode.InternalServerError, this.Request, "");
            }
        }

        /// <summary>
        /// Collects validation errors and warnings for one event and turns them into its receipt
        /// and HTTP status.
        /// </summary>
        private class ErrorsAndWarnings
        {
            public List<Error> Errors;
            public long EventNumber { get; set; }

            public bool IsValid
            {
                // A null Errors list also counts as valid.
                get { return this.Errors == null || this.Errors.Count == 0; }
            }

            public HttpStatusCode HttpStatus
            {
                get
                {
                    if (!IsValid)
                        return HttpStatusCode.BadRequest;

                    return HttpStatusCode.OK;
                }
            }

            public List<Error> Warnings;

            public ErrorsAndWarnings()
            {
                Errors = new List<Error>();
                Warnings = new List<Error>();
            }

            public LogReceipt ToLogReceipt()
            {
                // Errors take precedence. Warnings are only reported when there are no errors, and
                // then with status Ok.
                if (this.Errors.Count > 0)
                {
                    return new LogReceipt()
                    {
                        Status = LogReceiptStatus.Error,
                        ErrorMessage = Newtonsoft.Json.JsonConvert.SerializeObject(Errors),
                        EventNumber = this.EventNumber
                    };
                }
                else
                {
                    if (this.Warnings.Count > 0)
                    {
                        return new LogReceipt()
                        {
                            Status = LogReceiptStatus.Ok,
                            ErrorMessage = Newtonsoft.Json.JsonConvert.SerializeObject(Warnings),
                            EventNumber = this.EventNumber
                        };
                    }
                }

                return new LogReceipt()
                {
                    Status = LogReceiptStatus.Ok,
                    EventNumber = this.EventNumber
                };
            }
        }
    }
}
