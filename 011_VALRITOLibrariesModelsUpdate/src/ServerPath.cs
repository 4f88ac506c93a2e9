/*
 * Pairs a server and a path on it with an Account.
 */
namespace VALRITO.Libraries.Models.Update
{
  using System;

  [Serializable]
  public class ServerPath
  {
    public Account Account { get; set; }
    public string Server { get; set; }
    public string Path { get; set; }
  }
}
