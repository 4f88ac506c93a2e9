/*
 * Holds settings for a log agent: server and database names for the management and DTA databases,
 * active and deleted flags, and polling intervals with per-copy limits on events and data rows.
 */
namespace VALRITO.Libraries.Models.Update.Gallerel.Config
{
  public class BizTalkLogAgent
  {
    public int? BizTalkLogAgentId { get; set; }
    public bool IsActive { get; set; }
    public bool IsDeleted { get; set; }
    public string MgmtDatabaseName { get; set; }
    public string MgmtServerName { get; set; }
    public string DTADatabaseName { get; set; }
    public string DTAServerName { get; set; }
    public int SyncEndPointsPollingInterval { get; set; }
    public bool SyncEndPointsTracking { get; set; }
    public int CopyTrackedEventsAndDataPollingInterval { get; set; }
    public int MaxNumberOfEvents { get; set; }
    public int MaxNumberOfDataRows { get; set; }
  }
}
