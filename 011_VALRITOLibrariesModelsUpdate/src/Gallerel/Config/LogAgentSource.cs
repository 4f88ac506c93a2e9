/*
 * A log agent source: optional id, value id, name, description, log agent settings, deletion flag
 * and an associated Database.
 */
namespace VALRITO.Libraries.Models.Update.Gallerel.Config
{
  using VALRITO.Libraries.Models.Update.Types;
  using System;

  [Serializable]
  public class LogAgentSource
  {
    public int? LogAgentSourceId { get; set; }
    public long LogAgentValueId { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public BizTalkLogAgent BizTalkLogAgent { get; set; }
    public bool IsDeleted { get; set; }
    public Database Database { get; set; }
  }
}
