/*
 * Turns a string sequence into a one-column Value DataTable and attaches it as a table parameter.
 * It can attach it to Dapper's DynamicParameters or to a plain SqlParameter list. Both attach
 * methods put "@" before the name and substitute an empty table for a null or empty sequence, so
 * the parameter is always present.
 */
using System.Data;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Microsoft.Data.SqlClient;

namespace VALRITO.Libraries.DAL.TableTypes
{
	internal static class StringArrayTableType
	{

		internal static DataTable CreateEmpty()
		{
			DataTable dataTable = new DataTable()
			{
				Columns =
				{
					new DataColumn("Value", typeof(string)),
				}
			};
			return dataTable;
		}

		/// <summary>
		/// Rows keep the list's order, and duplicate strings are kept.
		/// </summary>
		internal static DataTable Create(List<string> values)
		{
			DataTable table = CreateEmpty();
			foreach (string value in values)
			{
				DataRow row = table.NewRow();
				row["Value"] = value;
				table.Rows.Add(row);
			}

			return table;
		}

		internal static void AddStringTable(this DynamicParameters p, IEnumerable<string> stringList, string name)
		{
			// A non-collection sequence is enumerated twice, once by Count and once by ToList.
			if (stringList != null && stringList.Count() > 0)
				p.Add("@" + name, Create(stringList.ToList()), DbType.Object);
			else
				p.Add("@" + name, CreateEmpty(), DbType.Object);
		}

		/// <summary>
		/// Same rule as the Dapper overload. Here the table goes into a Structured SqlParameter,
		/// which SqlClient sends as a table-valued parameter.
		/// </summary>
		internal static void AddStringTable(this List<SqlParameter> p, IEnumerable<string> stringList, string name)
		{
			if (stringList != null && stringList.Count() > 0)
			{
				SqlParameter updatedKeyValuesParameter = new SqlParameter("@" + name, System.Data.SqlDbType.Structured);
				updatedKeyValuesParameter.Value = Create(stringList.ToList());
				p.Add(updatedKeyValuesParameter);
			}
			else
			{
				SqlParameter updatedKeyValuesParameter = new SqlParameter("@" + name, System.Data.SqlDbType.Structured);
				updatedKeyValuesParameter.Value = CreateEmpty();
				p.Add(updatedKeyValuesParameter);
			}
		}
	}
}
