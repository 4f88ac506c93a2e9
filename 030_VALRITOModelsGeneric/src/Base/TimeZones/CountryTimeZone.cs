/*
 * Links a country name and its ISO 3166 code to one StandardTimeZone. DefaultTimeZones builds its
 * country table from these, and no value is validated here.
 */
namespace VALRITO.Models.Generic.Base.TimeZones
{
    public class CountryTimeZone
    {
        public CountryTimeZone(string country, string iso3166, StandardTimeZone standardTimeZone)
        {
            Country = country;
            ISO3166 = iso3166;
            StandardTimeZone = standardTimeZone;
        }

        public string Country { get; set; }

        public string? ISO3166 { get; set; }

        public StandardTimeZone? StandardTimeZone { get; set; }
    } // END public class CountryTimeZone
}

//END namespace VALRITO.Models.Generic.Base.TimeZones
