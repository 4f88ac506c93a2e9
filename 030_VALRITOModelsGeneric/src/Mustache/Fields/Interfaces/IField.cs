/*
 * Describes a named field with a description and its type given as a string.
 */
namespace VALRITO.Models.Generic.Mustache.Fields.Interfaces
{
  public interface IField
  {
    string Name { get; set; }
    string Description { get; set; }
    string Type { get; set; }
  }
}
