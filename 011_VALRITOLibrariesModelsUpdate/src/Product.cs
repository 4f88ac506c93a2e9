/*
 * A product record: numeric id, customer full and short names, a product key and a Database.
 */
using VALRITO.Libraries.Models.Update.Types;

namespace VALRITO.Libraries.Models.Update
{
  public class Product
  {
    public int ProductId { get; set; }
    public string CustomerName { get; set; }
    public string ShortCustomerName { get; set; }
    public string ProductKey { get; set; }
    public Database Database { get; set; }
  }
}
