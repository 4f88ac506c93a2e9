/*
 * Runs a batch of read-only Active Directory forest queries and writes their results into a
 * response entity. Execute walks the child elements of Operations in order, adds one response
 * operation per element to the entity, and sends it by element name to a query method. Each query
 * method fills that operation's SearchResult with DirectoryEntry records whose property values are
 * strings. Any exception marks the operation Failed and is rethrown, so operations after the first
 * failure are not run.
 */
namespace IS.BizTalk.Adapters.LDAP
{
	using VALRITO.LDAPAdapter.Common.ActiveDirectory;
	using IS.BizTalk.Adapters.LDAP.Response;
	using System;
	using System.Collections;
	using System.Diagnostics;
	using System.DirectoryServices.ActiveDirectory;
	using System.Xml.Linq;

	public class AD : LDAPHelper
	{
		/// <summary>
		/// Its child elements are the operations to run; the element name picks the query, and an
		/// unrecognized name fails the operation. When null, Execute does nothing.
		/// </summary>
		public XElement Operations { get; set; }

		public void Execute(Entity entity, ActiveDirectoryHelper adHelper)
		{
			if (Operations != null)
			{
				// Zero-based position of the operation within Operations, copied onto each
				// response.
				int operationIndex = 0;
				foreach (XElement operation in Operations.Elements())
				{
					var operationResponse = new IS.BizTalk.Adapters.LDAP.Response.Operation();
					operationResponse.index = operationIndex;
					// The response is added before the query runs, so the entity also holds
					// operations that fail.
					entity.Operations.Add(operationResponse);

					Stopwatch operationExecution = Stopwatch.StartNew();
					try
					{
						operationResponse.Name = operation.Name.ToString();
						operationResponse.OperationResult = null;

						switch (operation.Name.ToString())
						{
							case "GetDomainsInForest":
								GetAllDomainsInForest(adHelper, operationResponse);
								operationResponse.ReturnStatus = IS.BizTalk.Adapters.LDAP.Response.ReturnStatusEnum.Success;
								break;
							case "GetDomainControllers":
								GetAllDomainControllers(adHelper, operationResponse);
								operationResponse.ReturnStatus = IS.BizTalk.Adapters.LDAP.Response.ReturnStatusEnum.Success;
								break;
							case "GetGlobalCatalogServers":
								GetGlobalCatalogServers(adHelper, operationResponse);
								operationResponse.ReturnStatus = IS.BizTalk.Adapters.LDAP.Response.ReturnStatusEnum.Success;
								break;
							default:
								// This exception is caught by the handler below, which sets Failed
								// again and records the message.
								operationResponse.ReturnStatus = IS.BizTalk.Adapters.LDAP.Response.ReturnStatusEnum.Failed;
								throw new NotImplementedException(string.Format("AD Batch operation failed. Invalid operation provided. Operation '{0}' is not recognized and cannot be executed.", operation.Name));
						}
					}
					catch (Exception e)
					{
						operationResponse.ReturnStatus = IS.BizTalk.Adapters.LDAP.Response.ReturnStatusEnum.Failed;
						operationResponse.ExceptionMessage = e.Message;
						// The extended text is the full exception string with the message taken
						// out and ampersands escaped as XML entities. It is appended, not
						// assigned, because GetAllDomainControllers may already have set it before
						// rethrowing.
						operationResponse.ExceptionMessageExtended += e.ToString().Replace(e.Message, "").Replace("&", "&amp;");
						// Rethrowing stops the loop, so later operations in the batch get no
						// response entry.
						throw;
					}
					finally
					{
						// The finally block runs on failure too, so every added operation gets a
						// duration and the index still advances.
						operationExecution.Stop();
						operationResponse.ExecutionDuration = operationExecution.ElapsedMilliseconds;
						operationIndex++;
						Trace.WriteLine(string.Format("Operation took '{0}' milliseconds.", operationResponse.ExecutionDuration));
					}
				}
			}
		}

		/// <summary>
		/// Adds one "Domain" record per domain in the forest, with its name, mode and the domain
		/// controllers that own the infrastructure, PDC and RID roles.
		/// </summary>
		private void GetAllDomainsInForest(ActiveDirectoryHelper adHelper, IS.BizTalk.Adapters.LDAP.Response.Operation operationResponse)
		{
			//Enumerate Each Domain
			DomainCollection domains = adHelper.DomainsInForest();
			int domainIndex = 0;

			if (domains != null)
			{
				operationResponse.SearchResult = new IS.BizTalk.Adapters.LDAP.Response.SearchResult();
			}

			foreach (Domain domain in domains)
			{
				// The domain count, so it is the same value on every pass.
				operationResponse.RecordsFoundCount = domains.Count;

				var domainRecord = new DirectoryEntry();
				operationResponse.SearchResult.DirectoryEntries.Add(domainRecord);
				domainRecord.Name = "Domain";
				domainRecord.index = domainIndex;
				domainRecord.Properties.Add(new Property() { name = "Name", value = domain.Name });
				domainRecord.Properties.Add(new Property() { name = "DomainMode", value = Enum.GetName(typeof(DomainMode), domain.DomainMode) });
				domainRecord.Properties.Add(new Property() { name = "InfrastructureRoleOwner", value = domain.InfrastructureRoleOwner.Name });
				domainRecord.Properties.Add(new Property() { name = "PdcRoleOwner", value = domain.PdcRoleOwner.Name });
				domainRecord.Properties.Add(new Property() { name = "RidRoleOwner", value = domain.RidRoleOwner.Name });
				domainIndex++;
				// Each Domain is disposed once its values have been copied into the record.
				domain.Dispose();
			}
		}

