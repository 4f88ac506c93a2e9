/*
 * Base class for managers that send requests to Azure management endpoints through one shared
 * connection and turn JSON response bodies into typed objects with Newtonsoft.Json. Each request
 * helper calls the connection's Managment client and checks the response's Exception. On an error
 * it asks RetryAfterCheckForExpiredAuthenticationToken whether a new token was forced; if so, the
 * request is repeated once, and otherwise an ApiResponseException is thrown. GetList also follows
 * paged results until no NextLink remains.
 */
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Api.Exceptions;
using VALRITO.Libraries.Azure.Connections;
using VALRITO.Libraries.Azure.Connections.Interfaces;
using VALRITO.Libraries.Azure.Models;
using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;

namespace VALRITO.Libraries.Azure.Managers
{
    public abstract class _BaseManager
    {
        /// <summary>
        /// Holds the concrete type, so the constructor's cast throws InvalidCastException for any
        /// other IAzureApiConnection implementation.
        /// </summary>
        internal AzureApiConnection _azureApiConnection;
        bool debug = false;

        public _BaseManager(IAzureApiConnection azureApiConnection)
        {
            if (azureApiConnection == null)
            {
                // A null connection is rejected at construction, so the request helpers never need
                // to check it.
                throw new ArgumentException("azureApiConnection can not be null");
            }
            else
            {
                this._azureApiConnection = (AzureApiConnection)azureApiConnection;
            }
        }

        public bool Debug
        {
            get { return debug; }
            set
            {
                debug = value;
                // The getter reads only the local field, so a change made directly on the
                // connection's Debug is not seen here.
                _azureApiConnection.Debug = debug;
            }
        }

        //request
        internal T Post<T>(string partUrl, Flurl.QueryParamCollection queryParameters, Dictionary<string, string> headers, ApiVersion apiVersion)
        {
            // Means "a retry is pending". First failure with an expired token sets it true and
            // loops once; a second failure finds it true, skips the token check and throws. So at
            // most two requests are made.
            var success = false;

            ApiResponse apiResponse;

            //Retry once when succeded set to true (if Expired toke)
            do
            {
                apiResponse = this._azureApiConnection.Managment.HttpPost(partUrl, queryParameters, headers, apiVersion);

                if (apiResponse.Exception != null)
                {
                    if (!success && RetryAfterCheckForExpiredAuthenticationToken(apiResponse))
                    {
                        success = true;
                    }
                    else
                    {
                        throw new ApiResponseException(apiResponse);
                    }
                }
                else
                {
                    success = false;
                }
            } while (success == true);

            // Only the Exception field decides failure; any response without one is deserialized
            // as T.
            return JsonConvert.DeserializeObject<T>(apiResponse.Body);
        }

        internal T Post<T>(string partUrl, ApiVersion apiVersion)
        {
            // Sends no query parameters or extra headers.
            return this.Post<T>(partUrl, null, null, apiVersion);
        }

        internal T Get<T>(string partUrl, Flurl.QueryParamCollection queryParameters, ApiVersion apiVersion)
        {
            var success = false;

            ApiResponse apiResponse;

            //Retry once when succeded set to true (if Expired toke)
            do
            {
                // A null collection selects the HttpGet overload that takes no query parameters.
                if (queryParameters != null)
                {
                    apiResponse = this._azureApiConnection.Managment.HttpGet(partUrl, queryParameters, apiVersion);
                }
                else
                {
                    apiResponse = this._azureApiConnection.Managment.HttpGet(partUrl, apiVersion);
                }


                if (apiResponse.Exception != null)
                {
                    if (!success && RetryAfterCheckForExpiredAuthenticationToken(apiResponse))
                    {
                        success = true;
                    }
                    else
                    {
                        throw new ApiResponseException(apiResponse);
                    }
                }
                else
                {
                    success = false;
                }
            } while (success == true);

            return JsonConvert.DeserializeObject<T>(apiResponse.Body);
        }
        internal T Get<T>(string partUrl, ApiVersion apiVersion)
        {
            return this.Get<T>(partUrl, null, apiVersion);
        }

