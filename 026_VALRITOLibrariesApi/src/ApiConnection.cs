using System;
using VALRITO.Libraries.Models.Generic.Artifacts;

namespace VALRITO.Libraries.Api
{
    /// <summary>
    /// Address and X-ApiKey of one service API endpoint.
    /// </summary>
    public class ApiConnection
    {
        public ApiConnection(Artifact artifact)
            : this(artifact.Uri, artifact.XApiKey)
        {
        }

        /// <summary>
        /// Reads a connection string such as "URI=http://host/api;X-ApiKey=key". Names ignore case
        /// and only the first '=' of a part splits, so values may hold '='.
        /// </summary>
        public ApiConnection(string connectionString)
        {
            foreach (var part in (connectionString ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = part.Split(new[] { '=' }, 2);
                var value = pair.Length > 1 ? pair[1].Trim() : string.Empty;

                if (string.Compare(pair[0].Trim(), "URI", true) == 0)
                    Uri = value;
                else if (string.Compare(pair[0].Trim(), "X-ApiKey", true) == 0)
                    XApiKey = value;
            }
        }

        public ApiConnection(string uri, string xApiKey)
        {
            Uri = uri;
            XApiKey = xApiKey;
        }

        public string Uri { get; set; }

        public ApiKey XApiKey { get; set; }

        /// <summary>
        /// Replaces the key with a new random one; callers store it where clients read it.
        /// </summary>
        public void GenerateNewXApiKey()
        {
            var apiKey = new ApiKey();
            apiKey.GenerateNew();
            XApiKey = apiKey;
        }
    }
}
