/*
 * Holds one CustomerName and Key pair; Startup binds a list of these from ProductKeys.
 */
namespace Gallerel.LDAP.WebAPI.Models.AppSettings
{
    public class ProductKey
    {
        public string CustomerName { get; set; }
        public string Key { get; set; }
    }
}
