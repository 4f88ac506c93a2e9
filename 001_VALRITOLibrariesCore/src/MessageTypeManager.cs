using LazyCache;
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace VALRITO.Libraries.Core
{
    /// <summary>
    /// Business layer for message types: wraps the MessageTypes data context and keeps a
    /// five-minute cache reachable both by id and by name.
    /// </summary>
    public class MessageTypeManager : BaseManager
    {
        /// <summary>
        /// Key by id and key by name share a prefix, so a message type whose name is a number still
        /// gets a distinct key through the "Name_" segment.
        /// </summary>
        private const string cacheKeyId = "MessageType_{0}";
        private const string cacheKeyName = "MessageType_Name_{0}";

        private readonly MessageTypes messageTypeContext;

        private readonly SystemParameterManager systemParameterManager;

        public MessageTypeManager(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
            messageTypeContext = new MessageTypes(connectionString, currentUser);
            systemParameterManager = new SystemParameterManager(connectionString, currentUser);
        }

        /// <summary>
        /// This function will return all MessageTypes including the SoftDeleted ones
        /// </summary>
        /// <returns></returns>
        public IList<MessageType> GetAll()
        {
            return messageTypeContext.SelectAll(true);
        }
       

        public IList<MessageType> GetAll(int numberOfItems = -1, int page = -1, string filter = "", List<CustomMetaDataFilter> customMetaDataFilters = null, string orderBy = "")
        {
            return messageTypeContext.SelectAll(true, numberOfItems, page, filter, customMetaDataFilters, orderBy).ToList();
        }

        /// <summary>
        /// This function will return all MessageTypes which are active (not SoftDeleted)
        /// </summary>
        /// <returns></returns>
        public IList<MessageType> GetAllActive()
        {
            return messageTypeContext.SelectAll(false);
        }

        public IList<MessageType> GetAllActive(int numberOfItems = -1, int page = -1, string filter = "", List<CustomMetaDataFilter> customMetaDataFilters = null, string orderBy = "")
        {
            return messageTypeContext.SelectAll(false, numberOfItems, page, filter, customMetaDataFilters, orderBy).ToList();
        }

        public int CountAll(string filter = "", List<CustomMetaDataFilter> customMetaDataFilters = null)
        {
            int count = messageTypeContext.CountAll(true, filter, customMetaDataFilters);
            return count;
        }

        public int CountAllActive(string filter = "", List<CustomMetaDataFilter> customMetaDataFilters = null)
        {
            int count = messageTypeContext.CountAll(false, filter, customMetaDataFilters);
            return count;
        }

        public IList<MessageType> GetAllByMessageViewId(int messageViewId)
        {
            return messageTypeContext.SelectByMessageViewId(messageViewId, true);
        }

        public IList<MessageType> GetAllActiveByMessageViewId(int messageViewId)
        {
            return messageTypeContext.SelectByMessageViewId(messageViewId, false);
        }

        public IList<MessageType> GetAllByServiceId(int serviceId)
        {
            return messageTypeContext.SelectByServiceId(serviceId, true);
        }

        public IList<MessageType> GetAllActiveByServiceId(int serviceId)
        {
            return messageTypeContext.SelectByServiceId(serviceId, false);
        }

        /// <summary>
        /// Return a single messageType by passing its unique ID
        /// </summary>
        /// <remarks>
        /// If there is no entity associated with the provided unique ID, the operation will return a NULL value.
        /// </remarks>
        /// <param name="messageTypeId">unique ID of the entry to look for</param>
        /// <returns></returns>
        [Obsolete("Use GetById")]
        public MessageType GetByKey(int messageTypeId)
        {
            return GetById(messageTypeId);
        }

        /// <summary>
        /// Return a single messageType by passing its unique ID
        /// </summary>
        /// <remarks>
        /// If there is no entity associated with the provided unique ID, the operation will return a NULL value.
        /// </remarks>
        /// <param name="messageTypeId">unique ID of the entry to look for</param>
        /// <returns></returns>
        public MessageType GetById(int messageTypeId)
        {
            // A null lookup result is handed to GetOrAdd as well, so a missing id can be answered
            // from cache until the five minutes run out.
            MessageType messageType = _cache.GetOrAdd(string.Format(cacheKeyId, messageTypeId), () => messageTypeContext.SelectById(messageTypeId), DateTimeOffset.Now.AddMinutes(5));
            // Mirrors the fetched entry under its name key so a later GetByName returns the same
            // object without a second query.
            UpdateCache(messageType, cacheKeyName, $"{messageType?.Name}");
            return messageType;
        }

        public MessageType GetByName(string name)
        {
            MessageType messageType = _cache.GetOrAdd(string.Format(cacheKeyName, name), () => messageTypeContext.SelectByName(name), DateTimeOffset.Now.AddMinutes(5));
            // Mirrors the entry under its id key; with a null result nothing is mirrored.
            UpdateCache(messageType, cacheKeyId, $"{messageType?.MessageTypeId}");
            return messageType;
        }

        /// <summary>
        /// Caches the supplied MessageType if it isn't null using the supplied cacheKey for accessability using GetById or GetByName
        /// <remarks>It flushes the cache first to make sure there are no objects with a similar key (MessageTypeId or Name) that has been cached before we cache the freshly updated object</remarks>
        /// </summary>
        /// <param name="messageType"></param>
        /// <param name="cacheKey"></param>
        /// <param name="id"></param>
        private void UpdateCache(MessageType messageType, string cacheKey, string id)
        {
            // Null results are never written through here, so a missing row only lands in cache
            // via GetOrAdd.
            if (messageType != null)
            {
                // Removing before adding replaces any older object under the same key, since Add
                // alone might keep the stale entry.
                _cache.Remove(string.Format(cacheKey, id));
                _cache.Add(string.Format(cacheKey, id), messageType, DateTimeOffset.Now.AddMinutes(5));
            }
        }

        /// <summary>
        /// Returns the existing type (restored first if soft-deleted) or creates one with retention
        /// defaults taken from system parameters.
        /// </summary>
        public MessageType CreateIfNotExists(string messageTypeName, Guid correlationId)
        {
            correlationId = GetGuid(correlationId);

            // Goes through the cache, so a type created elsewhere within the last five minutes may
            // not be seen yet and a duplicate insert would be attempted.
            MessageType messageType = GetByName(messageTypeName);
            if (messageType != null)
            {
                if (messageType.IsDeleted)
                {
                    Restore(messageType, correlationId);
                }

                return messageType;
            }

            int? daysToKeepEventsDefault = GetDefaultDaysKeepOrSystemParameterValue(
                systemParameterManager.GetByKey(SystemParameterKeys.DaysToKeepMessageEventsDefault));

            int? daysToKeepContextDefault = GetDefaultDaysKeepOrSystemParameterValue(
                systemParameterManager.GetByKey(SystemParameterKeys.DaysToKeepMessageDataDefault));

            // Context retention is not allowed to be set while event retention is unlimited
            // (null); it is cleared and then follows the events value below.
            if (daysToKeepEventsDefault == null && daysToKeepContextDefault != null)
            {
                daysToKeepContextDefault = null;
            }

            // Context retention never exceeds event retention: events 14 and context 30 gives
            // context 14; context null copies events.
            if (daysToKeepContextDefault == null || (daysToKeepEventsDefault != null && daysToKeepContextDefault > daysToKeepEventsDefault))
            {
                daysToKeepContextDefault = daysToKeepEventsDefault;
            }

            // Bodies get the same retention as context.
            MessageType newMessageType = new MessageType
            {
                Name = messageTypeName,
                DaysToKeepEvents = daysToKeepEventsDefault,
                DaysToKeepBodies = daysToKeepContextDefault,
                DaysToKeepContext = daysToKeepContextDefault
            };

            return this.Save(newMessageType, GetGuid(correlationId));
        }

        /// <summary>
        /// Returns the value of the supplied system parameter as an int (returns null if the value is null)
        /// or the default value if the parameter doesn't exist or its value is not a valid non-negative number
        /// </summary>
        /// <param name="systemParameter"></param>
        /// <returns></returns>
        private static int? GetDefaultDaysKeepOrSystemParameterValue(SystemParameter systemParameter)
        {
            // Parameter missing or not a non-negative integer gives 14; a parameter whose value is
            // null gives null, meaning no default limit. Example: "30" gives 30, "-5" or "abc"
            // gives 14.
            int defaultDaysKeep = 14;

            // If it doesn't exist, we return the default value
            if(systemParameter == null)
            {
                defaultDaysKeep = 14;
            }
            // If the system parameter exists, but the value is null, we return null
            else if (systemParameter.Value == null)
            {
                return null;
            }
            // If we have a valid and non-negative integer, then it is returned
            else if(Int32.TryParse(systemParameter.Value, out int result) && result >= 0)
            {
                defaultDaysKeep = result;
            }

            return defaultDaysKeep;
        }

        public virtual void Delete(MessageType messageType, Guid correlationId)
        {
            messageTypeContext.Delete(messageType, GetGuid(correlationId));
            // Both cache keys are dropped so neither GetById nor GetByName returns the deleted
            // entity.
            _cache.Remove(string.Format(cacheKeyId, messageType.MessageTypeId));
            _cache.Remove(string.Format(cacheKeyName, messageType.Name));
        }

        public virtual MessageType Save(MessageType messageType, Guid correlationId)
        {
            // A null MessageTypeId marks a new entity; any value means update.
            if (messageType.MessageTypeId != null)
            {
                // Custom values are compressed before writing; the call runs under the retry
                // policy, so Update must tolerate being repeated.
                messageType = policy.Execute(() => messageTypeContext.Update((MessageType)messageType.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));
            }
            else
            {
                messageType = policy.Execute(() => messageTypeContext.Insert((MessageType)messageType.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));
            }

            // The object returned by the store refreshes both keys, so the id assigned on insert
            // becomes reachable by id.
            UpdateCache(messageType, cacheKeyId, $"{messageType.MessageTypeId}");
            UpdateCache(messageType, cacheKeyName, $"{messageType.Name}");

            return messageType;
        }

        public List<int> SaveRetentions(int[] ids, int? daysToKeepEvents, int? daysToKeepContext, int? daysToKeepBodies, Guid correlationId)
        {
            // Bulk retention change bypasses the cache, so cached entries keep their old retention
            // values for up to five minutes.
            return messageTypeContext.UpdateRetentions(ids, daysToKeepEvents, daysToKeepContext, daysToKeepBodies, correlationId);
        }

        public void Restore(MessageType messageType, Guid correlationId)
        {
            policy.Execute(() => messageTypeContext.Restore(messageType, correlationId));
            //Ensure the cache is updated
            if (messageType.MessageTypeId != null)
            {
                // Reloads from the store because Restore changes the row, not the passed object; a
                // type without an id is not recached.
                MessageType dbMessageType = messageTypeContext.SelectById(messageType.MessageTypeId.Value);
                UpdateCache(dbMessageType, cacheKeyId, $"{dbMessageType.MessageTypeId}");
                UpdateCache(dbMessageType, cacheKeyName, $"{dbMessageType.Name}");
            }
        }

        public bool IsNameAvailable(string messageTypeName)
        {
            return GetByName(messageTypeName) == null;
        }
    }
}
