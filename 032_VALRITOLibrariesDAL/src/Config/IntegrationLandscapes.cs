/*
 * Reads and writes integration landscape records through stored procedures, using Dapper. Each
 * public method builds a DynamicParameters set and passes it with a procedure name to the private
 * Query, which opens a connection from the DataAccess base and maps every row into a landscape
 * with its Integration. Insert and Update share one parameter builder, which also stamps the
 * current user.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Interfaces;
using Microsoft.Data.SqlClient;

namespace VALRITO.Libraries.DAL.Config
{
	public class IntegrationLandscapes : DataAccess
	{
		public IntegrationLandscapes(string connectionString, string currentUser) : base(connectionString, currentUser) { }

		public IntegrationLandscape SelectById(int integrationLandscapeId)
		{
			DynamicParameters p = new DynamicParameters();
			p.Add("@integrationLandscapeId", integrationLandscapeId);

			// SingleOrDefault returns null when no row comes back and throws if rows for more than
			// one landscape id arrive.
			return Query(p, "cnfg_IntegrationLandscapes_SelectById").SingleOrDefault();
		}

		public List<IntegrationLandscape> SelectByIntegrationId(int integrationId)
		{
			DynamicParameters p = new DynamicParameters();
			p.Add("@integrationId", integrationId);

			return Query(p, "cnfg_IntegrationLandscapes_SelectByIntegrationId");
		}
		public IntegrationLandscape SelectByIntegrationIdAndDisplayMode(int integrationLandscapeId, IntegrationLandscapeDisplayMode displayMode)
		{
			DynamicParameters p = new DynamicParameters();
			p.Add("@integrationId", integrationLandscapeId);
			p.Add("@displayMode", (int)displayMode);

			return Query(p, "cnfg_IntegrationLandscapes_SelectByIntegrationId").SingleOrDefault();
		}

		public IntegrationLandscape Insert(IntegrationLandscape integrationLandscape, Guid correlationId)
		{
			DynamicParameters p = CreateDefaultInsertUpdateParameters(integrationLandscape, correlationId);

			// Single throws unless the procedure returns exactly one landscape.
			return Query(p, "cnfg_IntegrationLandscapes_Insert").Single();
		}

		public IntegrationLandscape Update(IntegrationLandscape integrationLandscape, Guid correlationId)
		{
			DynamicParameters p = CreateDefaultInsertUpdateParameters(integrationLandscape, correlationId);

			// Update adds the id and the active and deleted flags on top of the shared set; the
			// casts read those flags through the base types.
			p.Add("@integrationLandscapeId", integrationLandscape.IntegrationLandscapeId);
			p.Add("@isActive", ((ConfigActiveDeletedItem)integrationLandscape).IsActive);
			p.Add("@isDeleted", ((ConfigDeletedItem)integrationLandscape).IsDeleted);

			return Query(p, "cnfg_IntegrationLandscapes_Update").Single();
		}

		private DynamicParameters CreateDefaultInsertUpdateParameters(IntegrationLandscape integrationLandscape, Guid correlationId)
		{
			DynamicParameters p = new DynamicParameters();

			// Precondition: Integration must be set and its nullable IntegrationId must hold a
			// value, or this throws before any database call.
			p.Add("@integrationId", integrationLandscape.Integration.IntegrationId.Value);
			p.Add("@displayMode", (int)integrationLandscape.DisplayMode);
			p.Add("@positions", integrationLandscape.Positions);
			p.Add("@domainUser", currentUser);
			p.Add("@correlationId", correlationId);

			return p;
		}

		private List<IntegrationLandscape> Query(DynamicParameters p, string procedureName)
		{
			IntegrationLandscape current = null;
			List<IntegrationLandscape> integrationLandscapes = new List<IntegrationLandscape>();

			using (SqlConnection conn = base.GetSqlConnection())
			{
				// Dapper splits each row at the IntegrationId column: the fields before it fill
				// the landscape and the rest fill the Integration. The returned sequence is
				// discarded, since the callback fills the list.
				conn.Query<IntegrationLandscape, Integration, IntegrationLandscape>(
					procedureName,
					(il, i) =>
					{
						// Collapses consecutive rows with the same landscape id, so ids 5,5,7 give
						// two landscapes and only the first row's Integration is kept. Rows for
						// one id must arrive next to each other, or that landscape appears more
						// than once.
						if (current is null || current.IntegrationLandscapeId != il.IntegrationLandscapeId)
						{
							il.Integration = i;
							integrationLandscapes.Add(il);
							current = il;
						}

						return current;
					},
					p,
					splitOn: "IntegrationId",
					commandType: CommandType.StoredProcedure);
			}

			return integrationLandscapes;
		}
	}
}