        /// <summary>
        /// Collects the Value items of every page into one list, using the same single-retry rule
        /// as Get for each page.
        /// </summary>
        internal List<T> GetList<T>(string partUrl, Flurl.QueryParamCollection queryParameters, ApiVersion apiVersion)
        {
            bool success = false;

            List<T> resultList = new List<T>();
            AzureApiResult<T> result = null;

            do
            {
                ApiResponse apiResponse = null;

                // The first pass requests partUrl. Later passes hand the previous page to HttpGet,
                // which continues from it.
                if (result == null)
                {
                    if (queryParameters != null)
                    {
                        apiResponse = this._azureApiConnection.Managment.HttpGet(partUrl, queryParameters, apiVersion);
                    }
                    else
                    {
                        apiResponse = this._azureApiConnection.Managment.HttpGet(partUrl, apiVersion);
                    }
                }
                else
                {
                    // After a token retry on a later page, result still holds the previous page,
                    // so the same next page is requested again.
                    apiResponse = this._azureApiConnection.Managment.HttpGet(result);
                }

                // The loop condition is checked right after this branch. When a retry is pending,
                // it short-circuits before reading result.NextLink, so a failed first page (result
                // still null) does not dereference null.
                if (apiResponse.Exception != null)
                {
                    if (!success && RetryAfterCheckForExpiredAuthenticationToken(apiResponse))
                    {
                        success = true;
                    }
                    else
                    {
                        throw new ApiResponseException(apiResponse);
                    }
                }
                else
                {
                    // Resetting here gives every page its own one retry. Example: three pages, the
                    // first two carrying NextLink, take three requests, or four if one page hits
                    // an expired token.
                    success = false;
                    result = JsonConvert.DeserializeObject<AzureApiResult<T>>(apiResponse.Body);

                    if (result == null)
                    {
                        // A body that deserializes to null ends paging and returns the items
                        // gathered so far.
                        break;
                    }
                    else
                    {
                        resultList.AddRange(result.Value);
                    }
                }

            } while (success || !string.IsNullOrWhiteSpace(result.NextLink));

            return resultList;
        }
        internal List<T> GetList<T>(string partUrl, ApiVersion apiVersion)
        {
            return this.GetList<T>(partUrl, null, apiVersion);
        }

        /// <summary>
        /// Unlike Get, this never repeats the request. If the token was refreshed, it falls through
        /// and returns default(T), which is null for reference types.
        /// </summary>
        internal T GetExplicitType<T>(string partUrl, Flurl.QueryParamCollection queryParameters, ApiVersion apiVersion)
        {
            ApiResponse apiResponse;
            if(queryParameters != null)
            {
                apiResponse = this._azureApiConnection.Managment.HttpGet(partUrl, queryParameters, apiVersion);
            }
            else
            {
                apiResponse = this._azureApiConnection.Managment.HttpGet(partUrl, apiVersion);
            }

            if (apiResponse.Exception != null)
            {
                if (!RetryAfterCheckForExpiredAuthenticationToken(apiResponse))
                {
                    throw new ApiResponseException(apiResponse);
                }
            }
            else
            {
                return JsonConvert.DeserializeObject<T>(apiResponse.Body);
            }

            return default(T);
        }
        internal T GetExplicitType<T>(string partUrl, ApiVersion apiVersion)
        {
            return this.GetExplicitType<T>(partUrl, null, apiVersion);
        }

        /// <summary>
        /// Returns true only for a 401 that has a WWW-Authenticate header and a JSON body whose
        /// error.code is "ExpiredAuthenticationToken". Before returning true, it forces a new
        /// management token as a side effect.
        /// </summary>
        private bool RetryAfterCheckForExpiredAuthenticationToken(ApiResponse apiResponse)
        {
            //Check if should retry because of an "Expired" authentication token
            if (apiResponse.StatusCode == HttpStatusCode.Unauthorized && apiResponse.Headers.ContainsKey("WWW-Authenticate"))
            {
                try
                {
                    // Parsed as dynamic, so a body without error or code throws at runtime. The
                    // empty catch below turns that, or any parse failure, into false.
                    dynamic oError = JsonConvert.DeserializeObject<dynamic>(apiResponse.Body);
                    if (oError.error.code == "ExpiredAuthenticationToken")
                    {
                        //New request
                        this._azureApiConnection.Managment.ForceNewAuthenticationToken(AzureApiType.Managment);
                        return true;
                    }
                }
                catch
                { }
            }

            return false;
        }
    }
}
