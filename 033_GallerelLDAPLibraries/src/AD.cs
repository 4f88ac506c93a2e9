/*
 * Runs a batch of Active Directory forest queries described by the child elements of an XML
 * element, recording one Operation result per element on the supplied entity. Execute picks a
 * query method by each element's name; the method reads domains, domain controllers or global
 * catalog servers through the helper. It fills the operation's SearchResult with DirectoryEntry
 * records holding string properties. Execute times each operation and records any failure on it
 * before rethrowing, so the first failure ends the batch.
 */
using System;
using System.DirectoryServices.ActiveDirectory;
using System.Xml.Linq;

using Gallerel.LDAP.Libraries.Common;
using Gallerel.LDAP.Libraries.Response;

namespace Gallerel.LDAP.Libraries
{
	public class AD : LDAPHelper
	{
		/// <summary>
		/// When null, Execute returns without touching the entity; otherwise each child element is
		/// one operation, run in document order.
		/// </summary>
		public XElement Operations { get; set; }

		public void Execute(Entity entity, ActiveDirectoryHelper adHelper)
		{
			if (this.Operations != null)
			{
				int operationIndex = 0;

				foreach (XElement operation in Operations.Elements())
				{
					// The Operation is added to the entity before it runs, so a failing operation
					// still appears in entity.Operations with its status, messages and duration.
					var operationResponse = new Operation();
					operationResponse.index = operationIndex;
					entity.Operations.Add(operationResponse);

					var stopWatch = System.Diagnostics.Stopwatch.StartNew();
					try
					{
						operationResponse.Name = operation.Name.ToString();
						operationResponse.OperationResult = null;

						// XName.ToString includes any namespace in braces, so only an element
						// without a namespace can match these names; a namespaced one falls to the
						// default case.
						switch (operation.Name.ToString())
						{
							case "GetDomainsInForest":
								GetAllDomainsInForest(adHelper, operationResponse);

								operationResponse.ReturnStatus = ReturnStatusEnum.Success;
								break;
							case "GetDomainControllers":
								GetAllDomainControllers(adHelper, operationResponse);

								operationResponse.ReturnStatus = ReturnStatusEnum.Success;
								break;
							case "GetGlobalCatalogServers":
								GetGlobalCatalogServers(adHelper, operationResponse);

								operationResponse.ReturnStatus = ReturnStatusEnum.Success;
								break;
							// An unknown name is marked Failed and the exception is rethrown by
							// the catch below, so the remaining elements are never run.
							default:
								operationResponse.ReturnStatus = ReturnStatusEnum.Failed;
								throw new NotImplementedException($"AD Batch operation failed. Invalid operation provided. Operation '{operation.Name}' is not recognized and cannot be executed.");
						}
					}
					catch (Exception e)
					{
						operationResponse.ReturnStatus = ReturnStatusEnum.Failed;
						operationResponse.ExceptionMessage = e.Message;
						// Appends the exception's full text with its message removed, since
						// ExceptionMessage already holds it, and escapes ampersands as &amp;; the
						// bare throw then keeps the original stack trace.
						operationResponse.ExceptionMessageExtended += e.ToString().Replace(e.Message, "").Replace("&", "&amp;"); ;
						throw;
					}
					finally
					{
						// Runs on success and failure alike, so even the operation that ends the
						// batch gets its duration and the index still advances.
						stopWatch.Stop();
						operationResponse.ExecutionDuration = stopWatch.ElapsedMilliseconds;
						operationIndex++;
						System.Diagnostics.Trace.WriteLine($"Operation took '{operationResponse.ExecutionDuration}' milliseconds.");
					}
				}
			}
		}

		/// <summary>
		/// GetAllDomainsInForest
		/// </summary>
		/// <param name="adHelper"></param>
		/// <param name="operationResponse"></param>
		private void GetAllDomainsInForest(ActiveDirectoryHelper adHelper, Operation operationResponse)
		{
			// Each domain becomes one "Domain" entry indexed from 0 and is disposed once its
			// properties and role owner names have been read.
			var domains = adHelper.DomainsInForest();

			int searchResultDepth = 0;
			if (domains != null) operationResponse.SearchResult = new SearchResult();

			foreach (Domain domain in domains)
			{
				// Set on every pass to the same total, so with no domains it is never assigned
				// here.
				operationResponse.RecordsFoundCount = domains.Count;

				var entry = new Response.DirectoryEntry();
				operationResponse.SearchResult.DirectoryEntries.Add(entry);
				entry.Name = "Domain";
				entry.index = searchResultDepth;
				entry.Properties.Add(new Property() { name = "Name", value = domain.Name });
				// Enum.GetName gives the mode's member name, so the value is text rather than a
				// number.
				entry.Properties.Add(new Property() { name = "DomainMode", value = Enum.GetName(typeof(DomainMode), domain.DomainMode) });
				entry.Properties.Add(new Property() { name = "InfrastructureRoleOwner", value = domain.InfrastructureRoleOwner.Name });
				entry.Properties.Add(new Property() { name = "PdcRoleOwner", value = domain.PdcRoleOwner.Name });
				entry.Properties.Add(new Property() { name = "RidRoleOwner", value = domain.RidRoleOwner.Name });

				searchResultDepth++;

				// Dispose of the object.
				domain.Dispose();
			}
		}

