/*
 * License key kinds, with Trial fixed at 0 and the rest following as 1 to 3.
 */
namespace VALRITO.Models.Generic.ProductSecurity
{
  public enum SerialKeyType
  {
    Trial = 0,

    Full,

    Rental,

    Developer
  }
}
