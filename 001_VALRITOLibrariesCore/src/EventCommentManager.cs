using EventCommentConstants = VALRITO.Libraries.DAL.Config.EventComments;

using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Utils;
using VALRITO.Libraries.DAL;

namespace VALRITO.Libraries.Core
{
  /// <summary>
  /// This is a read-only lookup of event comments by id or name. It has no retry policy because it
  /// does not derive from BaseManager.
  /// </summary>
  public class EventCommentManager
  {
    readonly DAL.Config.EventComments eventCommentContext;

    public EventCommentManager(string connectionString, string domainUser)
    {
      eventCommentContext = new EventComments(connectionString, domainUser);
    }

    /// <summary>
    /// Selects the event comment by key.
    /// </summary>
    /// <param name="eventCommentId">The event comment key.</param>
    /// <returns>The event comment.</returns>
    public EventComment GetById(int eventCommentId)
    {
      return eventCommentContext.SelectById(eventCommentId);
    }

    /// <summary>
    /// Selects the event comment by name.
    /// </summary>
    /// <param name="name">The event comment name.</param>
    /// <returns>The event comment.</returns>
    public EventComment GetByName(string name)
    {
      // The name lookup is passed straight to the context, so its matching rules are set there.
      return eventCommentContext.SelectByName(name);
    }
  }
}