		/// <summary>
		/// GetGlobalCatalogServers
		/// </summary>
		/// <param name="adHelper"></param>
		/// <param name="operationResponse"></param>
		private void GetGlobalCatalogServers(ActiveDirectoryHelper adHelper, Operation operationResponse)
		{
			try
			{
				// Walks the forest's global catalogs once, through the first domain, since every
				// domain shares the same forest. RecordsFoundCount holds the domain count, not the
				// number of entries.
				var domains = adHelper.DomainsInForest();

				int searchResultDepth = 0;
				bool catalogsListed = false;
				if (domains != null)
				{
					operationResponse.SearchResult = new SearchResult();
					operationResponse.RecordsFoundCount = domains.Count;
				}

				foreach (Domain domain in domains)
				{
					// The condition governs only the inner foreach, so catalogs are read from the
					// first domain alone while every domain is still disposed below.
					if (!catalogsListed)
					foreach (GlobalCatalog s in domain.Forest.GlobalCatalogs)
					{
						var entry = new Response.DirectoryEntry();
						operationResponse.SearchResult.DirectoryEntries.Add(entry);
						entry.Name = s.Name;
						entry.SchemaClassName = "GlobalCatalogServer";
						entry.index = searchResultDepth;
						entry.Properties.Add(new Property() { name = "CurrentTime", value = s.CurrentTime.ToString() });
						entry.Properties.Add(new Property() { name = "Domain", value = s.Domain.ToString() });
						entry.Properties.Add(new Property() { name = "ForestName", value = s.Forest.Name.ToString() });
						entry.Properties.Add(new Property() { name = "HighestCommittedUsn", value = s.HighestCommittedUsn.ToString() });
						entry.Properties.Add(new Property() { name = "IPAddress", value = s.IPAddress.ToString() });
						entry.Properties.Add(new Property() { name = "OSVersion", value = s.OSVersion.ToString() });
						entry.Properties.Add(new Property() { name = "SiteName", value = s.SiteName.ToString() });

						searchResultDepth++;

						// Dispose of the object.
						s.Dispose();
					}
					catalogsListed = true;

					// Dispose of the object.
					domain.Dispose();
				}
			}
			catch (Exception e)
			{
				// Wraps any failure so Execute's catch records this outer message, with the
				// underlying error kept as the inner exception and in the extended text.
				throw new Exception("GetGlobalCatalogServers batch operation failed.", e);
			}
		}

