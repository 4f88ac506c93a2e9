/*
 * Pairs a suggested value with its descriptive text.
 */
namespace VALRITO.Libraries.Models.Update
{
  using System;

  [Serializable]
  public class AutocompleteInformation
  {
    public string Value { get; set; }
    public string Description { get; set; }
  }
}
