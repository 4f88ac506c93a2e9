using System.Collections.Generic;
using Newtonsoft.Json;
using VALRITO.Libraries.Models.Generic.Api.Collection_Json;

namespace VALRITO.Libraries.Common.Generic
{
    public static class Jsons
    {
        /// <summary>
        /// Reads the JSON text as T. On success the object is returned, errorMessage is null and
        /// errors is empty. Otherwise default(T) is returned, errorMessage says that the value named
        /// name is not a valid T, and errors holds one Error for each problem found.
        /// </summary>
        public static T TryDeserializeObject<T>(string json, string name, out string errorMessage, out List<Error> errors)
        {
            var found = new List<Error>();
            var settings = new JsonSerializerSettings
            {
                Error = (sender, args) =>
                {
                    found.Add(new Error { Title = name, Code = args.ErrorContext.Path, Message = args.ErrorContext.Error.Message });
                    args.ErrorContext.Handled = true;
                }
            };

            var result = default(T);
            try
            {
                result = JsonConvert.DeserializeObject<T>(json, settings);
            }
            catch (JsonException e)
            {
                found.Add(new Error { Title = name, Message = e.Message });
            }

            errors = found;
            errorMessage = found.Count == 0 ? null : $"'{name}' could not be read as {typeof(T).Name}";
            return found.Count == 0 ? result : default(T);
        }
    }
}
