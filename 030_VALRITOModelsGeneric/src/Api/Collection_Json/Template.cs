/*
 * Holds the template data list, under a lowercase property name.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Models.Generic.Api.Collection_Json
{
  public class Template
  {
    [Required]
    public List<object> data { get; set; }
  }
}
