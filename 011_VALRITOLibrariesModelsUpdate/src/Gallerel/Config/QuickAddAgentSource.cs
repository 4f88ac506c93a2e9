/*
 * Carries a connection string and the current user, plus an agent's name, URI and API key.
 */
namespace VALRITO.Libraries.Models.Update.Gallerel.Config
{
  using System;

  [Serializable]
  public class QuickAddAgentSource
  {
    public string ConnectionString { get; set; }
    public string CurrentUser { get; set; }

    // Customer
    public string AgentName { get; set; }
    public string AgentUri { get; set; }
    public string ApiKey { get; set; }
  }
}
