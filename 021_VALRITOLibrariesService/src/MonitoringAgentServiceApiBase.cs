/*
 * Provides an abstract base for monitoring-agent services that exports and imports service
 * settings as JSON inside an API collection response. Export and import both check authentication
 * first, read the settings file as type T, turn that model into JSON and return it as a
 * single-item collection with an ETag. Import saves the incoming text before reading it back.
 * Exceptions are logged and returned as a 500 response carrying the exception message.
 */
using System;
using System.IO;
using System.Text;
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Contracts.DataContracts;
using VALRITO.Libraries.Contracts.ServiceContracts;
using VALRITO.Libraries.Models.Generic.Api.Collection_Json;
using VALRITO.Models.Generic.Base.Data;
using VALRITO.Models.Generic.Converters;
using VALRITO.Libraries.Service.Contracts;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Service
{
    public abstract class MonitoringAgentServiceApiBase : ServiceApiBase, IMonitorAgentService
    {
        #region Constructor

        public MonitoringAgentServiceApiBase(string version, ref ApiConnection apiConnection, string currentUser, ref IServiceSettings settings, Type executingDllType) : base(version, ref apiConnection, currentUser, ref settings, executingDllType)
        {
        }

        #endregion

        #region IMonitorAgentService Implementation

        public abstract ApiCollection ExportConfiguration();
        public abstract ApiCollection ImportConfiguration(string settings);
        public abstract Source Source();

        /// <summary>
        /// Generic helper that subclasses can call from their ExportConfiguration override with
        /// their own settings type.
        /// </summary>
        public ApiCollection ExportConfiguration<T>()
        {
            try
            {
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                // Reads from the settings file on each call, so the output reflects what is stored
                // rather than any in-memory copy.
                var serviceSettings = ReadFromSettingsFileJson<T>();

                return ReturnSettingsModel(serviceSettings);
            }
            catch (Exception exception)
            {
                LogError("Failed to export configuration", exception);
                return Response_InternalServerError("500", "Error", exception.Message);
            }
        }

        private ApiCollection ReturnSettingsModel<T>(T settingsModel)
        {
            var json = SettingsToJson(settingsModel);

            return Response_Ok_WithEtag(CreateCollection_SingleOk(json));
        }

        /// <summary>
        /// Defaults to Encrypt, so protected values stay encrypted in the output unless
        /// the caller picks another mode.
        /// </summary>
        public static string SettingsToJson<T>(T settingsModel, Formatting? formatting = null, ProtectedStringConverterSettings settings = ProtectedStringConverterSettings.Encrypt)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // Serializes through a writer over the in-memory stream, passing the formatting
                // and protection mode straight through.
                WriteSettings<T>(new StreamWriter(stream), settingsModel, formatting, settings);

                // ToArray copies the whole stream content regardless of the current position, so
                // the written bytes are captured even though writing left the position at the end.
                byte[] buffer = stream.ToArray();
                return Encoding.UTF8.GetString(buffer);
            }
        }

        public static T JsonToSettings<T>(string json, ProtectedStringConverterSettings settings = ProtectedStringConverterSettings.Encrypt)
        {
            using (StreamReader stream = new StreamReader(json.GenerateStreamFromString()))
            {
                // Only Replace mode builds a replacement dictionary from a second stream over the
                // same JSON text; every other mode passes null.
                if (settings == ProtectedStringConverterSettings.Replace)
                {
                    return ReadSettings<T>(stream, settings, new ProtectedModelReplacementDictionary(json.GenerateStreamFromString()));
                }

                return ReadSettings<T>(stream, settings, null);
            }
        }

        public ApiCollection ImportConfiguration<T>(string settings)
        {
            try
            {
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                // Saving comes before reading, so the response shows the settings as read back
                // from the file rather than the raw input.
                SaveConfiguration(settings);

                var serviceSettings = ReadFromSettingsFileJson<T>();

                return ReturnSettingsModel(serviceSettings);
            }
            catch (Exception exception)
            {
                LogError("ImportConfiguration(): Failed to import configuration", exception);
                return Response_InternalServerError("500", "Error in ImportConfiguration", exception.Message);
            }
        }

        #endregion
    }
}
