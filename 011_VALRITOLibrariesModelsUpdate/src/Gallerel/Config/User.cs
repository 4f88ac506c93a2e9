/*
 * A user record with optional id, domain user name, description and deletion flag, plus an
 * associated Database.
 */
namespace VALRITO.Libraries.Models.Update.Gallerel.Config
{
  using System;
  using VALRITO.Libraries.Models.Update.Types;

  [Serializable]
  public class User
  {
    public int? UserId { get; set; }
    public string DomainUserName { get; set; }
    public string Description { get; set; }
    public bool IsDeleted { get; set; }
    public Database Database { get; set; }
  }
}
