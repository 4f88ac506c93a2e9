/*
 * Builds DataTables with EventId, SearchFieldID and Value columns, ready to be passed as a table
 * parameter. Create flattens a map from search field ids to value sets into rows under one event
 * id.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace VALRITO.Libraries.DAL.TableTypes
{
	internal class SearchFieldValuesTableType
	{

		internal static DataTable CreateEmpty()
		{
			DataTable dataTable = new DataTable()
			{
				Columns =
				{
					new DataColumn("EventId", typeof(Guid)),
					new DataColumn("SearchFieldID", typeof(int)),
					new DataColumn("Value", typeof(string)),
				}
			};
			return dataTable;
		}

		/// <summary>
		/// Field 3 with {"x","y"} and field 5 with {"z"} give three rows: (id,3,x), (id,3,y),
		/// (id,5,z). An empty map gives an empty table, and a null map throws.
		/// </summary>
		internal static DataTable Create(Guid eventId, Dictionary<int, HashSet<string>> searchFieldValuesToInsert)
		{
			DataTable table = CreateEmpty();

			foreach (KeyValuePair<int, HashSet<string>> kvPair in searchFieldValuesToInsert)
			{
				foreach (string value in kvPair.Value)
				{
					DataRow row = table.NewRow();
					row["EventId"] = eventId;
					row["SearchFieldID"] = kvPair.Key;
					row["Value"] = value;

					table.Rows.Add(row);
				}
			}

			return table;
		}

	}

}
