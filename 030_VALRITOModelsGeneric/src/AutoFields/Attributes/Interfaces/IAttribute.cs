/*
 * Empty class that the field attribute classes derive from, giving them a common type.
 */
namespace VALRITO.Models.Generic.AutoFields.Attributes.Interfaces
{
  public class IAttribute
  {
  }
}
