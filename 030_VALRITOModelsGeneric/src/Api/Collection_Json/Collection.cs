/*
 * Holds a Collection+Json body: version and address, items, links, queries, an optional template,
 * pagination and error. ApiCollection reads Items and Pagination from it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Models.Generic.Api.Collection_Json
{
  public class Collection
  {
    public Collection()
    {
    }

    /// <summary>
    /// Assigns each argument as given, so passed lists are shared rather than copied, and nulls
    /// stay null.
    /// </summary>
    public Collection(string version, Uri href, List<Item> items, List<Link> links, List<Object> queries, Template template, Pagination pagination, Error error)
    {
      this.Version = version;
      this.Href = href;
      this.Items = items;
      this.Links = links;
      this.Queries = queries;
      this.Template = template;
      this.Pagination = pagination;
      this.Error = error;
    }

    [Required]
    public string Version { get; set; }

    [Required]
    public Uri Href { get; set; }

    public List<Item> Items { get; set; }

    public List<Link> Links { get; set; }

    public List<object> Queries { get; set; }

    public Template Template { get; set; }

    public Pagination Pagination { get; set; }

    public Error Error { get; set; }
  }
}
