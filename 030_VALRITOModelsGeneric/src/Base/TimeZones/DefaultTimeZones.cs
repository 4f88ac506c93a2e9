/*
 * Built-in table of five fixed-offset time zones and the countries mapped to them. The zones are
 * public static fields, initialised before either method first runs. Both lists hand out those
 * same instances, so changing a property on a returned zone changes it for every caller and every
 * country entry. Each call builds a fresh list, so callers can add or remove items without
 * touching the defaults.
 */
using System;
using System.Collections.Generic;

namespace VALRITO.Models.Generic.Base.TimeZones
{
    public static class DefaultTimeZones
    {
        /// <summary>
        /// Returns the five zones in ascending UtcOffset order, from GMT at zero up to New Zealand
        /// at twelve hours.
        /// </summary>
        public static List<StandardTimeZone> GetDefaultTimeZones()
        {
            return new List<StandardTimeZone>()
            {
                GMT_StandardTime,
                W_Europe_StandardTime,
                FLE_StandardTime,
                AUS_Eastern_StandardTime,
                New_Zealand_StandardTime
            };
        }

        /// <summary>
        /// Countries are listed alphabetically by name. Jan Mayen and Svalbard share the code SJ,
        /// so a lookup by ISO3166 alone can match two entries.
        /// </summary>
        public static List<CountryTimeZone> GetDefaultCountryTimeZones()
        {
            return new List<CountryTimeZone>()
            {
                new CountryTimeZone("Åland Islands", "AX", FLE_StandardTime),
                new CountryTimeZone("Andorra", "AD", W_Europe_StandardTime),
                new CountryTimeZone("Australia", "AU", AUS_Eastern_StandardTime),
                new CountryTimeZone("Austria", "AT", W_Europe_StandardTime),
                new CountryTimeZone("Bulgaria", "BG", FLE_StandardTime),
                new CountryTimeZone("Estonia", "EE", FLE_StandardTime),
                new CountryTimeZone("Faroe Islands", "FO", GMT_StandardTime),
                new CountryTimeZone("Finland", "FI", FLE_StandardTime),
                new CountryTimeZone("Germany", "DE", W_Europe_StandardTime),
                new CountryTimeZone("Gibraltar", "GI", W_Europe_StandardTime),
                new CountryTimeZone("Guernsey", "GG", GMT_StandardTime),
                new CountryTimeZone("Ireland", "IE", GMT_StandardTime),
                new CountryTimeZone("Italy", "IT", W_Europe_StandardTime),
                new CountryTimeZone("Jan Mayen", "SJ", W_Europe_StandardTime),
                new CountryTimeZone("Jersey", "JE", GMT_StandardTime),
                new CountryTimeZone("Latvia", "LV", FLE_StandardTime),
                new CountryTimeZone("Liechtenstein", "LI", W_Europe_StandardTime),
                new CountryTimeZone("Luxembourg", "LU", W_Europe_StandardTime),
                new CountryTimeZone("Malta", "MT", W_Europe_StandardTime),
                new CountryTimeZone("Man, Isle of", "IM", GMT_StandardTime),
                new CountryTimeZone("Monaco", "MC", W_Europe_StandardTime),
                new CountryTimeZone("Netherlands", "NL", W_Europe_StandardTime),
                new CountryTimeZone("New Zealand", "NZ", New_Zealand_StandardTime),
                new CountryTimeZone("Norway", "NO", W_Europe_StandardTime),
                new CountryTimeZone("Portugal", "PT", GMT_StandardTime),
                new CountryTimeZone("San Marino", "SM", W_Europe_StandardTime),
                new CountryTimeZone("Svalbard", "SJ", W_Europe_StandardTime),
                new CountryTimeZone("Sweden", "SE", W_Europe_StandardTime),
                new CountryTimeZone("Switzerland", "CH", W_Europe_StandardTime),
                new CountryTimeZone("Ukraine", "UA", FLE_StandardTime),
                new CountryTimeZone("United Kingdom", "GB", GMT_StandardTime),
                new CountryTimeZone("Vatican City", "VA", W_Europe_StandardTime),
        };
        }

        /// <summary>
        /// Ids use the Windows time zone id names. Offsets are standard time only, with no
        /// daylight-saving adjustment anywhere in this table. The fields are not readonly, so
        /// reassigning one affects lists built afterwards but not lists already returned.
        /// </summary>
        public static StandardTimeZone GMT_StandardTime = new StandardTimeZone("GMT Standard Time", new TimeSpan(0, 0, 0), "Dublin, Edinburgh, Lisbon, London");
        public static StandardTimeZone W_Europe_StandardTime = new StandardTimeZone("W. Europe Standard Time", new TimeSpan(1, 0, 0), "Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna");
        public static StandardTimeZone FLE_StandardTime = new StandardTimeZone("FLE Standard Time", new TimeSpan(2, 0, 0), "Helsinki, Kyiv, Riga, Sofia, Tallinn, Vilnius");
        public static StandardTimeZone AUS_Eastern_StandardTime = new StandardTimeZone("AUS Eastern Standard Time", new TimeSpan(10, 0, 0), "Canberra, Melbourne, Sydney");
        public static StandardTimeZone New_Zealand_StandardTime = new StandardTimeZone("New Zealand Standard Time", new TimeSpan(12, 0, 0), "Auckland, Wellington");
    }
}
