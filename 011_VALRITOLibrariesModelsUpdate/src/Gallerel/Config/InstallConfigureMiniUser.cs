/*
 * Minimal user entry with optional id, domain user name and description.
 */
namespace VALRITO.Libraries.Models.Update.Gallerel.Config
{
  using System;

  [Serializable]
  public class InstallConfigureMiniUser
  {
    public int? UserId { get; set; }
    public string DomainUserName { get; set; }
    public string Description { get; set; }
  }
}
