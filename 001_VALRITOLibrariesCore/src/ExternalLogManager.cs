/*
 * Logs an external event with its message bodies and context. Each GZip body is decompressed and
 * recompressed with DTASpyCompressor, and the context is compressed too. The log agent (cached per
 * agent value id), the endpoint and the message type are resolved next. Body parts, context and
 * the event are then written inside one TransactionScope, and the event's Guid is returned. Helper
 * managers are created lazily on first use with the same connection string and user.
 */
using LazyCache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Core.Exceptions;
using VALRITO.Libraries.Core.Extensions;
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Packager;
using VALRITO.Libraries.Utils;
using Microsoft.Data.SqlClient;

namespace VALRITO.Libraries.Core
{
	public class ExternalLogManager : BaseManager
	{
		/// <summary>
		/// Kept so that GetManager can pass the connection string and user to every helper manager
		/// it creates.
		/// </summary>
		private readonly string connectionString;
		private readonly string domainUser;
		#region managers
		/// <summary>
		/// Each helper manager field starts null and is filled by GetManager the first time its
		/// property is read. After that, the same instance is reused.
		/// </summary>
		private MessageDataManager privateMessageDataManager = null;
		internal MessageDataManager MessageDataManager
		{
			get
			{ return GetManager(ref privateMessageDataManager); }
		}
		private MessageContextManager privateMessageContextManager = null;
		internal MessageContextManager MessageContextManager
		{
			get
			{ return GetManager(ref privateMessageContextManager); }
		}
		private EventManager privateEventManager = null;
		internal EventManager EventManager
		{
			get
			{ return GetManager(ref privateEventManager); }
		}
		private LogPointManager privateLogPointManager = null;
		internal LogPointManager LogPointManager
		{
			get
			{ return GetManager(ref privateLogPointManager); }
		}
		private MessageTypeManager privateMessageTypeManager = null;
		internal MessageTypeManager MessageTypeManager
		{
			get
			{ return GetManager(ref privateMessageTypeManager); }
		}
		private EndPointManager privateEndPointManager = null;
		internal EndPointManager EndPointManager
		{
			get
			{ return GetManager(ref privateEndPointManager); }
		}
		private LogAgentManager privateLogAgentManager = null;
		internal LogAgentManager LogAgentManager
		{
			get
			{ return GetManager(ref privateLogAgentManager); }
		}
		#endregion
		private readonly DTASpyCompressor _compressor;

		public ExternalLogManager(string databaseConnectionString, string domainUser) : base(databaseConnectionString, domainUser)
		{
			connectionString = databaseConnectionString;
			this.domainUser = domainUser;
			_compressor = new DTASpyCompressor();
		}

		/// <summary>
		/// Activator.CreateInstance is called with (connectionString, domainUser), so each T used
		/// here needs a public constructor that takes two strings.
		/// </summary>
		private T GetManager<T>(ref T privateManager)
		{
			if (privateManager == null)
			{
				var manager = Activator.CreateInstance(typeof(T), connectionString, domainUser);
				privateManager = (T)manager;
			}
			return privateManager;
		}

		#region Log with context

		/// <summary>
		/// Marked obsolete with error set to true, so any call to this overload fails to compile.
		/// </summary>
		[System.Obsolete("Use Log and log agent value id set correct", true)]
		public Guid? Log(Event externalEvent, byte[] body, IDictionary<string, string> context, int logAgentValueId, bool optimisticLogAgent = true)
		{
			return Log(externalEvent, body, context, logAgentValueId, true);
		}

		/// <summary>
		/// A null body produces an empty list, so no message data rows are written for it.
		/// </summary>
		public Guid? Log(Event externalEvent, byte[] body, IDictionary<string, string> context, Guid correlationId)
		{
			var bodies = new List<byte[]>();
			if (body != null)
			{
				bodies.Add(body);
			}
			return Log(externalEvent, bodies, context, correlationId);

		}

