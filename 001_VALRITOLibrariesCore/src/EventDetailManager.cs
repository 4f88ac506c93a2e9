using EventDetailConstants = VALRITO.Libraries.DAL.Config.EventDetails;

using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Utils;
using VALRITO.Libraries.DAL;

namespace VALRITO.Libraries.Core
{
  /// <summary>
  /// This is a read-only lookup of event details by id or name. It has the same shape as
  /// EventCommentManager.
  /// </summary>
  public class EventDetailManager
  {
    readonly DAL.Config.EventDetails eventDetailContext;

    public EventDetailManager(string connectionString, string domainUser)
    {
      eventDetailContext = new EventDetails(connectionString, domainUser);
    }

    /// <summary>
    /// Selects the event detail by key.
    /// </summary>
    /// <param name="eventDetailId">The event detail key.</param>
    /// <returns>The event detail.</returns>
    public EventDetail GetById(int eventDetailId)
    {
      return eventDetailContext.SelectById(eventDetailId);
    }

    /// <summary>
    /// Selects the event detail by name.
    /// </summary>
    /// <param name="name">The event detail name.</param>
    /// <returns>The event detail.</returns>
    public EventDetail GetByName(string name)
    {
      // The name lookup is passed straight to the context, so its matching rules are set there.
      return eventDetailContext.SelectByName(name);
    }
  }
}
