/*
 * Field value kinds Object, Bool, Int and String, numbered 0 to 3.
 */
namespace VALRITO.Models.Generic.Mustache.Fields
{
  public enum FieldType
  {
    // 0
    Object,

    // 1
    Bool,

    // 2
    Int,

    // 3
    String
  }
}
