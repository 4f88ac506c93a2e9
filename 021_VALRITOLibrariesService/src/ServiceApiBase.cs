/*
 * Abstract base for self-hosted WCF web services that answer REST calls with Collection JSON
 * envelopes. The information and diagnostics endpoints first check the X-ApiKey header with
 * IsAuthenticated. They then gather their data, wrap it with CreateCollection_SingleOk or
 * CreateCollection_MultipleOk, and pass it to a Response_* helper that stamps the version and
 * request URI and sets the status, content type and ETag on the current response. Every error
 * helper ends in CollectionResponseError. Static helpers read and write the JSON settings file
 * named by the SettingsFile app setting through ProtectedStringConverter, and rewrite sections of
 * the exe configuration. The instance helpers read WebOperationContext.Current, so they need an
 * active WCF web request.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using Microsoft.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Reflection;
using System.ServiceModel.Web;
using System.Text;
using System.Net;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Models.Generic.Diagnostics;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Service.Helpers;
using VALRITO.Libraries.Service.Loggers;
using Newtonsoft.Json;
using VALRITO.Libraries.Contracts.ServiceContracts;
using VALRITO.Libraries.Contracts.DataContracts;
using VALRITO.Libraries.Models.Generic.Artifacts;
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Models.Generic.Api.Collection_Json;
using System.Security.Principal;
using VALRITO.Libraries.Models.Generic;
using VALRITO.Libraries.Service.WorkItems;
using VALRITO.Models.Generic.File;
using Flurl;
using VALRITO.Models.Generic.Base.Data;
using VALRITO.Models.Generic.Converters;

namespace VALRITO.Libraries.Service
{
    public abstract class ServiceApiBase : Log4NetLogger, IBaseContract
    {
        /// <summary>
        /// Account name supplied by the host; Information reports it as ServiceAccount only when
        /// the service lookup yields no StartName.
        /// </summary>
        public readonly string _currentUser;
        private readonly IServiceSettings _settings;
        /// <summary>
        /// Version string stamped on every Collection and Source this class returns, which means it
        /// is also part of what each ETag is computed from.
        /// </summary>
        public readonly string _version;
        /// <summary>
        /// Type whose assembly decides where build information and diagnostic files come from, so
        /// derived services should pass a type from their own executable.
        /// </summary>
        private readonly Type _executingDllType;

        /// <summary>
        /// Holds the XApiKey that IsAuthenticated compares incoming requests against.
        /// </summary>
        protected ApiConnection _apiConnection;

        /// <summary>
        /// Server API main entry point.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="apiConnection"></param>
        /// <param name="currentUser"></param>
        /// <param name="settings"></param>
        /// <param name="executingDllType"></param>
        public ServiceApiBase(string version, ref ApiConnection apiConnection, string currentUser, ref IServiceSettings settings, Type executingDllType) : base(ref settings)
        {
            _version = version;
            _apiConnection = apiConnection;
            _currentUser = currentUser;
            _settings = settings;
            _executingDllType = executingDllType;
        }

        #region API

        /// <summary>
        /// Derived services list their callable actions here, optionally narrowed by filter.
        /// </summary>
        public abstract ApiCollection Actions(string filter = "");

        public abstract ApiCollection Configuration();

        public abstract ApiCollection SaveConfiguration(string configuration);

        /// <summary>
        /// Answers true without an API key check, so it can serve as a plain liveness probe.
        /// </summary>
        public bool IsAlive()
        {
            return true;
        }

        public virtual ApiCollection Information()
        {
            try
            {
                // Authentication is checked before the cache, so cached data is never returned to
                // a caller without a valid key.
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                // The full request URI, query string included, is the cache key, so two URIs that
                // differ only in their query get separate entries.
                var requestUri = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri.ToString();
                var cache = new Api.Extensions.Cache();
                // A null from the cache means a miss or an expired entry; only then is the
                // information rebuilt.
                Information information = (Information)cache.Get(requestUri);
                if (information == null)
                {
                    information = new Information()
                    {
                        Type = ArtifactType.WindowsService,
                        Version = _version,
                        Properties = new Dictionary<string, string>()
                    };

                    // Everything from the service lookup sits in its own try block, so a lookup
                    // failure only loses those properties and the fallbacks below still run.
                    try
                    {
                        // Maps the key reported to clients (left) to the Win32_Service property
                        // name (right); for example, StartName is reported as ServiceAccount.
                        var getProperties = new Dictionary<string, string>()
                        {
                            {"ServiceName", "Name"},
                            {"DisplayName", "DisplayName"},
                            {"ServiceAccount", "StartName"},
                            {"PathName", "PathName"}
                        };

                        foreach (var property in GetServiceInfoByPropertyName(getProperties))
                        {
                            // PathName is the command line of the service, which can be quoted, so
                            // it is trimmed of quotes and spaces and reduced to its directory.
                            if (property.Key == "PathName")
                            {
                                try
                                {
                                    // Example: a PathName of "C:\Svc\svc.exe" (quotes included)
                                    // becomes C:\Svc\svc.exe and then C:\Svc.
                                    information.Properties.Add("InstallationPath",
                                  Path.GetDirectoryName(property.Value.Trim('"', ' ')));
                                }
                                catch (Exception ex)
                                {
                                    // If GetDirectoryName throws on the value, the raw PathName is
                                    // stored instead and a warning is logged, so the key is still
                                    // present.
                                    information.Properties.Add("InstallationPath", property.Value);
                                    LogWarning("The InstallationPath might mismatch, value: " + property.Value, ex);
                                }
                            }
                            else
                            {
                                information.Properties.Add(property.Key, property.Value);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logged rather than rethrown, so the InstallationPath and ServiceAccount
                        // fallbacks below still fill the gaps.
                        LogError("Could not get service information Exception: ", ex);
                    }

                    // Reached when the process is not found as a Windows service, for example when
                    // it runs as a console application, or when the lookup failed.
                    if (!information.Properties.ContainsKey("InstallationPath"))
                    {
                        // Uses the assembly that contains this base class, not _executingDllType,
                        // and turns its file URI into a local path before taking the directory.
                        var codeBase = Assembly.GetExecutingAssembly().CodeBase;
                        var path = new Uri(codeBase).LocalPath;
                        information.Properties.Add("InstallationPath", Path.GetDirectoryName(path));
                    }

                    // Falls back to the host-supplied user when the lookup gave no StartName.
                    if (!information.Properties.ContainsKey("ServiceAccount"))
                    {
                        information.Properties.Add("ServiceAccount", _currentUser);
                    }

                    information.Properties.Add("MachineName", Environment.MachineName);

                    // ProductVersion is read from the file version resource of the derived
                    // service's assembly, so it can differ from _version.
                    var fileVersionInfo = FileVersionInfo.GetVersionInfo(_executingDllType.Assembly.Location);
                    information.Properties.Add("BuildInformation", fileVersionInfo.ProductVersion);

                    // Check maintenance mode
                    try
                    {
                        // Looked up by reflection because IServiceSettings does not need to
                        // declare InMaintenanceMode; a missing property, or one that is not bool,
                        // is silently skipped.
                        var settingPropertyInfo = _settings.GetType().GetProperty("InMaintenanceMode");

                        if (settingPropertyInfo != null && settingPropertyInfo.PropertyType == typeof(bool))
                        {
                            // The value is read from the concrete settings object at the moment
                            // the information is built, so a change shows only after the cache
                            // entry expires.
                            var getMaintenanceState = (bool)settingPropertyInfo.GetValue(_settings);

                            if (getMaintenanceState)
                            {
                                if (information.Errors == null)
                                {
                                    information.Errors = new Dictionary<string, string>();
                                }
                                // Maintenance mode is reported both as an Errors entry, which is
                                // created on first use, and as a property.
                                information.Errors.Add("Maintenance mode",
                                    "Note: This service is in maintenance mode (should only be in this state during an update of Gallerel Core Services)");
                            }

                            // bool.ToString gives "True" or "False", so it is lowercased to "true"
                            // or "false".
                            information.Properties.Add("InMaintenanceMode", getMaintenanceState.ToString().ToLower());
                        }
                    }
                    catch (Exception ex)
                    {
                        LogError(
                            "There is a problem to acquire information about the maintenance mode", ex);
                    }


                    // Only freshly built information is stored, for _settings.DefaultCacheTime; a
                    // cache hit skips both the rebuild and this Add.
                    cache.Add(requestUri, information, Api.Extensions.CachePriority.Default, _settings.DefaultCacheTime);
                }

                // Both cached and freshly built information go through the same ETag response, so
                // an unchanged result can come back as 304 with no body.
                var collection = CreateCollection_SingleOk(information);

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                // Any exception outside the inner try blocks, including one from the auth check or
                // the cache, becomes a 500 carrying only ex.Message.
                return Response_InternalServerError("500", "Error while collecting information", ex.Message);
            }
        }

        /// <summary>
        /// Wraps one object as the Data of a single Item; the caller still has to pass the
        /// collection to a Response_* helper for version, Href and headers.
        /// </summary>
        public Collection CreateCollection_SingleOk(object obj)
        {
            var collection = new Collection()
            {
                Items = new List<Item>
                {
                    new Item()
                    {
                        Data = obj,
                    }
                }
            };

            return collection;
        }

        /// <summary>
        /// Adds one Item per list element in list order; an empty list yields an empty Items list
        /// rather than null.
        /// </summary>
        public Collection CreateCollection_MultipleOk<T>(List<T> objects)
        {
            var collection = new Collection()
            {
                Items = new List<Item>()
            };

            foreach (var item in objects)
            {
                object o = item;
                collection.Items.Add(new Item()
                {
                    Data = o
                });
            }

            return collection;
        }

        /// <summary>
        /// Builds a zip of the service's directory plus a generated text report and returns it as a
        /// single Transfer item.
        /// </summary>
        public ApiCollection DiagnosticsDownload()
        {
            try
            {
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                StringBuilder diagnosticReport = new StringBuilder();
                diagnosticReport.AppendLine(
                    "The Gallerel diagnostics files contain vital information to help solve problems. Please attach this file when in contact with the support at: support@vendor.example");
                diagnosticReport.AppendLine();
                diagnosticReport.AppendLine("Assembly Information");
                diagnosticReport.AppendLine($"Name: {_executingDllType.Assembly.GetName().Name}");
                diagnosticReport.AppendLine($"Version: {_executingDllType.Assembly.GetName().Version}");
                diagnosticReport.AppendLine();

                diagnosticReport.AppendLine($"File generation time: {DateTimeOffset.Now}");


                byte[] file;

                // The assembly's directory and the report text go to
                // FileHelper.GenerateZipAsStream, its stream passes through Streams.Compress, and
                // the bytes are copied out before the stream is disposed.
                using (MemoryStream ms =
                    Streams.Compress(FileHelper.GenerateZipAsStream(Path.GetDirectoryName(_executingDllType.Assembly.Location), diagnosticReport.ToString())))
                {
                    file = ms.ToArray();
                }

                // Size is set from the byte array length, so it matches Content exactly.
                var service = new Transfer()
                {
                    Name = "Gallerel.diagnostic.log.json.zip",
                    ContentType = "application/octet-stream",
                    Size = file.Length,
                    Content = file,
                    Format = FileFormat.ZIP
                };

                var collection = CreateCollection_SingleOk(service);

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                // Response_Exception folds the whole inner-exception chain into the message; for a
                // SqlException it also uses the SQL error number as the code.
                return Response_Exception(ex, "Error while collecting diagnostic files");
            }
        }

        /// <summary>
        /// Pages through log messages with optional level, date range and text filters; blank, zero
        /// or unparseable inputs fall back to defaults instead of producing an error.
        /// </summary>
        public ApiCollection DiagnosticsSearch(int page = 1, int numberOfItems = 25, int level = -1, string fromDate = "", string toDate = "", string filter = "")
        {
            try
            {
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                // Any negative level means no level filter; a non-negative value is cast directly
                // to LogLevel, for example 2 becomes (LogLevel)2.
                LogLevel? levelToUse = null;
                if (level >= 0)
                {
                    levelToUse = (LogLevel)level;
                }

                // Only zero is mapped to the first page; a negative page is passed on unchanged.
                if (page == 0)
                {
                    page = 1;
                }

                // An explicit zero becomes 20, while an omitted argument takes the parameter
                // default of 25.
                if (numberOfItems == 0)
                {
                    numberOfItems = 20;
                }

                DateTime? fromDateToUse = null;
                DateTime? toDateToUse = null;

                // A date that does not parse is treated as absent, so a bad fromDate widens the
                // search rather than failing it.
                if (!string.IsNullOrWhiteSpace(fromDate) && DateTime.TryParse(fromDate, out var tempFromDate))
                {
                    fromDateToUse = tempFromDate;
                }

                if (!string.IsNullOrWhiteSpace(toDate) && DateTime.TryParse(toDate, out var tempEndDate))
                {
                    toDateToUse = tempEndDate;
                }

                // Example: page 0, numberOfItems 0, level -1 and blank dates reach GetLog as page
                // 1, 20 items, a null level and null dates.
                var logMessages = GetLog(page, numberOfItems, levelToUse, fromDateToUse, toDateToUse, filter);

                var collection = CreateCollection_MultipleOk(logMessages);

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                return Response_InternalServerError("500", "Error while collecting information",
                    ex.Message);
            }
        }

        /// <summary>
        /// True only when the X-ApiKey header matches _apiConnection.XApiKey, ignoring letter case;
        /// a missing header gives false.
        /// </summary>
        protected bool IsAuthenticated()
        {
            try
            {
                // ReSharper disable once InconsistentNaming
                var incomingApiKey = WebOperationContext.Current.IncomingRequest.Headers.Get("X-ApiKey");

                // The third argument of string.Compare turns on case-insensitive comparison, so
                // "ABC" and "abc" count as the same key.
                if (incomingApiKey != null && string.Compare(_apiConnection.XApiKey, incomingApiKey, true) == 0)
                {
                    return true;
                }

                return false;
            }
            catch
            {
                // Any exception, such as when no WebOperationContext is present, counts as not
                // authenticated.
                return false;
            }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Overwrites the file named by the SettingsFile app setting with the model serialized in
        /// Encrypt mode.
        /// </summary>
        public static void WriteToSettingsFileJson<T>(T settingsModel)
        {
            // Clears ProtectedValues on the caller's own object before serializing, so the caller
            // sees that change after the call.
            if (settingsModel is IProtectedModel protModel)
            {
                protModel.ProtectedValues = null;
            }

            // File.CreateText truncates an existing file, so the old settings are replaced, not
            // merged.
            using (var streamWriter = File.CreateText(ConfigurationManager.AppSettings["SettingsFile"]))
            {
                WriteSettings<T>(streamWriter, settingsModel);
            }
        }

        /// <summary>
        /// Write settings to StreamWriter
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="streamWriter"></param>
        /// <param name="settingsModel"></param>
        /// <param name="formatting"></param>
        public static void WriteSettings<T>(StreamWriter streamWriter, T settingsModel, Formatting? formatting = null)
        {
            // The public overload always writes in Encrypt mode; other modes are only reachable
            // inside this assembly.
            WriteSettings<T>(streamWriter, settingsModel, formatting, ProtectedStringConverterSettings.Encrypt);
        }

        /// <summary>
        /// Write settings to StreamWriter
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="streamWriter"></param>
        /// <param name="settingsModel"></param>
        /// <param name="formatting"></param>
        /// <param name="settings"></param>
        internal static void WriteSettings<T>(StreamWriter streamWriter, T settingsModel, Formatting? formatting, ProtectedStringConverterSettings settings)
        {
            // Output is indented unless the caller asks for another formatting.
            if (formatting == null)
                formatting = Formatting.Indented;

            // Disposing a JsonTextWriter closes the StreamWriter passed in by default, so callers
            // cannot keep writing to it afterwards.
            using (var writer = new JsonTextWriter(streamWriter))
            {
                writer.Formatting = formatting.Value;
                var serializer = new JsonSerializer();

                // A model that implements IProtectedModel is handed to the converter along with
                // the mode; any other model gets a converter built from the mode alone.
                if (settingsModel is IProtectedModel protectedModel)
                {
                    serializer.Converters.Add(new ProtectedStringConverter(settings, protectedModel));
                }
                else
                {
                    serializer.Converters.Add(new ProtectedStringConverter(settings));
                }

                serializer.Serialize(writer, settingsModel);
            }
        }

        /// <summary>
        /// Reads the file named by the SettingsFile app setting. Protected values are left as
        /// stored (Default).
        /// </summary>
        public static T ReadFromSettingsFileJson<T>()
        {
            // The reader is disposed as soon as deserialization returns.
            using (var streamReader = new StreamReader(ConfigurationManager.AppSettings["SettingsFile"]))
            {
                return ReadSettings<T>(streamReader);
            }
        }

        /// <summary>
        /// Read settings from StreamReader
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="streamReader"></param>
        public static T ReadSettings<T>(StreamReader streamReader)
        {
            // The public overload reads in Default mode; Replace mode and its dictionary are only
            // reachable inside this assembly.
            return ReadSettings<T>(streamReader, ProtectedStringConverterSettings.Default);
        }

        /// <summary>
        /// Read settings from StreamReader
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="streamReader"></param>
        /// <param name="settings"></param>
        /// <param name="replacementDictionary"></param>
        internal static T ReadSettings<T>(StreamReader streamReader, ProtectedStringConverterSettings settings, ProtectedModelReplacementDictionary replacementDictionary = null)
        {
            using (var reader = new JsonTextReader(streamReader))
            {
                var serializer = new JsonSerializer();

                // In Replace mode the converter is built from replacementDictionary alone, and the
                // settings value is not passed to it.
                if (settings == ProtectedStringConverterSettings.Replace)
                {
                    serializer.Converters.Add(new ProtectedStringConverter(replacementDictionary));
                }
                else
                {
                    serializer.Converters.Add(new ProtectedStringConverter(settings));
                }
                return serializer.Deserialize<T>(reader);
            }
        }

        /// <summary>
        /// Returns the raw text of the settings file, with no JSON parsing and no converter
        /// applied.
        /// </summary>
        protected static string ReadFromSettingsFile()
        {
            string result;
            using (var streamReader = new StreamReader(ConfigurationManager.AppSettings["SettingsFile"]))
            {
                result = streamReader.ReadToEnd();
                streamReader.Close();
            }

            return result;
        }

        #endregion

        #region Responses

        /// <summary>
        /// Same envelope as Response_Ok_WithEtag, but always answers 200 and sends no ETag header.
        /// </summary>
        public ApiCollection Response_Ok(Collection collection)
        {
            collection.Version = _version;
            collection.Href = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri;
            var apiCollection = new ApiCollection();
            apiCollection.Collection = collection;

            var oContext = WebOperationContext.Current.OutgoingResponse;
            oContext.StatusDescription = null;
            oContext.ContentType = "application/json";
            oContext.StatusCode = HttpStatusCode.OK;

            return apiCollection;
        }

        /// <summary>
        /// Answers 200 with an ETag, or 304 with a null body when the client's If-None-Match equals
        /// the ETag computed for this response.
        /// </summary>
        public ApiCollection Response_Ok_WithEtag(Collection collection)
        {
            collection.Version = _version;
            collection.Href = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri;
            var apiCollection = new ApiCollection()
            {
                Collection = collection
            };
            // Comparison with the If-None-Match header is an exact string match, so only a single
            // tag in the same form as CreateETag produces can yield 304.
            var etagIn = WebOperationContext.Current.IncomingRequest.Headers.Get("If-None-Match");
            // The ETag is computed after Version and Href are set, so both are part of the
            // apiCollection it is built from.
            var etagOut = Api.Extensions.ETagCreator.CreateETag(apiCollection);

            var oContext = WebOperationContext.Current.OutgoingResponse;
            oContext.StatusDescription = null;

            // The client already holds this version, so return 'not modified'
            if (!string.IsNullOrEmpty(etagIn) && etagOut == etagIn)
            {
                oContext.Headers.Add("ETag", etagOut);
                oContext.ContentType = "application/json";
                oContext.StatusCode = HttpStatusCode.NotModified;

                // Exit method since we don't want to return any messages
                return null;
            }

            oContext.Headers.Add("ETag", etagOut);
            oContext.ContentType = "application/json";
            oContext.StatusCode = HttpStatusCode.OK;

            return apiCollection;
        }

        /// <summary>
        /// Turns any exception into a 500 body whose message joins the messages of the whole
        /// inner-exception chain.
        /// </summary>
        protected ApiCollection Response_Exception(Exception ex, string title = "Internal Server Error", string code = "500")
        {
            // For a SqlException, the SQL error number replaces the code and the type's full name
            // replaces the title; the HTTP status stays 500.
            if(ex.GetType() == typeof(SqlException))
            {
                SqlException sqlException = ex as SqlException;
                code = sqlException.Number.ToString();
                title = sqlException.GetType().ToString();
            }

            // Example: an exception "A" wrapping "B" gives the message "Exception: 'A',
            // InnerException: 'B'".
            string message = "Exception: '" + ex.Message + "'";
            Exception exx = ex.InnerException;
            while (exx != null)
            {
                message += ", InnerException: '" + exx.Message + "'";
                exx = exx.InnerException;
            }

            return Response_InternalServerError(code, title, message);
        }

        /// <summary>
        /// Answers 400 with the error at the Collection level and each optional extra Error as the
        /// Data of its own Item.
        /// </summary>
        protected ApiCollection Response_BadRequest(string code, string title, string message,
            List<Error> errors = null)
        {
            var apiCollection = new ApiCollection()
            {
                Collection = new Collection()
                {
                    Error = new Error()
                    {
                        Code = code,
                        Title = title,
                        Message = message
                    },
                    Items = new List<Item>()
                    {
                    }
                }
            };

            // A null errors list leaves Items empty rather than null.
            if (errors != null)
            {
                foreach (var error in errors)
                {
                    apiCollection.Collection.Items.Add(new Item()
                    {
                        Data = error
                    });
                }
            }

            return CollectionResponseError(HttpStatusCode.BadRequest, apiCollection);
        }

        /// <summary>
        /// Same shape as Response_BadRequest but with status 404.
        /// </summary>
        protected ApiCollection Response_NotFound(string code, string title, string message,
            List<Error> errors = null)
        {
            var apiCollection = new ApiCollection()
            {
                Collection = new Collection()
                {
                    Error = new Error()
                    {
                        Code = code,
                        Title = title,
                        Message = message
                    },
                    Items = new List<Item>()
                    {
                    }
                }
            };

            if (errors != null)
            {
                foreach (var error in errors)
                {
                    apiCollection.Collection.Items.Add(new Item()
                    {
                        Data = error
                    });
                }
            }

            return CollectionResponseError(HttpStatusCode.NotFound, apiCollection);
        }

        /// <summary>
        /// Adds the named template to the collection as the single entry of Template.data and then
        /// goes through the ETag response, so the template is part of the ETag.
        /// </summary>
        protected ApiCollection Response_Ok_WithTemplate(Collection collection, string templateName)
        {
            var template = new Template()
            {
                data = new List<object>() { FileHelper.LoadTemplate(templateName) }
            };
            collection.Template = template;

            return Response_Ok_WithEtag(collection);
        }

        /// <summary>
        /// Same shape as Response_BadRequest but with status 500; Response_Exception and the
        /// endpoint catch blocks end here.
        /// </summary>
        protected ApiCollection Response_InternalServerError(string code, string title, string message,
            List<Error> errors = null)
        {
            var apiCollection = new ApiCollection()
            {
                Collection = new Collection()
                {
                    Error = new Error()
                    {
                        Code = code,
                        Title = title,
                        Message = message
                    },
                    Items = new List<Item>()
                    {
                    }
                }
            };

            if (errors != null)
            {
                foreach (var error in errors)
                {
                    apiCollection.Collection.Items.Add(new Item()
                    {
                        Data = error
                    });
                }
            }

            return CollectionResponseError(HttpStatusCode.InternalServerError, apiCollection);
        }

        /// <summary>
        /// Carries no Items list and uses fixed code, title and message, so every unauthorized
        /// reply looks the same.
        /// </summary>
        protected ApiCollection Response_Unauthorized()
        {
            var apiCollection = new ApiCollection()
            {
                Collection = new Collection()
                {
                    Error = new Error()
                    {
                        Code = "401",
                        Title = "Unauthorized",
                        Message = "You are not authorized to use this service"
                    }
                }
            };

            return CollectionResponseError(HttpStatusCode.Unauthorized, apiCollection);
        }

        /// <summary>
        /// Sets only the 501 status and headers and returns null, so the body is empty.
        /// </summary>
        protected ApiCollection Response_NotImplemented()
        {
            return CollectionResponseError(HttpStatusCode.NotImplemented, null);
        }

        /// <summary>
        /// Convenience response to set return headers and HTTP status codes for a 'Not Implemented' error
        /// </summary>
        /// <param name="code">The error code (will b on the root, in 'Collection')</param>
        /// <param name="title">The error title (will b on the root, in 'Collection')</param>
        /// <param name="message">The error message (will b on the root, in 'Collection')</param>
        /// <param name="errors">Optionally add all errors in an Collection JSON item, will be on the 'Collection' level</param>
        /// <returns></returns>
        protected ApiCollection Response_NotImplemented(string code, string title, string message,
            List<Error> errors = null)
        {
            var apiCollection = new ApiCollection()
            {
                Collection = new Collection()
                {
                    Error = new Error()
                    {
                        Code = code,
                        Title = title,
                        Message = message
                    },
                    Items = new List<Item>()
                    {
                    }
                }
            };

            if (errors != null)
            {
                foreach (var error in errors)
                {
                    apiCollection.Collection.Items.Add(new Item()
                    {
                        Data = error
                    });
                }
            }

            return CollectionResponseError(HttpStatusCode.NotImplemented, apiCollection);
        }

        #endregion

        #region Source_API

        /// <summary>
        /// Convenience response to set return headers and HTTP status codes (200(OK) / 304(NotModified)). It will also set the ETag Response header
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public Source Source_Ok_WithEtag(Source source)
        {
            // Version, server, environment and agent type are set before the ETag is computed, so
            // a change to any of them changes the tag.
            source.Version = _version;
            source.Server = Environment.MachineName;
            source.Environment = _settings.Environment;
            source.AgentType = _settings.ServiceName;

            var etagIn = WebOperationContext.Current.IncomingRequest.Headers.Get("If-None-Match");
            // The ETag is computed from the Source object itself, as Response_Ok_WithEtag does
            // with its ApiCollection.
            var etagOut = Api.Extensions.ETagCreator.CreateETag(source);
            var oContext = WebOperationContext.Current.OutgoingResponse;
            oContext.StatusDescription = null;

            // The client already holds this version, so return 'not modified'
            if (!string.IsNullOrEmpty(etagIn) && etagOut == etagIn)
            {
                oContext.Headers.Add("ETag", etagOut);
                oContext.ContentType = "application/json";
                oContext.StatusCode = HttpStatusCode.NotModified;

                // Exit method since we don't want to return any messages
                return null;
            }

            oContext.Headers.Add("ETag", etagOut);
            oContext.ContentType = "application/json";
            oContext.StatusCode = HttpStatusCode.OK;

            return source;
        }

        /// <summary>
        /// Convenience response to set return headers and HTTP status codes.
        /// </summary>
        /// <returns></returns>
        protected Source Source_Unauthorized()
        {
            // Returns null, so the caller gets the 401 status with no body.
            var oContext = WebOperationContext.Current.OutgoingResponse;
            oContext.StatusDescription = null;
            oContext.StatusCode = HttpStatusCode.Unauthorized;
            oContext.ContentType = "application/json";

            return null;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Replaces the whole connectionStrings section of the exe configuration with the given
        /// list.
        /// </summary>
        protected static void SetConnectionStrings(List<ConnectionStringSettings> connectionStrings)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            ConnectionStringsSection section =
                (ConnectionStringsSection)config.GetSection("connectionStrings");

            // Clearing first means any connection string missing from the list is removed from the
            // file.
            section.ConnectionStrings.Clear();

            foreach (var connectionString in connectionStrings)
            {
                section.ConnectionStrings.Add(connectionString);
            }

            // Minimal save with forceSaveAll true writes the section even when the configuration
            // system sees no change.
            config.Save(ConfigurationSaveMode.Minimal, true);
            // Without the refresh, ConfigurationManager would keep serving the values it had
            // already loaded from the section.
            ConfigurationManager.RefreshSection("connectionStrings");
        }

        protected static void SetConnectionString(string key, string value)
        {
            // Update connection.
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            ConnectionStringsSection section =
                (ConnectionStringsSection)config.GetSection("connectionStrings");
            // The key must already exist, because the collection indexer returns null for an
            // unknown name.
            section.ConnectionStrings[key].ConnectionString = value;
            config.Save(ConfigurationSaveMode.Minimal, true);
            ConfigurationManager.RefreshSection("connectionStrings");
        }

        /// <summary>
        /// Updates the app setting when the key exists and adds it otherwise, then saves and
        /// refreshes appSettings.
        /// </summary>
        protected static void SetAppSetting(string key, string value)
        {
            // Update key. Add it if it does not exist
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (config.AppSettings.Settings.AllKeys.Contains(key))
            {
                config.AppSettings.Settings[key].Value = value;
            }
            else
            {
                config.AppSettings.Settings.Add(key, value);
            }

            config.Save(ConfigurationSaveMode.Minimal, true);
            ConfigurationManager.RefreshSection("appSettings");
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Convenience method for creating the JSON response when an API response has (a) error(s) 
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="apiCollection"></param>
        /// <returns></returns>
        private ApiCollection CollectionResponseError(HttpStatusCode errorCode, ApiCollection apiCollection)
        {
            // Sets status, content type and a cleared status description on the response even when
            // apiCollection is null, as Response_NotImplemented with no arguments does.
            var oContext = WebOperationContext.Current.OutgoingResponse;
            oContext.StatusDescription = null;
            oContext.StatusCode = errorCode;
            oContext.ContentType = "application/json";

            // If incorrectly initialized, input value (apiCollection) is null => skip changing uninitialized objects
            if (apiCollection?.Collection != null)
            {
                // Href and version are stamped only when there is a Collection to carry them.
                apiCollection.Collection.Href = WebOperationContext.Current.IncomingRequest.UriTemplateMatch
                    .RequestUri;
                apiCollection.Collection.Version = _version;
            }

            return apiCollection;
        }

        /// <summary>
        /// Looks up the Windows service hosted by this process and returns the requested
        /// properties, keyed by the caller's names rather than the Win32_Service names.
        /// </summary>
        private Dictionary<string, string> GetServiceInfoByPropertyName(Dictionary<string, string> getProperties)
        {
            var results = new Dictionary<string, string>();
            // Matching on the current process id finds the service hosted by this process; a
            // process that is not a service gets no rows and an empty result.
            var pid = Process.GetCurrentProcess().Id;
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Service where ProcessId = " + pid))
            {
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    foreach (PropertyData prop in queryObj.Properties)
                    {
                        // The WMI property name is matched against the dictionary values, and the
                        // matching key becomes the result key; for example, PathName stays
                        // PathName while StartName becomes ServiceAccount.
                        if (getProperties.Any(p => p.Value == prop.Name))
                        {
                            var getKey = getProperties.Where(p => p.Value == prop.Name).Single().Key;
                            // Add throws on a repeated key, for example when several services
                            // share one process; Information's surrounding catch logs that
                            // failure.
                            results.Add(getKey, prop.Value.ToString());
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// True only when a ping reply reports success within the 1500 ms timeout; any exception,
        /// such as an unresolvable host, gives false.
        /// </summary>
        protected bool IsServerAvailableUsingPing(string serverName)
        {
            try
            {
                bool pingable = false;
                using (Ping pinger = new Ping())
                {
                    PingReply reply = pinger.Send(serverName, 1500);
                    pingable = reply.Status == IPStatus.Success;
                }

                return pingable;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Method to do UrlEncode
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        public void StandardUrlEncoded(ref string resourceName, ref string categoryName, ref string applicationName)
        {
            // Each argument is decoded in place through ref, and a null argument becomes an empty
            // string.
            categoryName = UrlEncodedToString(categoryName);
            applicationName = UrlEncodedToString(applicationName);
            resourceName = UrlEncodedToString(resourceName);
        }

        /// <summary>
        /// Properly encode a string that is url encoded into a string without encoding symbols
        /// </summary>
        /// <param name="encodedString"></param>
        /// <returns></returns>
        public static string UrlEncodedToString(string encodedString)
        {
            if (encodedString == null)
            {
                return string.Empty;
            }

            // Passing false tells Flurl not to treat '+' as a space, so "a%20b+c" decodes to "a
            // b+c".
            return Url.Decode(encodedString, false);
        }

        #endregion
    }
}
