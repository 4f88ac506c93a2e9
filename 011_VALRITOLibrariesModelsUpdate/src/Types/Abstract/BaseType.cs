/*
 * Common base for Database, WebApplication and WindowsService: a Version, an Account and a file
 * name.
 */
namespace VALRITO.Libraries.Models.Update.Types.Abstract
{
  using System;

  [Serializable]
  public abstract class BaseType
  {
    public Version Version { get; set; }
    public Account Account { get; set; }
    public string Filename { get; set; }
  }
}
