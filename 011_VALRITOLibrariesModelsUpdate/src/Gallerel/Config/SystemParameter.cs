/*
 * A key/value system parameter with its data type name, description and an associated Database.
 */
namespace VALRITO.Libraries.Models.Update.Gallerel.Config
{
  using VALRITO.Libraries.Models.Update.Types;
  using System;

  [Serializable]
  public class SystemParameter
  {
    public string Key { get; set; }
    public string Value { get; set; }
    public string DataType { get; set; }
    public string Description { get; set; }
    public Database Database { get; set; }
  }
}
