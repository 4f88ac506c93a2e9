/*
 * Reads tracked message bodies and contexts from a log database and decompresses them with
 * DTASpyDecompressor. When a body is fragmented, it goes through MessageDataPartStream, which
 * calls back into the part-index GetMessageBody overload. Otherwise body 0 is decompressed
 * directly. Context values named in the ProtectedContextValues system parameter are masked before
 * being returned. The class also recalculates search paging when more events have been tracked
 * since a search began.
 */
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.DAL.Log;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Packager;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VALRITO.Libraries.Core
{
  public class MessageManager : BaseManager
  {
    internal static readonly ILog log = LogManager.GetLogger(nameof(MessageManager));
    private readonly EventManager eventManager;
    private readonly MessageData messageDataContext;

    public MessageManager(string connectionString, string _currentUser) : base(connectionString, _currentUser)
    {
      eventManager = new EventManager(connectionString, _currentUser);
      messageDataContext = new MessageData(connectionString, _currentUser);
    }

    public int GetNumberOfUnprocessed(int messageTypeId, LogDatabase logDatabase)
    {
      return eventManager.GetNumberOfUnprocessed(messageTypeId, logDatabase);
    }

    public virtual string GetMessageBody(Guid messageGUID, LogDatabase logDatabase)
    {
      // The fragment flag decides between reassembling indexed parts and decompressing the single
      // stored body.
      bool fragmented = messageDataContext.SelectIsMessageFragmented(messageGUID, logDatabase);
      if (fragmented)
      {
        MessageDataPartStream messageBodyParts = new MessageDataPartStream(_connectionString, messageGUID, _currentUser, logDatabase);
        return messageBodyParts.GetMessageBodyStream().ReadToEnd();
      }
      else
      {
        DTASpyDecompressor decompressor = new DTASpyDecompressor();
        return decompressor.DecompressMessage(messageDataContext.SelectMessageBody(messageGUID, logDatabase, 0));
      }
    }

    public virtual bool MessageBodyExists(Guid messageGuid, string server, LogDatabase logDatabase)
    {
      return (messageDataContext.SelectMessageBody(messageGuid, logDatabase, 0) != null);
    }

    public virtual StreamReader GetMessageBody(Guid messageGUID, int partIndex, LogDatabase logDatabase)
    {
      // Returns null when no part exists at partIndex, which MessageDataPartStream treats as the
      // end of the parts.
      var messageBodyPart = messageDataContext.SelectMessageBody(messageGUID, partIndex, logDatabase);
      if (messageBodyPart == null)
        return null;
      DTASpyDecompressor decompressor = new DTASpyDecompressor();
      return decompressor.DecompressMessageStreamReader(messageBodyPart);
    }

    public virtual StreamReader GetMessageBodyStream(Guid messageGUID, LogDatabase logDatabase, int bodyId = 0)
    {
      // bodyId is used only on the unfragmented path; fragmented bodies are always reassembled
      // from their parts.
      bool fragmented = messageDataContext.SelectIsMessageFragmented(messageGUID, logDatabase);
      if (fragmented)
      {
        MessageDataPartStream messageBodyParts = new MessageDataPartStream(_connectionString, messageGUID, _currentUser, logDatabase);
        return messageBodyParts.GetMessageBodyStream();
      }
      else
      {
        DTASpyDecompressor decompressor = new DTASpyDecompressor();
        return decompressor.DecompressMessageStreamReader(messageDataContext.SelectMessageBody(messageGUID, logDatabase, bodyId));
      }
    }

    public Dictionary<string, object> GetMessageContext(Guid messageGUID, LogDatabase logDatabase)
    {
      byte[] messageContext;
      bool messageContextFragmented;
      // The out flag tells the decompressor whether the context blob is fragmented.
      messageContext = messageDataContext.SelectMessageContext(messageGUID, logDatabase, out messageContextFragmented);
      DTASpyDecompressor decompressor = new DTASpyDecompressor();
      var messageContextDictionary = decompressor.DecompressContext(messageContext, messageContextFragmented);
      return ProtectContextValues(messageContextDictionary);
    }

    public Dictionary<string, object> ProtectContextValues(Dictionary<string, object> messageContext)
    {
      // Null or empty contexts are returned as-is without reading the system parameter.
      if (messageContext != null && messageContext.Count > 0)
      {
        var systemParameterManager = new SystemParameterManager(_connectionString, _currentUser);
        // The parameter value is a JSON list of entries with a Key and an optional DisplayValue.
        var protectedContextValues = JsonConvert.DeserializeObject<List<SystemParameterProtectedContextValuesObject>>(systemParameterManager.GetByKey(SystemParameterKeys.ProtectedContextValues).Value);
        if (protectedContextValues.Count > 0)
        {
          foreach (var protectedContextValue in protectedContextValues)
          {
            if (messageContext.ContainsKey(protectedContextValue.Key))
            {
              // Overwrites the entry in the dictionary passed in. Example: with Key Password and
              // no DisplayValue, context["Password"] becomes "********".
              messageContext[protectedContextValue.Key] = protectedContextValue.DisplayValue ?? "********";
            }
          }
        }
      }
      return messageContext;
    }

    public bool MessageContextExists(Guid messageGuid, string server, string database)
    {
      return messageDataContext.SelectMessageContext(messageGuid, server, database) != null;
    }

    public SearchData SearchCalculatePageAndOffset(SearchData searchData, long numberOfTrackedEvents, long totalNumberOfTrackedEvents, long resultSize)
    {
      // Defaults: when no new events have arrived, the search stays on the last page with no
      // offset.
      searchData.NumberOfItemsOffset = 0;
      searchData.Page = searchData.PageTotal;

      // for example 100 seen events - 20 to fetch
      var eventDifference = totalNumberOfTrackedEvents - numberOfTrackedEvents;
      if (eventDifference > 0)
      {
        // Example: NumberOfItems 20, NumberOfItemsStart 50, PageTotal 10, total 100, seen 65. Then
        // eventDifference is 35, which is below 50, and 35 % 20 = 15, so the offset is 5. pageDiff
        // is ceil(40 / 20) = 2, and Page becomes 8.
        if (eventDifference < searchData.NumberOfItemsStart && eventDifference % searchData.NumberOfItems > 0)
        {
          searchData.NumberOfItemsOffset = searchData.NumberOfItems - (eventDifference % searchData.NumberOfItems);
        }
        // round eventDifference upward until we get the integer divisable with NumberOfItems to calculate the page
        var pageDiff = (int)Math.Ceiling((float)(searchData.NumberOfItemsOffset + eventDifference) / searchData.NumberOfItems);
        if (searchData.PageTotal - pageDiff > 0)
        {
          searchData.Page = searchData.PageTotal - pageDiff;
        }
        else
        {
          searchData.Page = 1; // if page is 0 then we have to go to the next page
        }
      }

      // NumberOfItems is overwritten only after the paging maths, so the calculations above use
      // the incoming page size.
      searchData.NumberOfItems = searchData.NumberOfItemsTotalToCollect - resultSize;

      return searchData;
    }

    public virtual IList<SearchFieldValue> GetAllSearchFieldValuesForMessage(Guid eventId, string server, string database)
    {
      return new SearchFieldValues(_connectionString, _currentUser).SelectAllByMessageKey(eventId, server, database).ToList();
    }
  }
}
