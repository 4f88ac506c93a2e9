/*
 * One collection entry: its address, a Data payload that ApiCollection deserializes, and related
 * links.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Models.Generic.Api.Collection_Json
{
  public class Item
  {
    [Required]
    public Uri Href { get; set; }

    public object Data { get; set; }

    public List<Link> Links { get; set; }
  }
}
