/*
 * Bound from the ProductKey section; ExecuteXml fails unless both values are non-blank.
 */
namespace VALRITO.LDAPAdapter.WebAPI.Models.Settings
{
    public class ProductKey
    {
        public string CustomerName { get; set; }
        public string Key { get; set; }
    }
}
