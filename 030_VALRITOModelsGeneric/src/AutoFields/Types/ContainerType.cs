/*
 * Container kinds for grouping form fields: tab (0) or accordion (1).
 */
namespace VALRITO.Models.Generic.AutoFields.Types
{
  public enum ContainerType
  {
    tab,
    accordion,
  }
}
