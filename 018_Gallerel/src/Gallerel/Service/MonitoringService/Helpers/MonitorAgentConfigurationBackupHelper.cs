/*
 * Fetches an agent's exported configuration over HTTP, either directly or through a Service Bus
 * relay. Both methods report WebException failures in the returned ServerData instead of throwing.
 * Each method appends the export suffix to the agent URL and sends a conditional request using the
 * ETag kept in ETagStore for that URL. Each also stores any new ETag from a successful response,
 * so a configuration the server reports as unchanged returns as a NotModified status code with the
 * exception attached. Timeouts are given by the agent in seconds and default to 120.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using VALRITO.Libraries.Api.Extensions;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Models.Generic.Api.Collection_Json;
using VALRITO.Libraries.Utils.Extensions;
using VALRITO.Libraries.Utils.Helpers;
using Newtonsoft.Json;
using log4net;

namespace Gallerel.Service.MonitoringService.Helpers
{
	public class MonitorAgentConfigurationBackupHelper
	{
		private const string EXPORTCONFIGURATION = "exportconfiguration";
		private static readonly ILog log = LogManager.GetLogger("MonitorAgentConfigurationBackupHelper");
		/// <summary>
		/// Read only by the relay method, which sends the stored ETag only while this shared
		/// counter is zero.
		/// </summary>
		public static int requestTries = 0;

		public static ServerData RequestMethodDefault(MonitorAgent source)
		{

			var serviceUrl = source.ServiceURL;

			// Ensures a single slash before the suffix, so a URL ending in /api becomes
			// .../api/exportconfiguration. An empty ServiceURL makes Last throw.
			if (serviceUrl.Last() != '/')
			{
				serviceUrl = $"{serviceUrl}/";
			}

			serviceUrl = $"{serviceUrl}{EXPORTCONFIGURATION}";

			log.Debug($"Requesting data from URL: '{serviceUrl}'");

			var serverData = new ServerData();

			var httpWebRequest = (HttpWebRequest)WebRequest.Create(serviceUrl);

			// The full export URL is the ETagStore key, so the same agent written as two different
			// URLs gets two separate entries.
			var eTag = ETagStore.GetValue(serviceUrl);

			if (!string.IsNullOrEmpty(eTag))
			{
				httpWebRequest.Headers.Set("If-None-Match", eTag);
			}
			else
			{
				httpWebRequest.Headers.Set("If-None-Match", null);
			}
			

			// A missing, zero or negative timeout falls back to 120 seconds. For example, 30
			// becomes 30000 ms.
			if (source.Timeout != null && source.Timeout > 0)
			{
				log.Debug(string.Format("Request Timeout: {0} Seconds", source.Timeout.Value));
				httpWebRequest.Timeout = (int)SecondsToMilliseconds(source.Timeout.Value);
			}
			else
			{
				httpWebRequest.Timeout = (int)SecondsToMilliseconds(120);// 120 seconds
			}

			if (source.AuthenticationEnabled)
			{
				httpWebRequest.Headers.Set("X-ApiKey", source.AuthenticationKey);
			}

			try
			{
				// When the server answers 304 for a matching ETag, GetResponse raises it as a
				// WebException, which is handled below.
				var webResponse = httpWebRequest.GetResponse();

				string result;
				
				using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
				{
					result = streamReader.ReadToEnd();

					// The body is a Collection+JSON document that is unwrapped here to a string;
					// the relay method returns the raw body instead.
					var apiCollection = JsonConvert.DeserializeObject<ApiCollection>(result);
					var agentResult = apiCollection.ToObject<string>();

					var newETag = webResponse.Headers.Get("ETag");

					if (!string.IsNullOrEmpty(newETag))
					{
						log.Debug($"ETag found: {newETag}");
						ETagStore.AddOrUpdate(serviceUrl, newETag);
					}
					else
					{
						log.Debug("Empty ETag found. Reason: This might be the initial call to server.");
					}

					serverData.HttpStatusCode = HttpStatusCode.OK;
					serverData.Result = agentResult;
				}
			}
			catch (WebException webException)
			{
				// Failures with no HTTP response, such as timeouts or connection errors, leave
				// HttpStatusCode at its default and only record the exception.
				if (webException.Response is HttpWebResponse)
				{
					var errorResponseStatusCode = ((HttpWebResponse)webException.Response).StatusCode;

					// 400 and 404 are treated as an agent that does not support export and are
					// only warned about. 304 is not logged, but its status and exception are still
					// returned.
					if (errorResponseStatusCode == HttpStatusCode.BadRequest || errorResponseStatusCode == HttpStatusCode.NotFound)
					{
						log.Warn($"StatusCode '{errorResponseStatusCode}' indicates that the export is not supported by the agent: '{source.Name}'");
					}
					else if (errorResponseStatusCode != HttpStatusCode.NotModified)
					{
						log.Error($"Exception while requesting data. StatusCode: {errorResponseStatusCode}. Exception: {webException}, Agent: '{source.Name}'");

						if (errorResponseStatusCode == HttpStatusCode.Unauthorized)
						{
							log.Error($"Response status code: {errorResponseStatusCode}, Agent: '{source.Name}'");
						}

					}

					serverData.HttpStatusCode = errorResponseStatusCode;
				}
				else
				{
					log.Error($"WebException thrown. Status {webException.Status}.");
				}

				serverData.Exception = webException;
			}

			return serverData;
		}

		public static ServerData RequestMethodServiceBusRelay(MonitorAgent source)
		{
			// All three credentials are parsed from the single AuthenticationKey string. The API
			// key is sent only when AuthenticationEnabled is set.
			var sasKeyName = source.AuthenticationKey.GetServiceBusRelayAuthenticationValue("SharedAccessKeyName");
			var sasKeyValue = source.AuthenticationKey.GetServiceBusRelayAuthenticationValue("SharedAccessKey");
			var apikeyValue = source.AuthenticationKey.GetServiceBusRelayAuthenticationValue("AuthenticationKey");

			// A new SAS token is built for each call and sent as the Authorization header.
			var token = ServiceBusRelayHelper.CreateToken(source.ServiceURL, sasKeyName, sasKeyValue); // Uncached in this scenario.

			var serviceUrl = source.ServiceURL;

			if (serviceUrl.Last() != '/')
			{
				serviceUrl = $"{serviceUrl}/";
			}

			serviceUrl = $"{serviceUrl}{EXPORTCONFIGURATION}";

			log.Debug($"Requesting data from URL: '{serviceUrl}'");

			var serverData = new ServerData();

			var httpWebRequest = (HttpWebRequest)WebRequest.Create(serviceUrl);
			httpWebRequest.Headers.Set(HttpRequestHeader.Authorization, token);

			var eTag = ETagStore.GetValue(serviceUrl);

			if (eTag != null && !string.IsNullOrEmpty(eTag) && requestTries == 0)
			{
				httpWebRequest.Headers.Set("If-None-Match", eTag);
			}
			else
			{
				httpWebRequest.Headers.Set("If-None-Match", null);
			}

			if (source.Timeout != null && source.Timeout > 0)
			{
				log.Debug(string.Format("Request Timeout: {0} Seconds", source.Timeout.Value));
				httpWebRequest.Timeout = (int)SecondsToMilliseconds(source.Timeout.Value);
			}
			else
			{
				httpWebRequest.Timeout = (int)SecondsToMilliseconds(120);// 120 seconds
			}

			if (source.AuthenticationEnabled)
			{
				httpWebRequest.Headers.Set("X-ApiKey", apikeyValue);
			}

			try
			{
				var webResponse = httpWebRequest.GetResponse();
				var result = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();

				var newETag = webResponse.Headers.Get("ETag");
				if (!string.IsNullOrEmpty(newETag))
				{
					log.Debug($"ETag found: {newETag}");
					ETagStore.AddOrUpdate(serviceUrl, newETag);
				}
				else
				{
					log.Debug("Empty ETag found. Reason: This might be the initial call to server.");
				}

				serverData.HttpStatusCode = HttpStatusCode.OK;
				serverData.Result = result;
			}
			catch (WebException webException)
			{
				if (webException.Response is HttpWebResponse)
				{
					var errorResponseStatusCode = ((HttpWebResponse)webException.Response).StatusCode;

					// Unlike the direct method, only 400 counts as unsupported here and is logged
					// at Debug level; a 404 falls into the error branch.
					if (errorResponseStatusCode == HttpStatusCode.BadRequest)
					{
						log.Debug($"StatusCode {errorResponseStatusCode} indicates that export is not supported by the agent: '{source.Name}'");
					}
					else if (errorResponseStatusCode != HttpStatusCode.NotModified)
					{
						log.Error($"Exception while requesting data. StatusCode: {errorResponseStatusCode}", webException);

						if (errorResponseStatusCode == HttpStatusCode.Unauthorized)
						{
							log.Error($"Response status code: {errorResponseStatusCode}, Agent: '{source.Name}'", webException);
						}
					}

					serverData.HttpStatusCode = errorResponseStatusCode;
				}
				else
				{
					log.Error($"WebException thrown, Agent: '{source.Name}'. Status {webException.Status}.");
				}

				serverData.Exception = webException;
			}

			return serverData;
		}


		/// <summary>
		/// Uses integer multiplication, so 120 gives 120000. The callers cast the result back to
		/// int for the request timeout.
		/// </summary>
		private static double SecondsToMilliseconds(int seconds)
		{
			return seconds * 1000;
		}
	}
}
