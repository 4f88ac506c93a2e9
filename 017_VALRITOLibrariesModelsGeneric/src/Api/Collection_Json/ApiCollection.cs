using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using VALRITO.Libraries.Models.Generic.Converters;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.Api.Collection_Json
{
	/// <summary>
	/// JSON hypertext type for collections of resources. 
	/// Defines a format and interaction model based on this format for retrieving and updating data amongst multiple related documents.
	/// Based on Collection+JSON 1.0
	/// https://jsonformatter.org/DeSerializeObject/
	/// </summary>
	public class ApiCollection
    {
        /// <summary>
        /// Api Model: opjects, error and pagination are optional - At least 1 must exist!
        /// </summary>
        [Required]
        public Collection Collection { get; set; }

        /// <summary>
        /// Shared settings keep dates as UTC ISO text and skip reference loops on both serialize
        /// and deserialize.
        /// </summary>
        private static JsonSerializerSettings JSettings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.DateTimeOffset,
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc
            //Ignores circular references!
            ,ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        /// <summary>
        /// Converts to object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>``0.</returns>
        public T ToObject<T>()
        {
            // Discards the pagination.
            return ToObject<T>(out var pagination);
        }

        /// <summary>
        /// Converts to object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pagination">The pagination.</param>
        /// <returns>``0.</returns>
        public T ToObject<T>(out Pagination pagination)
        {
            // Generic T, such as a list, gets all item data. No items yield an empty list rather
            // than null.
            if (typeof(T).IsGenericType)
            {
                List<dynamic> tmpList = new List<dynamic>();
                Collection.Items?.ForEach(x => tmpList.Add(x.Data));

                pagination = Collection.Pagination;
                // Round-trips through JSON to map the dynamic data onto T.
                return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(tmpList, JSettings), JSettings);
            }

            // Non-generic T needs exactly one item; zero or several return default(T).
            if (Collection.Items != null && Collection.Items.Count == 1)
            {
                pagination = Collection.Pagination;
                return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(Collection.Items.FirstOrDefault().Data, JSettings), JSettings);
            }
            else
            {
                pagination = Collection.Pagination;
                // Pagination is still passed out when no object is produced.
                return default(T);
            }
        }

        /// <summary>
        /// Returns this Model as a bool
        /// </summary>
        /// <returns>Serialized as a bool</returns>
        public bool ToBolean()
        {
            // Gives false when there is not exactly one item.
            return ToObject<bool>(out var pagination);
        }
    }
}
