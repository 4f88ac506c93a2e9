/*
 * Turns a Collection+Json envelope into a typed value. It serializes the item Data back to JSON
 * and deserializes that as T, and it always passes back the collection's Pagination. A generic T
 * receives all items as an array; any other T receives only a lone item.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Newtonsoft.Json;

namespace VALRITO.Models.Generic.Api.Collection_Json
{
  /// <summary>
  /// Collection+Json format
  /// </summary>
  public class ApiCollection
  {
    [Required]
    public Collection Collection { get; set; }

    /// <summary>
    /// Convert JSON to specific Object
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public T ToObject<T>()
    {
      Pagination pagination;
      return ToObject<T>(out pagination);
    }

    /// <summary>
    /// Convert JSON to specific Object
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public T ToObject<T>(out Pagination pagination)
    {
      // Any generic T takes this path, not only lists. For example, three items become a
      // three-element JSON array, and null Items become "[]".
      if (typeof(T).IsGenericType) //List etc.
      {
        var items = new List<object>();
        if (Collection.Items != null)
          Collection.Items.ForEach(x => items.Add(x.Data));

        pagination = Collection.Pagination;

        return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(items));
      }
      else //Single object
      {
        // Zero items or several items yield default(T), for example false for ToBolean.
        if ((Collection.Items != null) && (Collection.Items.Count == 1))
        {
          pagination = Collection.Pagination;

          return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(Collection.Items.FirstOrDefault().Data));
        }

        pagination = Collection.Pagination;

        return default(T);
      }
    }

    public bool ToBolean()
    {
      Pagination pagination;
      return ToObject<bool>(out pagination);
    }
  }
}