		/// <summary>
		/// GetAllDomainControllers
		/// </summary>
		/// <param name="adHelper"></param>
		private int GetAllDomainControllers(ActiveDirectoryHelper adHelper, Operation operationResponse)
		{
			// Walks every domain controller of every domain and returns how many were read.
			var domains = adHelper.DomainsInForest();

			int searchResultDepth = 0;
			if (domains != null)
				operationResponse.SearchResult = new SearchResult();

			int recordsFoundCount = 0;
			// Get its domain controllers.
			foreach (Domain domain in domains)
			{
				foreach (DomainController dc in domain.DomainControllers)
				{
					// Both counters rise once per controller across all domains, e.g. 2
					// controllers in the first domain and 3 in the second give a count of 5.
					recordsFoundCount++;
					operationResponse.RecordsFoundCount = recordsFoundCount;

					// The entry is added before its properties are read, so if a read fails the
					// partial entry stays in the result.
					var entry = new Response.DirectoryEntry();
					operationResponse.SearchResult.DirectoryEntries.Add(entry);
					entry.Name = "DomainController";
					entry.index = searchResultDepth;

					try
					{
						entry.Properties.Add(new Property() { name = "Name", value = dc.Name });
						entry.Properties.Add(new Property() { name = "IPAddress", value = dc.IPAddress.ToString() });
						entry.Properties.Add(new Property() { name = "OSVersion", value = dc.OSVersion.ToString() });
						entry.Properties.Add(new Property() { name = "CurrentTime", value = dc.CurrentTime.ToString() });
						entry.Properties.Add(new Property() { name = "ForestName", value = dc.Forest.Name });
						entry.Properties.Add(new Property() { name = "Domain", value = domain.Name });

						// Role names are joined with commas, e.g. "SchemaRole,PdcRole"; a
						// controller with no roles gets no Roles property.
						string roles = string.Empty;
						foreach (ActiveDirectoryRole role in dc.Roles)
						{
							if (roles.Length > 0) roles += ",";
							roles += Enum.GetName(typeof(ActiveDirectoryRole), role);
						}
						if (roles.Length > 0) entry.Properties.Add(new Property() { name = "Roles", value = roles });

						entry.Properties.Add(new Property() { name = "IsGlobalCatalog", value = dc.IsGlobalCatalog().ToString() });

						// Connections become child records under this entry rather than
						// properties.
						if (dc.InboundConnections != null && dc.InboundConnections.Count > 0)
						{
							GetReplicationConnectionInfo(dc.InboundConnections, "InboundConnection", entry);
						}

						if (dc.OutboundConnections != null && dc.OutboundConnections.Count > 0)
						{
							GetReplicationConnectionInfo(dc.OutboundConnections, "OutboundConnections", entry);
						}

						// Partition names are joined the same way and omitted when there are none.
						string partitions = string.Empty;
						foreach (string partitionName in dc.Partitions)
						{
							if (partitions.Length > 0) partitions += ",";
							partitions += partitionName;
						}
						if (partitions.Length > 0) entry.Properties.Add(new Property() { name = "Partitions", value = partitions });

						entry.Properties.Add(new Property() { name = "HighestCommittedUsn", value = dc.HighestCommittedUsn.ToString() });

						// Dispose of the object.
						dc.Dispose();
					}
					catch (Exception e)
					{
						// Marks the operation as failed before rethrowing; Execute's catch then
						// sets ExceptionMessage again from the same exception and appends its own
						// text to ExceptionMessageExtended.
						operationResponse.Warnings += $"Operation '{nameof(GetAllDomainControllers)}' failed.";
						operationResponse.ExceptionMessage = e.Message;
						operationResponse.ExceptionMessageExtended = e.ToString();
						operationResponse.ReturnStatus = ReturnStatusEnum.Failed;
						throw;
					}

					searchResultDepth++;
				}
			}

			return searchResultDepth;
		}

		/// <summary>
		/// Adds one child record per replication connection under the given entry, named by
		/// recordName and carrying the connection's settings as string properties.
		/// </summary>
		private void GetReplicationConnectionInfo(ReplicationConnectionCollection replicationConnectionCollection, string recordName, Response.DirectoryEntry record)
		{
			foreach (ReplicationConnection info in replicationConnectionCollection)
			{
				var directoryEntry = new Response.DirectoryEntry() { Name = recordName };
				if (record.Records == null) record.Records = new DirectoryEntries();
				// The index is the child count before the add, so inbound and outbound connections
				// share one sequence: two inbound records get 0 and 1, and the first outbound
				// record gets 2.
				directoryEntry.index = record.Records.Entries.Count;
				record.Records.Add(directoryEntry);

				directoryEntry.Properties.Add(new Property() { name = "name", value = info.Name });
				directoryEntry.Properties.Add(new Property() { name = "SourceServer", value = info.SourceServer.ToString() });
				directoryEntry.Properties.Add(new Property() { name = "DestinationServer", value = info.DestinationServer.ToString() });
				directoryEntry.Properties.Add(new Property() { name = "ChangeNotificationStatus", value = info.ChangeNotificationStatus.ToString() });
				directoryEntry.Properties.Add(new Property() { name = "DataCompressionEnabled", value = info.DataCompressionEnabled.ToString() });
				directoryEntry.Properties.Add(new Property() { name = "GeneratedByKcc", value = info.GeneratedByKcc.ToString() });
				directoryEntry.Properties.Add(new Property() { name = "ReciprocalReplicationEnabled", value = info.ReciprocalReplicationEnabled.ToString() });
				directoryEntry.Properties.Add(new Property() { name = "ReplicationScheduleOwnedByUser", value = info.ReplicationScheduleOwnedByUser.ToString() });
				directoryEntry.Properties.Add(new Property() { name = "ReplicationSpan", value = Enum.GetName(typeof(ReplicationSpan), info.ReplicationSpan) });
				directoryEntry.Properties.Add(new Property() { name = "TransportType", value = info.TransportType.ToString() });

				// Dispose of the object.
				info.Dispose();
			}
		}
	}
}
