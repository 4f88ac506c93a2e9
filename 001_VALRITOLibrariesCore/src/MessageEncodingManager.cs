/*
 * Caches encoding counts, pages and single encodings for five minutes each, with keys built from
 * every argument. Save writes through the MessageEncodings context, then drops the count and list
 * entries and stores the saved encoding under its id key.
 */
using LazyCache;
using VALRITO.Libraries.Core.Extensions;
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Core
{
  public class MessageEncodingManager : BaseManager
  {
    private readonly MessageEncodings messageEncodingContext;

    public MessageEncodingManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser)
    {
      messageEncodingContext = new MessageEncodings(databaseConnectionString, currentUser);
    }

    public int CountAll(bool includeDeleted, string filter = "")
    {
      // Example: CountAll(false, null) uses key MessageEncodingManager_CountAll_False_; null and
      // empty filters share one entry because of the ?? "".
      var key = $"{nameof(MessageEncodingManager)}_{nameof(CountAll)}_{includeDeleted}_{filter ?? ""}";
      return _cache.GetOrAdd(key, () => messageEncodingContext.CountAll(includeDeleted, filter), DateTimeOffset.Now.AddMinutes(5));
    }

    public List<MessageEncoding> GetAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = "")
    {
      var key = $"{nameof(MessageEncodingManager)}_{nameof(GetAll)}_{includeDeleted}_{numberOfItems}_{page}_{filter ?? ""}_{orderBy ?? ""}";
      return _cache.GetOrAdd(key, () => messageEncodingContext.SelectAll(includeDeleted, numberOfItems, page, filter, orderBy), DateTimeOffset.Now.AddMinutes(5));
    }

    public MessageEncoding GetById(int messageEncodingId)
    {
      var key = $"{nameof(MessageEncodingManager)}_{nameof(GetById)}_{messageEncodingId}";
      return _cache.GetOrAdd(key, () => messageEncodingContext.SelectById(messageEncodingId), DateTimeOffset.Now.AddMinutes(5));
    }

    public MessageEncoding Save(MessageEncoding messageEncoding, Guid correlationId)
    {
      if (messageEncoding.MessageEncodingId.HasValue)
      {
        messageEncoding = messageEncodingContext.Update(messageEncoding, GetGuid(correlationId));
      }
      else
      {
        messageEncoding = messageEncodingContext.Insert(messageEncoding, GetGuid(correlationId));
      }

      // These are the prefixes that the CountAll and GetAll keys start with; GetById keys are not
      // listed and are refreshed below instead.
      var keysToInvalidate = new List<string>()
      {
        $"{nameof(MessageEncodingManager)}_{nameof(CountAll)}",
        $"{nameof(MessageEncodingManager)}_{nameof(GetAll)}"
      };
      _cache.Invalidate(keysToInvalidate);

      // Throws InvalidOperationException if the context returns an encoding without an id.
      var messageEncodingId = (int)messageEncoding.MessageEncodingId;
      var key = $"{nameof(MessageEncodingManager)}_{nameof(GetById)}_{messageEncodingId}";

      // Set the newly created value in the cache
      _cache.Add(key, messageEncoding);
      
      return messageEncoding;
    }
  }
}