		/// <summary>
		/// Lists the forest's global catalog servers with their domain, forest, address, OS
		/// version, site, current time and highest committed USN. Any failure is rethrown wrapped
		/// in an exception that names this operation.
		/// </summary>
		private void GetGlobalCatalogServers(ActiveDirectoryHelper adHelper, IS.BizTalk.Adapters.LDAP.Response.Operation operationResponse)
		{
			try
			{
				//Enumerate Each Domain
				DomainCollection domains = adHelper.DomainsInForest();
				int gclIndex = 0;

				if (domains != null)
				{
					operationResponse.SearchResult = new IS.BizTalk.Adapters.LDAP.Response.SearchResult();
					// This count is the number of domains, not the number of global catalog
					// records.
					operationResponse.RecordsFoundCount = domains.Count;
				}

				foreach (Domain domain in domains)
				{
					// The forest's global catalogs are listed only once, from the first domain
					// that is enumerated.
					if (gclIndex == 0)
					foreach (GlobalCatalog gc in domain.Forest.GlobalCatalogs)
					{
						var gcRecord = new DirectoryEntry();
						operationResponse.SearchResult.DirectoryEntries.Add(gcRecord);
						gcRecord.Name = gc.Name;
						gcRecord.SchemaClassName = "GlobalCatalogServer";
						gcRecord.index = gclIndex;
						gcRecord.Properties.Add(new Property() { name = "CurrentTime", value = gc.CurrentTime.ToString() });
						gcRecord.Properties.Add(new Property() { name = "Domain", value = gc.Domain.ToString() });
						gcRecord.Properties.Add(new Property() { name = "ForestName", value = gc.Forest.Name.ToString() });
						gcRecord.Properties.Add(new Property() { name = "HighestCommittedUsn", value = gc.HighestCommittedUsn.ToString() });
						gcRecord.Properties.Add(new Property() { name = "IPAddress", value = gc.IPAddress.ToString() });
						gcRecord.Properties.Add(new Property() { name = "OSVersion", value = gc.OSVersion.ToString() });
						gcRecord.Properties.Add(new Property() { name = "SiteName", value = gc.SiteName.ToString() });
						gclIndex++;
						gc.Dispose();
					}
					domain.Dispose();
				}
			}
			catch (Exception e)
			{
				throw new Exception("GetGlobalCatalogServers batch operation failed.", e);
			}
		}

