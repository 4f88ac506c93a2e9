/*
 * Stores an integration's landscape layout as a JSON string in Positions and converts it to and
 * from a list of IntegrationLandscapePosition objects. SetPositions writes the list through
 * Newtonsoft using the short JSON names declared on the position class. TryGetPositions first
 * tries a typed deserialization. When that throws, it walks the raw JSON array token by token, so
 * values such as "12px" can still be read. Neither method lets an exception escape, and each
 * reports failure through its bool result.
 */
using System;
using System.Collections.Generic;
using System.Data.Services.Common;
using System.Text.RegularExpressions;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    [DataServiceKey("IntegrationLandscapeId")]
    public class IntegrationLandscape : ConfigActiveDeletedItem
    {
        public IntegrationLandscape()
        {
            IsActive = true;
        }

        public int? IntegrationLandscapeId { get; set; }
        public IntegrationLandscapeDisplayMode DisplayMode { get; set; }
        /// <summary>
        /// Holds the JSON array that SetPositions writes and TryGetPositions reads, and this class
        /// keeps the layout only in this string.
        /// </summary>
        public string Positions { get; set; }

        public Integration Integration { get; set; }

        /// <summary>
        /// Serializes the whole list into Positions. Height, Width and Properties are left out of
        /// the JSON when null because of their DefaultValueHandling.Ignore setting. On an exception
        /// Positions keeps its previous value and the method returns false.
        /// </summary>
        public bool SetPositions(List<IntegrationLandscapePosition> integrationLandscapePositions)
        {
            try
            {
                Positions = JsonConvert.SerializeObject(integrationLandscapePositions);
                return true;
            }
            catch
            {
                // ignored
                return false;
            }
        }

        public bool TryGetPositions(out List<IntegrationLandscapePosition> integrationLandscapePositions)
        {
            try
            {
                // This typed read succeeds only when every value already has its declared JSON
                // type, for example x given as the number 12.
                integrationLandscapePositions =
                    JsonConvert.DeserializeObject<List<IntegrationLandscapePosition>>(Positions);
                return true;
            }
            catch (Exception)
            {
                // This lenient read is reached only when the typed read throws, for instance when
                // x is the string "12px". It rebuilds each object by hand and skips values it
                // cannot read instead of failing.
                try
                {
                    // JArray.Parse throws when Positions does not hold a JSON array, and that ends
                    // in the null, false result below.
                    var jsonArray = JArray.Parse(Positions);
                    var list = new List<IntegrationLandscapePosition>();

                    foreach (var jToken in jsonArray)
                    {
                        // Elements that are not objects, and empty objects, add no entry, so the
                        // result can be shorter than the JSON array.
                        if (jToken.HasValues && jToken.Type == JTokenType.Object)
                        {
                            var integrationLandscapePosition = new IntegrationLandscapePosition();

                            // Properties are visited in order and matched by name through
                            // Strings.Compare, and names that match no branch are ignored.
                            var prop = jToken.First;
                            while (prop != null)
                            {
                                if (prop.Type == JTokenType.Property)
                                {
                                    var jProperty = (JProperty) prop;
                                    if (jProperty.HasValues)
                                    {
                                        // id and type are taken only when the JSON value is an
                                        // integer; any other value type leaves the default of
                                        // zero.
                                        if (Strings.Compare(jProperty.Name, "id"))
                                        {
                                            if (jProperty.Value.Type == JTokenType.Integer)
                                                integrationLandscapePosition.Id = (int) jProperty.Value;
                                        }
                                        else if (Strings.Compare(jProperty.Name, "type"))
                                        {
                                            // The integer is cast to RepositoryTypes with no range
                                            // check, so a number outside the enum's named values
                                            // is kept as it is.
                                            if (jProperty.Value.Type == JTokenType.Integer)
                                                integrationLandscapePosition.Type = (RepositoryTypes) (int) jProperty.Value;
                                        }
                                        else if (Strings.Compare(jProperty.Name, "x"))
                                        {
                                            // A string value goes through
                                            // TryGetIntValueFromString, so "12px" gives Left = 12.
                                            // A plain integer is used directly. A string with no
                                            // leading number leaves Left unchanged, because the
                                            // integer branch does not match a string token.
                                            if (jProperty.Value.Type == JTokenType.String &&
                                                TryGetIntValueFromString((string) jProperty.Value, out var intValue))
                                                integrationLandscapePosition.Left = intValue;
                                            else if (jProperty.Value.Type == JTokenType.Integer)
                                                integrationLandscapePosition.Left = (int) jProperty.Value;
                                        }
                                        else if (Strings.Compare(jProperty.Name, "y"))
                                        {
                                            // Same string-or-integer rules as x, with the result
                                            // stored in Top.
                                            if (jProperty.Value.Type == JTokenType.String &&
                                                TryGetIntValueFromString((string) jProperty.Value, out var intValue))
                                                integrationLandscapePosition.Top = intValue;
                                            else if (jProperty.Value.Type == JTokenType.Integer)
                                                integrationLandscapePosition.Top = (int) jProperty.Value;
                                        }
                                        else if (Strings.Compare(jProperty.Name, "width"))
                                        {
                                            // This branch matches the property name width and the
                                            // next one matches height, and both follow the same
                                            // string-or-integer rules as x.
                                            if (jProperty.Value.Type == JTokenType.String &&
                                                TryGetIntValueFromString((string) jProperty.Value, out var intValue))
                                                integrationLandscapePosition.Width = intValue;
                                            else if (jProperty.Value.Type == JTokenType.Integer)
                                                integrationLandscapePosition.Width = (int) jProperty.Value;
                                        }
                                        else if (Strings.Compare(jProperty.Name, "height"))
                                        {
                                            if (jProperty.Value.Type == JTokenType.String &&
                                                TryGetIntValueFromString((string) jProperty.Value, out var intValue))
                                                integrationLandscapePosition.Height = intValue;
                                            else if (jProperty.Value.Type == JTokenType.Integer)
                                                integrationLandscapePosition.Height = (int) jProperty.Value;
                                        }
                                        else if (Strings.Compare(jProperty.Name, "properties"))
                                        {
                                            // properties must be an array of single-entry objects.
                                            // For example, [{"color":"red"},{"size":"2"}] gives
                                            // color=red and size=2, while a non-array value leaves
                                            // the new dictionary empty.
                                            if (jProperty.HasValues)
                                            {
                                                integrationLandscapePosition.Properties =
                                                    new Dictionary<string, string>();

                                                var entryProp = (jProperty.Value as JArray)?.First;
                                                while (entryProp != null)
                                                {
                                                    if (entryProp.Type == JTokenType.Object)
                                                    {
                                                        var innerObject = (JObject) entryProp;
                                                        if (innerObject.HasValues)
                                                        {
                                                            // Only the first property of each entry object is
                                                            // read, and further properties in the same object
                                                            // are ignored.
                                                            var o = innerObject.First;
                                                            if (o.Type == JTokenType.Property)
                                                            {
                                                                var p = (JProperty) o;

                                                                // Dictionary.Add throws on a repeated key, which
                                                                // aborts the whole lenient read and makes the method
                                                                // return false.
                                                                integrationLandscapePosition.Properties.Add(p.Name,
                                                                    (string) p.Value);
                                                            }
                                                        }
                                                    }

                                                    entryProp = entryProp.Next;
                                                }
                                            }
                                        }
                                    }
                                }

                                prop = prop.Next;
                            }


                            // The position is added even when no property matched, so an object
                            // with only unknown names gives a position with default values.
                            list.Add(integrationLandscapePosition);
                        }
                    }

                    integrationLandscapePositions = list;
                    return true;
                }
                catch (Exception)
                {
                    // ignored
                }

                // Reached only when the lenient read also throws, and the caller then gets null
                // and false.
                integrationLandscapePositions = null;
                return false;
            }
        }

        /// <summary>
        /// Reads a leading run of digits, which may start with a minus sign, followed by an
        /// optional px suffix. The pattern is anchored only at the start, so "12.5px" gives 12 and
        /// "40em" gives 40, while "px12" fails. A digit run too large for int makes int.Parse
        /// throw, which ends the lenient read with false.
        /// </summary>
        private static bool TryGetIntValueFromString(string strValue, out int result)
        {
            var m = Regex.Match(strValue, @"^(?<value>-{0,1}\d+)(px){0,1}");

            if (m.Success)
            {
                result = int.Parse(m.Groups["value"].Value);
                return true;
            }

            result = 100;
            return false;
        }

        public override int? GetItemId()
        {
            return IntegrationLandscapeId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.IntegrationLandscape;
        }
    }

    /// <summary>
    /// A layout entry whose JsonProperty names define the compact JSON keys that SetPositions
    /// writes and the typed read of TryGetPositions expects.
    /// </summary>
    public class IntegrationLandscapePosition
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("type")]
        public RepositoryTypes Type { get; set; }

        [JsonProperty("x")]
        public int Left { get; set; }

        [JsonProperty("y")]
        public int Top { get; set; }

        /// <summary>
        /// A null Height or Width is left out when written, and a missing h or w reads back as
        /// null.
        /// </summary>
        [JsonProperty("h", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? Height { get; set; }

        [JsonProperty("w", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? Width { get; set; }

        [JsonProperty("properties", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Dictionary<string, string> Properties { get; set; }
    }
}
