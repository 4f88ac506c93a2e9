/*
 * Bundles a target Database, the current user and a list of administrator entries for an
 * install-and-configure step.
 */
namespace VALRITO.Libraries.Models.Update.Gallerel.Config
{
  using VALRITO.Libraries.Models.Update.Types;
  using System;
  using System.Collections.Generic;

  [Serializable]
  public class InstallConfigureAdminSource
  {
    public Database Database { get; set; }
    public string CurrentUser { get; set; }
    public List<InstallConfigureMiniUser> Administrators { get; set; }
  }
}