		/// <summary>
		/// Adds one "DomainController" record per domain controller in each domain of the forest
		/// and returns how many were added. Execute ignores the return value.
		/// </summary>
		private int GetAllDomainControllers(ActiveDirectoryHelper adHelper, IS.BizTalk.Adapters.LDAP.Response.Operation operationResponse)
		{
			//Enumerate Each Domain
			ReadOnlyCollectionBase domains = adHelper.DomainsInForest();
			int dcIndex = 0;

			if (domains != null)
			{
				operationResponse.SearchResult = new IS.BizTalk.Adapters.LDAP.Response.SearchResult();
			}

			int dcFoundCount = 0;
			//Enumerate Each Domain Controller for domain
			foreach (Domain domain in domains)
			{
				foreach (DomainController dc in domain.DomainControllers)
				{
					// The counter rises before the properties are read, so RecordsFoundCount
					// includes a controller that then fails.
					dcFoundCount++;
					operationResponse.RecordsFoundCount = dcFoundCount;
					var dcRecord = new DirectoryEntry();
					operationResponse.SearchResult.DirectoryEntries.Add(dcRecord);
					dcRecord.Name = "DomainController";
					dcRecord.index = dcIndex;

					try
					{
						dcRecord.Properties.Add(new Property() { name = "Name", value = dc.Name });
						dcRecord.Properties.Add(new Property() { name = "IPAddress", value = dc.IPAddress.ToString() });
						dcRecord.Properties.Add(new Property() { name = "OSVersion", value = dc.OSVersion.ToString() });
						dcRecord.Properties.Add(new Property() { name = "CurrentTime", value = dc.CurrentTime.ToString() });
						dcRecord.Properties.Add(new Property() { name = "ForestName", value = dc.Forest.Name });
						dcRecord.Properties.Add(new Property() { name = "Domain", value = domain.Name });

						// Role names are joined with commas, e.g. two roles give
						// "PdcRole,RidRole"; a controller with no roles gets no Roles property.
						string roles = string.Empty;
						foreach (var item in dc.Roles)
						{
							if (roles.Length > 0)
							{
								roles += ",";
							}

							roles += Enum.GetName(typeof(ActiveDirectoryRole), item);
						}
						if (roles.Length > 0)
						{
							dcRecord.Properties.Add(new Property() { name = "Roles", value = roles });
						}

						dcRecord.Properties.Add(new Property() { name = "IsGlobalCatalog", value = dc.IsGlobalCatalog().ToString() });

						// Connection details are added as child records of this controller's
						// record.
						if (dc.InboundConnections != null && dc.InboundConnections.Count > 0)
						{
							GetReplicationConnectionInfo(dc.InboundConnections, "InboundConnection", dcRecord);
						}

						if (dc.OutboundConnections != null && dc.OutboundConnections.Count > 0)
						{
							GetReplicationConnectionInfo(dc.OutboundConnections, "OutboundConnections", dcRecord);
						}

						// Partitions are joined with commas the same way, and the property is left
						// out when there are none.
						string partitions = string.Empty;
						foreach (var item in dc.Partitions)
						{
							if (partitions.Length > 0)
							{
								partitions += ",";
							}

							partitions += item;
						}
						if (partitions.Length > 0)
						{
							dcRecord.Properties.Add(new Property() { name = "Partitions", value = partitions });
						}

						dcRecord.Properties.Add(new Property() { name = "HighestCommittedUsn", value = dc.HighestCommittedUsn.ToString() });

						dc.Dispose();
					}
					catch (Exception e)
					{
						// Marks the operation Failed here, then rethrows so Execute's handler also
						// records the failure and stops the batch.
						operationResponse.Warnings += string.Format("Operation '{0}' failed.", "GetAllDomainControllers");
						operationResponse.ExceptionMessage = e.Message;
						operationResponse.ExceptionMessageExtended = e.ToString();
						operationResponse.ReturnStatus = ReturnStatusEnum.Failed;
						throw;
					}
					// Only reached after a controller succeeds, so on return dcIndex equals the
					// number of records added.
					dcIndex++;
				}
			}
			return dcIndex;
		}

		/// <summary>
		/// Appends one child record per replication connection to the record's Records collection,
		/// creating that collection on first use.
		/// </summary>
		private void GetReplicationConnectionInfo(ReplicationConnectionCollection replicationConnectionCollection, string recordName, DirectoryEntry record)
		{
			foreach (ReplicationConnection repConnection in replicationConnectionCollection)
			{
				var inboundConnectionRecord = new DirectoryEntry() { Name = recordName };
				if (record.Records == null)
				{
					record.Records = new DirectoryEntries();
				}
				// The index is the count before adding, so inbound and outbound connections share
				// one zero-based sequence: two inbound and one outbound get 0, 1 and 2.
				inboundConnectionRecord.index = record.Records.Entries.Count;
				record.Records.Add(inboundConnectionRecord);
				inboundConnectionRecord.Properties.Add(new Property() { name = "name", value = repConnection.Name });
				inboundConnectionRecord.Properties.Add(new Property() { name = "SourceServer", value = repConnection.SourceServer.ToString() });
				inboundConnectionRecord.Properties.Add(new Property() { name = "DestinationServer", value = repConnection.DestinationServer.ToString() });
				inboundConnectionRecord.Properties.Add(new Property() { name = "ChangeNotificationStatus", value = repConnection.ChangeNotificationStatus.ToString() });
				inboundConnectionRecord.Properties.Add(new Property() { name = "DataCompressionEnabled", value = repConnection.DataCompressionEnabled.ToString() });
				inboundConnectionRecord.Properties.Add(new Property() { name = "GeneratedByKcc", value = repConnection.GeneratedByKcc.ToString() });
				inboundConnectionRecord.Properties.Add(new Property() { name = "ReciprocalReplicationEnabled", value = repConnection.ReciprocalReplicationEnabled.ToString() });
				inboundConnectionRecord.Properties.Add(new Property() { name = "ReplicationScheduleOwnedByUser", value = repConnection.ReplicationScheduleOwnedByUser.ToString() });
				inboundConnectionRecord.Properties.Add(new Property() { name = "ReplicationSpan", value = Enum.GetName(typeof(ReplicationSpan), repConnection.ReplicationSpan) });
				inboundConnectionRecord.Properties.Add(new Property() { name = "TransportType", value = repConnection.TransportType.ToString() });
				repConnection.Dispose();
			}
		}
	}
}
