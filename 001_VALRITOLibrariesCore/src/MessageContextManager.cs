/*
 * Thin pass-through that stores a message context blob, keyed by message GUID and log time,
 * through the MessageContexts DAL.
 */
using VALRITO.Libraries.DAL.Log;
using System;

namespace VALRITO.Libraries.Core
{
  public class MessageContextManager
  {
    private readonly MessageContexts _messageContexts;

    public MessageContextManager(string connectionString, string domainUser)
    {
      _messageContexts = new MessageContexts(connectionString, domainUser);
    }

    public void Save(Guid messageGuid, DateTimeOffset logDateTime, byte[] messageContext, long logAgentSourceId)
    {
      _messageContexts.Insert(messageGuid, logDateTime, messageContext, logAgentSourceId);
    }
  }
}