		public Guid? Log(Event externalEvent, List<byte[]> bodies, IDictionary<string, string> context, Guid correlationId)
		{
			// The value returned by GetGuid replaces the incoming id. That value is the one used
			// in every later call and error message.
			correlationId = GetGuid(correlationId);

			var outbounds = new List<byte[]>();
			byte[] tempContext = null;
			// Maps each part index to the byte length of the incoming body before recompression.
			// For example, a 1,200-byte first body gives outboundSizes[0] = 1200.
			var outboundSizes = new Dictionary<int, long>();

			if (bodies != null && bodies.Count > 0)
			{
				for (var i = 0; i < bodies.Count; i++)
				{
					var data = bodies[i];
					outboundSizes.Add(i, data.Length);
					// Bodies must arrive GZip-compressed, because each one is passed to
					// GZipCompressor.Decompress before it is recompressed.
					outbounds.Add(_compressor.CompressMessage(GZipCompressor.Decompress(data)));

				}
			}
			if (context != null)
			{
				// Values are boxed to object to fit CompressContext. An empty context leaves
				// tempContext null, so no context row is saved.
				var newContext = context.ToDictionary(item => item.Key, item => (object)item.Value);
				if (newContext != null && newContext.Count > 0)
				{
					tempContext = _compressor.CompressContext(newContext);
				}
			}

			// Defaults the type name so that MessageTypeManager.CreateIfNotExists always receives
			// a non-empty name.
			if (string.IsNullOrEmpty(externalEvent.OriginalMessageTypeName))
			{
				externalEvent.OriginalMessageTypeName = "Unknown";
			}

			// These lookups run before the TransactionScope is opened. Rows they create are
			// therefore not rolled back with it unless the caller already holds an ambient
			// transaction.
			var logAgent = LogAddOrGetLogAgent(externalEvent, correlationId);
			var endPoint = EndPointManager.CreateIfNotExists(externalEvent.EndpointName, externalEvent.EndpointUri,
			    	(Direction)externalEvent.EndpointDirection, new EndPointType {EndPointTypeId = externalEvent.EndpointTypeId}, logAgent,
			    	GetGuid(correlationId));
			var messageType = MessageTypeManager.CreateIfNotExists(externalEvent.OriginalMessageTypeName, correlationId);


			// One Guid ties together all body parts and the context, and the parts are told apart
			// by their index i.
			var messageGuid = (Guid)(SequentialGuid.NewSequentialGuid());

			// This is set just before each write. Any failed write throws out of the method, so a
			// true value here means at least one body or context row was written. With no bodies
			// and no context, MessageGuid is left unchanged.
			var insertCompleted = false;
			using (var transaction = new TransactionScope(System.Transactions.TransactionScopeOption.Required))
			{
				try
				{
					for (var i = 0; i < outbounds.Count; i++)
					{
						var outbound = outbounds[i];
						insertCompleted = true;
						MessageDataManager.Insert(messageGuid, i, externalEvent.LogDateTime,
						outbound, outboundSizes[i], externalEvent.AgentSourceId);
					}
				}
				catch (SqlException sqlEx)
				{
					// SqlClient error number -2 is a client timeout and is rethrown as
					// TimeoutException. Other SqlExceptions propagate unchanged, and all other
					// errors are wrapped in LogAPIException.
					if (sqlEx.Number == -2)
					{
						throw new TimeoutException(sqlEx.Message, sqlEx);
					}
					throw;
				}
				catch (Exception e)
				{
					throw new LogAPIException($"Failed to save message body for the Event. CorrelationId: {correlationId}", e);
				}

				if (tempContext != null)
				{
					try
					{
						insertCompleted = true;
						MessageContextManager.Save(messageGuid, externalEvent.LogDateTime, tempContext, externalEvent.AgentSourceId);
					}
					catch (SqlException sqlEx)
					{
						if (sqlEx.Number == -2)
						{
							throw new TimeoutException(sqlEx.Message, sqlEx);
						}
						throw;
					}
					catch (Exception e)
					{
						throw new LogAPIException($"Failed to save message context for the Event. CorrelationId: {correlationId}", e);
					}
				}

				if (insertCompleted)
				{
					externalEvent.MessageGuid = messageGuid;
				}
				Guid? eventGuid;
				try
				{
					if (messageType != null)
					{
						// IDs are copied only when they were resolved. Otherwise the event keeps
						// the values it arrived with.
						if (messageType.MessageTypeId != null)
						{
							externalEvent.MessageTypeId = messageType.MessageTypeId.Value;
						}
					}
					if (endPoint != null)
					{
						if (endPoint.EndPointId != null)
						{
							externalEvent.EndpointId = endPoint.EndPointId.Value;
						}
					}

					// The event is saved last, after the message data and context that its
					// MessageGuid points to.
					eventGuid = EventManager.Save(externalEvent);
				}
				catch (Exception e)
				{
					throw new LogAPIException("Failed to save Event", e);
				}

				// Complete is reached only when every write succeeded. An exception leaves the
				// using block without it, and the scope's work is rolled back.
				transaction.Complete();
				return eventGuid;
			}
		}

		private LogAgent LogAddOrGetLogAgent(Event externalEvent, Guid correlationId)
		{
			try
			{

				// The key is unique per agent value id; for example, AgentSourceId 7 gives
				// "LogAgentManager_ValueId_7". The entry expires 365 days from now.
				var key = $"LogAgentManager_ValueId_{externalEvent.AgentSourceId}";

				var logAgent = _cache.GetOrAdd(key, () => LogAgentManager.CreateIfNotExistsByValueIdInternal(externalEvent.AgentSourceId, GetGuid(correlationId)), DateTimeOffset.Now.AddDays(365d));
				if (logAgent != null)
				{
					return logAgent;
				}

				// A null result is removed from the cache so that the next call repeats the lookup
				// instead of reusing null. The exception thrown here is caught below and wrapped.
				_cache.Invalidate(key);
				throw new Exception("Log Agent is not in the Cache. There is most likely a problem with the config database.");
			}
			catch (Exception e)
			{
				// Every failure in this method, including the one thrown above, is wrapped in
				// LogAPIException naming the agent value id.
				throw new LogAPIException($"There is a problem to fetch the Log Agent for Log Event where Agent Value Id is: {externalEvent.AgentSourceId}", e);
			}
		}

		public int CreateLogAgent(LogAgent logAgent)
		{
			// Each call uses a new sequential Guid and returns the LogAgentId of the saved agent.
			var correlationId = SequentialGuid.NewSequentialGuid();
			return LogAgentManager.Save(logAgent, GetGuid((Guid)correlationId)).LogAgentId.Value;
		}
		#endregion
	}
}
