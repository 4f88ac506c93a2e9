/*
 * A hyperlink with a required address and relation, plus an optional display name.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Models.Generic.Api.Collection_Json
{
  public class Link
  {
    [Required]
    public Uri Href { get; set; }

    [Required]
    public string Rel { get; set; }

    public string Name { get; set; }
  }
}
