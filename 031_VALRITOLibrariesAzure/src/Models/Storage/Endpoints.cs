/*
 * Holds the account's endpoint addresses as strings, one per service key; DFS maps from the
 * lowercase dfs key, and any service with no key in the JSON stays null.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Storage
{
    public class Endpoints
    {
        [JsonProperty("blob")]
        public string Blob { get; set; }

        [JsonProperty("dfs")]
        public string DFS { get; set; }

        [JsonProperty("file")]
        public string File { get; set; }

        [JsonProperty("queue")]
        public string Queue { get; set; }

        [JsonProperty("table")]
        public string Table { get; set; }

        [JsonProperty("web")]
        public string Web { get; set; }

    }
}
