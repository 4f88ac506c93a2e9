/*
 * Region details: geography group, coordinates, paired regions, physical location, category and
 * type, all read from camelCase JSON keys.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VALRITO.Libraries.Azure.Models.Subscriptions
{
    public class LocationMetadata
    {
        [JsonProperty("geographyGroup")]
        public string GeographyGroup { get; set; }

        /// <summary>
        /// Latitude and longitude stay strings, so callers parse them, for example with an
        /// invariant culture, before doing any arithmetic.
        /// </summary>
        [JsonProperty("latitude")]
        public string Latitude { get; set; }

        [JsonProperty("longitude")]
        public string Longitude { get; set; }

        [JsonProperty("pairedRegion")]
        public List<LocationPairedRegion> PairedRegion { get; set; }

        [JsonProperty("physicalLocation")]
        public string PhysicalLocation { get; set; }

        [JsonProperty("regionCategory")]
        public string RegionCategory { get; set; }

        [JsonProperty("regionType")]
        public string RegionType { get; set; }
    }
}
