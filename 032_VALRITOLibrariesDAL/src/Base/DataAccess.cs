/*
 * Runs SQL Server stored procedures and parameterised text commands through ADO.NET and Dapper,
 * for derived data-access classes to build on. Every helper gets an already opened connection from
 * GetSqlConnection and disposes it before returning, except ExecuteReader, whose reader closes the
 * connection itself. The parameter builders fill Dapper DynamicParameters with the names the
 * procedures expect, including the user kept from construction. QueryMultiSelect reads one
 * multi-result-set procedure: the first result set gives the parent items, and each
 * QueryMultiSelectData built by MakeReadMethod(s) then consumes the next result set, in list
 * order, to fill a child property of those parents.
 */
using Dapper;
using VALRITO.Libraries.Common;
using VALRITO.Libraries.Model;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Interfaces;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Transactions;

namespace VALRITO.Libraries.DAL.Base
{
	/// <summary>
	/// Derived classes pass the connection string (and optionally the acting user) through a
	/// constructor, then call the protected and internal helpers below.
	/// </summary>
	public abstract class DataAccess
	{
		protected SqlDataReader SqlDataReader;

		/// <summary>
		/// Read by GetSqlConnection only to build an integrated-security connection string when the
		/// server is not cloud hosted and no connection string is set.
		/// </summary>
		protected string DatabaseServerName;
		protected string DatabaseName;

		protected readonly string connectionString;
		protected readonly string currentUser;
		/// <summary>
		/// Fixed at construction from the connection string and never recomputed.
		/// </summary>
		protected bool isCloudServer;

		/// <summary>
		/// IsAzureCloudServer throws ArgumentNullException for a null or empty connection string,
		/// so construction fails before any field is used.
		/// </summary>
		protected DataAccess(string connectionString)
		{
			this.connectionString = connectionString;
			isCloudServer = IsAzureCloudServer(connectionString);

		}

		protected DataAccess(string connectionString, string currentUser)
		{
			this.connectionString = connectionString;
			this.currentUser = currentUser;
			isCloudServer = IsAzureCloudServer(connectionString);
		}

		/// <summary>
		/// The command comes from the private GetSqlCommand, so its timeout is 0 and the call waits
		/// without limit; command and connection are both disposed afterwards.
		/// </summary>
		protected virtual void ExecuteNonQuery(string storedProcedureName, List<SqlParameter> sqlParameters)
		{
			using (var sqlConnection = GetSqlConnection())
			using (var sqlCommand = GetSqlCommand(sqlConnection, storedProcedureName, sqlParameters))
			{
				sqlCommand.ExecuteNonQuery();
			}
		}

		protected void ExecuteWithLongTimeout(DynamicParameters dynamicParameters, string procedureName)
		{

			// Suppress makes the connection opened inside run outside any ambient transaction, so
			// this long call is not enlisted in, or rolled back with, a caller's TransactionScope.
			using (var scope = new TransactionScope(TransactionScopeOption.Suppress))
			{
				using (var cnn = GetSqlConnection())
				{
					// 10800 seconds is three hours.
					cnn.Execute(procedureName, dynamicParameters, commandType: CommandType.StoredProcedure, commandTimeout: 10800);
				}
				scope.Complete();
			}
		}


		/// <summary>
		/// Only the first column of the first row is read, so the reader is unbuffered; First
		/// throws InvalidOperationException when the procedure returns no rows.
		/// </summary>
		protected int CountWithLongTimeout(DynamicParameters dynamicParameters, string procedureName)
		{
			var total = 0;

			using (var cnn = GetSqlConnection())
			{
				total = cnn.Query<int>(procedureName, dynamicParameters, buffered: false, commandType: CommandType.StoredProcedure, commandTimeout: 10800).First();
			}

			return total;
		}

		/// <summary>
		/// Same as CountWithLongTimeout but without a commandTimeout, so the SqlCommand default of
		/// 30 seconds applies.
		/// </summary>
		protected int Count(DynamicParameters dynamicParameters, string procedureName)
		{
			var total = 0;

			using (var cnn = GetSqlConnection())
			{
				total = cnn.Query<int>(procedureName, dynamicParameters, buffered: false, commandType: CommandType.StoredProcedure).First();
			}

			return total;
		}
		/// <summary>
		/// Runs caller-supplied SQL text, so values must go in dynamicParameters rather than into
		/// the string; timeout is 300 seconds.
		/// </summary>
		protected int CountRawQuery(string sql, DynamicParameters dynamicParameters)
		{ 

			using var cnn = GetSqlConnection();
			return cnn.Query<int>(sql, dynamicParameters, buffered: true, commandTimeout: 300, commandType: CommandType.Text).First();

		}

		protected void Execute(DynamicParameters dynamicParameters, string procedureName)
		{
			using (var cnn = GetSqlConnection())
			{
				cnn.Execute(procedureName, dynamicParameters, commandType: CommandType.StoredProcedure, commandTimeout: 300);
			}
		}

		/// <summary>
		/// Returns the affected-row count Dapper reports; a procedure that sets NOCOUNT ON reports
		/// -1 instead.
		/// </summary>
		protected int ExecuteAndCount(DynamicParameters dynamicParameters, string procedureName)
		{
			using var cnn = GetSqlConnection();
			return cnn.Execute(procedureName, dynamicParameters, commandType: CommandType.StoredProcedure);
			
		}
		protected int ExecuteRawAndCount(string command, DynamicParameters dynamicParameters)
		{
			using (var cnn = GetSqlConnection())
			{
				return cnn.Execute(command, dynamicParameters, commandType: CommandType.Text, commandTimeout: 300);
			}
		}
		/// <summary>
		/// The connection is not disposed here: CommandBehavior.CloseConnection closes it when the
		/// returned reader is closed, so the caller owns the reader and must dispose it. Disposing
		/// the command at the end of the using block leaves the reader open.
		/// </summary>
		protected virtual SqlDataReader ExecuteReader(string storedProcedureName, List<SqlParameter> sqlParameters)
		{
			var sqlConnection = GetSqlConnection();
			using (var sqlCommand = new SqlCommand())
			{
				sqlCommand.CommandText = storedProcedureName;
				sqlCommand.CommandType = CommandType.StoredProcedure;

				// A SqlParameter can belong to only one command, so reusing these parameter
				// objects in a second command throws ArgumentException.
				foreach (var sqlParameter in sqlParameters)
				{
					sqlCommand.Parameters.Add(sqlParameter);
				}

				sqlCommand.Connection = sqlConnection;

				var reader = sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);

				return reader;
			}
		}

		protected virtual SqlCommand GetSqlCommand(SqlConnection sqlConnection, string storedProcedureName, List<SqlParameter> sqlParameters)
		{
			var sqlCommand = GetSqlCommand(sqlConnection, storedProcedureName);

			foreach (var sqlParameter in sqlParameters)
			{
				sqlCommand.Parameters.Add(sqlParameter);
			}

			return sqlCommand;
		}

		/// <summary>
		/// A null parameter is skipped, giving a command with no parameters.
		/// </summary>
		protected virtual SqlCommand GetSqlCommand(SqlConnection sqlConnection, string storedProcedureName, SqlParameter sqlParameter)
		{
			var sqlCommand = GetSqlCommand(sqlConnection, storedProcedureName);

			if (sqlParameter != null)
			{
				sqlCommand.Parameters.Add(sqlParameter);
			}

			return sqlCommand;
		}

		/// <summary>
		/// CommandTimeout 0 means the command waits indefinitely.
		/// </summary>
		private SqlCommand GetSqlCommand(SqlConnection sqlConnection, string storedProcedureName)
		{
			return new SqlCommand
			{
				CommandText = storedProcedureName,
				CommandType = CommandType.StoredProcedure,
				Connection = sqlConnection,
				CommandTimeout = 0
			};
		}

		/// <summary>
		/// Returns an open connection that the caller must dispose; the cloud case and a non-empty
		/// string both use connectionString as is.
		/// </summary>
		protected virtual SqlConnection GetSqlConnection()
		{
			SqlConnection sqlConnection;

			if (isCloudServer)
			{
				sqlConnection = new SqlConnection(connectionString);
			}
			else
			{
				if (string.IsNullOrEmpty(connectionString))
				{
					sqlConnection = new SqlConnection($"Data Source={DatabaseServerName};Initial Catalog={DatabaseName};Integrated Security=SSPI");
				}
				else
				{
					sqlConnection = new SqlConnection(connectionString);
				}
			}

			sqlConnection.Open();

			return sqlConnection;
		}

		/// <summary>
		/// IsNullable is set and a null value becomes DBNull.Value, because ADO.NET sends SQL NULL
		/// only for DBNull.
		/// </summary>
		protected virtual void SetDBNullableValue(object value, SqlParameter sqlParameter)
		{
			sqlParameter.IsNullable = true;

			if (value == null)
			{
				sqlParameter.Value = DBNull.Value;
			}
			else
			{
				sqlParameter.Value = value;
			}
		}

		/// <summary>
		/// Same null mapping as SetDBNullableValue, for callers that assign the value themselves.
		/// </summary>
		protected virtual object GetDBNullableValue(object value)
		{
			if (value == null)
			{
				return DBNull.Value;
			}

			return value;
		}

		/// <summary>
		/// Results are buffered and copied into a List before the connection is disposed on return.
		/// </summary>
		internal List<T> QueryLight<T>(DynamicParameters p, string procedureName)
		{
			using var cnn = GetSqlConnection();
			return cnn.Query<T>(procedureName, p, buffered: true, commandType: CommandType.StoredProcedure).ToList();

		}

		internal List<T> QueryLight<T>(string procedureName)
		{
			using var cnn = GetSqlConnection();
			return cnn.Query<T>(procedureName, buffered: true, commandType: CommandType.StoredProcedure).ToList();

		}

		internal DynamicParameters GetDefaultParameters(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "")
		{
			var dp = GetDefaultCountParameters(includeDeleted, filter, orderBy);
			dp.Add("@numberOfItems", numberOfItems);
			dp.Add("@page", page);
			return dp;
		}

		internal DynamicParameters GetDefaultCountParameters(bool includeDeleted = false, string filter = "", string orderBy = "")
		{
			var dp = new DynamicParameters();
			dp.Add("@includeDeleted", includeDeleted); ;
			dp.Add("@filter", filter);
			// A blank or whitespace orderBy leaves @orderBy out entirely, so the procedure's own
			// default for it applies.
			if (!string.IsNullOrWhiteSpace(orderBy))
				dp.Add("@orderBy", orderBy);
			return dp;
		}

		internal DynamicParameters GetDefaultInsertUpdateParameters(StandardItem stdItem, Guid correlationId, bool includeIsActiveAndDeleted = true)
		{
			var dp = new DynamicParameters();
			dp.Add("@name", stdItem.Name);
			dp.Add("@description", stdItem.Description);
			dp.Add("@webSite", stdItem.WebSite);
			if (includeIsActiveAndDeleted)
			{
				dp.Add("@isActive", stdItem.IsActive);
				dp.Add("@isDeleted", stdItem.IsDeleted);
			}
			dp.Add("@domainUser", currentUser);
			dp.Add("@correlationId", correlationId);
			return dp;
		}

		internal DynamicParameters GetDefaultInsertUpdateParameters(MonitorItem mtItemm, Guid correlationId, bool includeIsDeleted = true)
		{
			var dp = new DynamicParameters();
			dp.Add("@name", mtItemm.Name);
			dp.Add("@description", mtItemm.Description);
			dp.Add("@webSite", mtItemm.WebSite);
			if (includeIsDeleted)
			{
				dp.Add("@isDeleted", mtItemm.IsDeleted);
			}
			dp.Add("@domainUser", currentUser);
			dp.Add("@correlationId", correlationId);
			return dp;
		}
		/// <summary>
		/// Plain string.Contains, which is ordinal and case-sensitive, so only a lower-case host
		/// suffix marks the server as cloud hosted.
		/// </summary>
		private bool IsAzureCloudServer(string connectionString)
		{
			if (string.IsNullOrEmpty(connectionString))
			{
				throw new ArgumentNullException(nameof(connectionString));
			}

			return connectionString.Contains(".database.windows.net");
		}

		internal void AddParameters(DynamicParameters p, List<string> parameters)
		{
			for (var i = 0; i < parameters.Count; i++)
			{
				p.Add($"@value{i + 1}", parameters[i], dbType: DbType.String);
			}
		}

		/// <summary>
		/// Shared signature of the read methods: the descriptor, the parent items keyed by id, and
		/// the grid positioned at the result set this method must consume.
		/// </summary>
		protected delegate void ReadMethod<T>(QueryMultiSelectData<T> tpl, Dictionary<int, T> itemDictionary, Dapper.SqlMapper.GridReader grid);
		/// <summary>
		/// Describes one child result set: the child element type, the property on T it fills, the
		/// column where Dapper splits the parent id from the child, and the method that reads it.
		/// </summary>
		protected class QueryMultiSelectData<T>
		{
			public System.Type Type {get; set;}
			/// <summary>
			/// Set only through the PropertyInfo setter, so assigning this field directly can leave
			/// it out of step with PropertyInfo.
			/// </summary>
			public bool PropertyIsList;
			public ReadMethod<T> ReadMethod { get; set; }
			private PropertyInfo propertyInfo;
			public PropertyInfo PropertyInfo
			{
				get
				{
					return propertyInfo;
				}
				set
				{
					// Recomputed on every assignment; a null property gives false.
					PropertyIsList = DataAccess.PropertyIsList(value);
					propertyInfo = value;
				}
			}
			public string SplitOn { get; set; } = string.Empty;
			/// <summary>
			/// Null or empty arguments keep the defaults, so without p the descriptor has no target
			/// property and PropertyIsList stays false.
			/// </summary>
			public QueryMultiSelectData(Type t, PropertyInfo p = null, string s = null, ReadMethod<T> r = null)
			{
				this.Type = t;
				if (p != null)
					this.PropertyInfo = p;
				if (!string.IsNullOrEmpty(s))
					this.SplitOn = s;
				if (r != null)
					this.ReadMethod = r;
			}
		}
		protected void DefaultReadMethod_List<T, T2>(
			QueryMultiSelectData<T> data,
			Dictionary<int, T> itemDictionary,
			Dapper.SqlMapper.GridReader grid)
		{
			// Each row splits at SplitOn: the columns before it bind the parent id, the rest bind
			// T2. The parent is looked up (KeyNotFoundException if its id is absent) and the child
			// is appended by invoking Add through reflection on the list that InitAllLists
			// created. The lambda's result is discarded; ToList only forces every row through it.
			_ = grid.Read((int id, T2 obj) =>
			{
				var item = itemDictionary[id];
				data.PropertyInfo.PropertyType.GetMethod("Add").Invoke(data.PropertyInfo.GetValue(item), new object[] { obj });
				return 1;
			}, splitOn: data.SplitOn).ToList();
		}
		protected void DefaultReadMethod_List_Single<T, T2>(
			QueryMultiSelectData<T> data,
			Dictionary<int, T> itemDictionary,
			Dapper.SqlMapper.GridReader grid)
		{
			// No id column: the whole result set goes to the single parent, and Single throws if
			// the dictionary holds zero or several items.
			var dos = grid.Read<T2>().ToList();
			var item = itemDictionary.Single().Value;
			data.PropertyInfo.PropertyType.GetMethod("AddRange").Invoke(data.PropertyInfo.GetValue(item), new object[] { dos });
		}
		protected void DefaultReadMethod_Object<T, T2>(
			QueryMultiSelectData<T> data,
			Dictionary<int, T> itemDictionary,
			Dapper.SqlMapper.GridReader grid)
		{
			// Assigns one T2 per parent id; when several rows share an id, the last row read wins.
			_ = grid.Read((int id, T2 obj) =>
			{
				var item = itemDictionary[id];
				data.PropertyInfo.SetValue(item, obj);
				return 1;
			}, splitOn: data.SplitOn).ToList();
		}
		protected void DefaultReadMethod_Object_Single<T, T2>(
			QueryMultiSelectData<T> data,
			Dictionary<int, T> itemDictionary,
			Dapper.SqlMapper.GridReader grid)
		{
			// Only the first row is used; an empty result set assigns null (or T2's default) to
			// the single parent's property.
			var dos = grid.Read<T2>().FirstOrDefault();
			var item = itemDictionary.Single().Value;
			data.PropertyInfo.SetValue(item, dos);
		}

		protected void DefaultReadMethod_CustomMetaDataFilterResult<T>(
			QueryMultiSelectData<T> data,
			Dictionary<int, T> itemDictionary,
			Dapper.SqlMapper.GridReader grid)
			where T : ICustomMetaDataItem
		{
			// Rows carry parent id, CustomMetaDataId, DataType and Value and are grouped by
			// CustomMetaDataId per parent: rows (5,7,1,"a") and (5,7,1,"b") give parent 5 one
			// CustomMetaData 7 with values "a" and "b". The parent's CustomMetaDatas must already
			// be a list.
			_ = grid.Read((int id, int customMetaDataId, int dataType, string value) =>
			{
				var obj = itemDictionary[id];
				var existing = obj.CustomMetaDatas.FirstOrDefault(c => c.CustomMetaDataId.Value == customMetaDataId);
				if (existing == null)
				{
					existing = new CustomMetaData
					{
						CustomMetaDataId = customMetaDataId,
						CustomValues = new List<CustomValue>(),
						DataType = (CustomMetaDataType)dataType
					};
					obj.CustomMetaDatas.Add(existing);
				}
				existing.CustomValues.Add(new CustomValue
				{
					Value = value
				});
				return 1;
			}, splitOn: "CustomMetaDataId,DataType,Value").ToList();
		}

		/// <summary>
		/// For a single parent: consecutive rows with the same CustomMetaDataId are merged into one
		/// entry, so the rows must be ordered by that id; a repeat that is not adjacent starts a
		/// second entry.
		/// </summary>
		protected void DefaultReadMethod_CustomMetaDatasIn<T>(
			QueryMultiSelectData<T> tpl,
			Dictionary<int, T> itemDictionary,
			Dapper.SqlMapper.GridReader grid)
			where T : ICustomMetaDataItem
		{
			CustomMetaData current = null;
			var result = new List<CustomMetaData>();

			_ = grid.Read((CustomMetaData cmd, CustomValue cv) =>
			{
				if (current == null || cmd.CustomMetaDataId != current.CustomMetaDataId)
				{
					// New metadata received
					current = cmd;
					// Replaces any CustomValues Dapper mapped from the row so values are collected
					// only from the CustomValue part.
					current.CustomValues = new List<CustomValue>();
					result.Add(cmd);
				}
				// A null CustomValue is skipped and a repeated CustomValueId within the current
				// entry is added once.
				if (cv != null && !current.CustomValues.Any(customValue => customValue.CustomValueId == cv.CustomValueId))
				{
					current.CustomValues.Add(cv);
				}
				return 1;
			}, splitOn: "CustomValueId").ToList();

			var obj = itemDictionary.Single().Value;
			obj.CustomMetaDatas.AddRange(result);
		}

		/// <summary>
		/// Overwrites every list-type target property on every parent with a new empty List of the
		/// descriptor's element type, before any read method appends to it; the property type must
		/// accept that List.
		/// </summary>
		protected void InitAllLists<T>(
			List<QueryMultiSelectData<T>> dataToFetch,
			List<T> objects)
		{
			foreach (var i in objects)
			{
				foreach (var data in dataToFetch)
				{
					if (data.PropertyInfo != null && data.PropertyIsList)
					{
						Type listType = typeof(List<>).MakeGenericType(data.Type);
						data.PropertyInfo.SetValue(i, Activator.CreateInstance(listType));
					}
				}
			}
		}
		/// <summary>
		/// Defines an instance of a QueryMultiSelectData used in the base MultiSelectQuery method.
		/// </summary>
		protected QueryMultiSelectData<T> MakeReadMethod<T, T2>(ReadMethod<T> readMethod = null, string splitOn = null, PropertyInfo[] propertyInfos = null, string propertyName = null)
		{
			// Without propertyName the child type name is matched, with an added 's' for list
			// properties: T2 = Contact finds a list property Contacts or a non-list property
			// Contact, and splitOn defaults to ContactId. An explicit propertyName must match
			// exactly.
			var type = typeof(T2);
			// Passing the parent's properties in lets the MakeReadMethods overloads reflect over T
			// once for all descriptors.
			if (propertyInfos == null)
				propertyInfos = typeof(T).GetProperties();
			var addS = false;
			if (string.IsNullOrEmpty(propertyName))
			{
				addS = true;
				propertyName = type.Name;
			}

			var p = propertyInfos.FirstOrDefault(pi =>
			{
				if (addS && PropertyIsList(pi))
					return (string.Equals(pi.Name, propertyName + 's'));
				else
					return string.Equals(pi.Name, propertyName);
			});

			if (splitOn == null)
				splitOn = type.Name + "Id";
			var d = new QueryMultiSelectData<T>(type, p, splitOn, readMethod);
			// A default read method is chosen only when none is given and a property matched;
			// otherwise ReadMethod stays null and QueryMultiSelect throws for this descriptor.
			if (readMethod == null && d.PropertyInfo != null)
			{
				if (d.PropertyIsList)
				{
					d.ReadMethod = DefaultReadMethod_List<T, T2>;
				}
				else
				{
					d.ReadMethod = DefaultReadMethod_Object<T, T2>;
				}
			}
			return d;
		}
		/// <summary>
		/// The order of the type arguments after T sets the order in which result sets after the
		/// first are read, so it must follow the procedure's SELECT order.
		/// </summary>
		protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2>(ReadMethod<T> readMethod = null)
		{
			return new List<QueryMultiSelectData<T>>
			{
				MakeReadMethod<T, T2>(readMethod),
			};
		}
		/// <summary>
		/// Each reader argument pairs with the type argument in the same position; a null one takes
		/// the default chosen by MakeReadMethod.
		/// </summary>
		protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3>(ReadMethod<T> r1 = null, ReadMethod<T> r2 = null)
		{
			var propertyInfos = typeof(T).GetProperties();
			return new List<QueryMultiSelectData<T>>
			{
				MakeReadMethod<T, T2>(r1, propertyInfos: propertyInfos),
				MakeReadMethod<T, T3>(r2, propertyInfos: propertyInfos),
			};
		}
		protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4>(ReadMethod<T> r1 = null, ReadMethod<T> r2 = null, ReadMethod<T> r3 = null)
		{
			var propertyInfos = typeof(T).GetProperties();
			return new List<QueryMultiSelectData<T>>
			{
				MakeReadMethod<T, T2>(r1, propertyInfos: propertyInfos),
				MakeReadMethod<T, T3>(r2, propertyInfos: propertyInfos),
				MakeReadMethod<T, T4>(r3, propertyInfos: propertyInfos),
			};
		}
		protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4, T5>(ReadMethod<T> r1 = null, ReadMethod<T> r2 = null, ReadMethod<T> r3 = null, ReadMethod<T> r4 = null)
		{
			var propertyInfos = typeof(T).GetProperties();
			return new List<QueryMultiSelectData<T>>
			{
				MakeReadMethod<T, T2>(r1, propertyInfos: propertyInfos),
				MakeReadMethod<T, T3>(r2, propertyInfos: propertyInfos),
				MakeReadMethod<T, T4>(r3, propertyInfos: propertyInfos),
				MakeReadMethod<T, T5>(r4, propertyInfos: propertyInfos),
			};
		}
		protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4, T5, T6>(ReadMethod<T> r1 = null, ReadMethod<T> r2 = null, ReadMethod<T> r3 = null, ReadMethod<T> r4 = null, ReadMethod<T> r5 = null)
		{
			var propertyInfos = typeof(T).GetProperties();
			return new List<QueryMultiSelectData<T>>
			{
				MakeReadMethod<T, T2>(r1, propertyInfos: propertyInfos),
				MakeReadMethod<T, T3>(r2, propertyInfos: propertyInfos),
				MakeReadMethod<T, T4>(r3, propertyInfos: propertyInfos),
				MakeReadMethod<T, T5>(r4, propertyInfos: propertyInfos),
				MakeReadMethod<T, T6>(r5, propertyInfos: propertyInfos),
            };
		}
		protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4, T5, T6, T7>(ReadMethod<T> r1 = null, ReadMethod<T> r2 = null, ReadMethod<T> r3 = null, ReadMethod<T> r4 = null, ReadMethod<T> r5 = null, ReadMethod<T> r6 = null)
		{
			var propertyInfos = typeof(T).GetProperties();
			return new List<QueryMultiSelectData<T>>
			{
				MakeReadMethod<T, T2>(r1, propertyInfos: propertyInfos),
				MakeReadMethod<T, T3>(r2, propertyInfos: propertyInfos),
				MakeReadMethod<T, T4>(r3, propertyInfos: propertyInfos),
				MakeReadMethod<T, T5>(r4, propertyInfos: propertyInfos),
				MakeReadMethod<T, T6>(r5, propertyInfos: propertyInfos),
				MakeReadMethod<T, T7>(r6, propertyInfos: propertyInfos),
			};
		}
		protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4, T5, T6, T7, T8>(ReadMethod<T> r1 = null, ReadMethod<T> r2 = null, ReadMethod<T> r3 = null, ReadMethod<T> r4 = null, ReadMethod<T> r5 = null, ReadMethod<T> r6 = null, ReadMethod<T> r7 = null)
		{
			var propertyInfos = typeof(T).GetProperties();
			return new List<QueryMultiSelectData<T>>
			{
				MakeReadMethod<T, T2>(r1, propertyInfos: propertyInfos),
				MakeReadMethod<T, T3>(r2, propertyInfos: propertyInfos),
				MakeReadMethod<T, T4>(r3, propertyInfos: propertyInfos),
				MakeReadMethod<T, T5>(r4, propertyInfos: propertyInfos),
				MakeReadMethod<T, T6>(r5, propertyInfos: propertyInfos),
				MakeReadMethod<T, T7>(r6, propertyInfos: propertyInfos),
				MakeReadMethod<T, T8>(r7, propertyInfos: propertyInfos),
			};
		}
		protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4, T5, T6, T7, T8, T9>(ReadMethod<T> r1 = null, ReadMethod<T> r2 = null, ReadMethod<T> r3 = null, ReadMethod<T> r4 = null, ReadMethod<T> r5 = null, ReadMethod<T> r6 = null, ReadMethod<T> r7 = null, ReadMethod<T> r8 = null)
		{
			var propertyInfos = typeof(T).GetProperties();
			return new List<QueryMultiSelectData<T>>
			{
				MakeReadMethod<T, T2>(r1, propertyInfos: propertyInfos),
				MakeReadMethod<T, T3>(r2, propertyInfos: propertyInfos),
				MakeReadMethod<T, T4>(r3, propertyInfos: propertyInfos),
				MakeReadMethod<T, T5>(r4, propertyInfos: propertyInfos),
				MakeReadMethod<T, T6>(r5, propertyInfos: propertyInfos),
				MakeReadMethod<T, T7>(r6, propertyInfos: propertyInfos),
				MakeReadMethod<T, T8>(r7, propertyInfos: propertyInfos),
				MakeReadMethod<T, T9>(r8, propertyInfos: propertyInfos),
			};
		}
		protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4, T5, T6, T7, T8, T9, T10>(ReadMethod<T> r1 = null, ReadMethod<T> r2 = null, ReadMethod<T> r3 = null, ReadMethod<T> r4 = null, ReadMethod<T> r5 = null, ReadMethod<T> r6 = null, ReadMethod<T> r7 = null, ReadMethod<T> r8 = null, ReadMethod<T> r9 = null)
		{
			var propertyInfos = typeof(T).GetProperties();
			return new List<QueryMultiSelectData<T>>
			{
				MakeReadMethod<T, T2>(r1, propertyInfos: propertyInfos),
				MakeReadMethod<T, T3>(r2, propertyInfos: propertyInfos),
				MakeReadMethod<T, T4>(r3, propertyInfos: propertyInfos),
				MakeReadMethod<T, T5>(r4, propertyInfos: propertyInfos),
				MakeReadMethod<T, T6>(r5, propertyInfos: propertyInfos),
				MakeReadMethod<T, T7>(r6, propertyInfos: propertyInfos),
				MakeReadMethod<T, T8>(r7, propertyInfos: propertyInfos),
				MakeReadMethod<T, T9>(r8, propertyInfos: propertyInfos),
				MakeReadMethod<T, T10>(r9, propertyInfos: propertyInfos),
			};
		}
		protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(ReadMethod<T> r1 = null, ReadMethod<T> r2 = null, ReadMethod<T> r3 = null, ReadMethod<T> r4 = null, ReadMethod<T> r5 = null, ReadMethod<T> r6 = null, ReadMethod<T> r7 = null, ReadMethod<T> r8 = null, ReadMethod<T> r9 = null, ReadMethod<T> r10 = null)
		{
			var propertyInfos = typeof(T).GetProperties();
			return new List<QueryMultiSelectData<T>>
			{
				MakeReadMethod<T, T2>(r1, propertyInfos: propertyInfos),
				MakeReadMethod<T, T3>(r2, propertyInfos: propertyInfos),
				MakeReadMethod<T, T4>(r3, propertyInfos: propertyInfos),
				MakeReadMethod<T, T5>(r4, propertyInfos: propertyInfos),
				MakeReadMethod<T, T6>(r5, propertyInfos: propertyInfos),
				MakeReadMethod<T, T7>(r6, propertyInfos: propertyInfos),
				MakeReadMethod<T, T8>(r7, propertyInfos: propertyInfos),
				MakeReadMethod<T, T9>(r8, propertyInfos: propertyInfos),
				MakeReadMethod<T, T10>(r9, propertyInfos: propertyInfos),
				MakeReadMethod<T, T11>(r10, propertyInfos: propertyInfos),
			};
		}
		protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(ReadMethod<T> r1 = null, ReadMethod<T> r2 = null, ReadMethod<T> r3 = null, ReadMethod<T> r4 = null, ReadMethod<T> r5 = null, ReadMethod<T> r6 = null, ReadMethod<T> r7 = null, ReadMethod<T> r8 = null, ReadMethod<T> r9 = null, ReadMethod<T> r10 = null, ReadMethod<T> r11 = null)
		{
			var propertyInfos = typeof(T).GetProperties();
			return new List<QueryMultiSelectData<T>>
			{
				MakeReadMethod<T, T2>(r1, propertyInfos: propertyInfos),
				MakeReadMethod<T, T3>(r2, propertyInfos: propertyInfos),
				MakeReadMethod<T, T4>(r3, propertyInfos: propertyInfos),
				MakeReadMethod<T, T5>(r4, propertyInfos: propertyInfos),
				MakeReadMethod<T, T6>(r5, propertyInfos: propertyInfos),
				MakeReadMethod<T, T7>(r6, propertyInfos: propertyInfos),
				MakeReadMethod<T, T8>(r7, propertyInfos: propertyInfos),
				MakeReadMethod<T, T9>(r8, propertyInfos: propertyInfos),
				MakeReadMethod<T, T10>(r9, propertyInfos: propertyInfos),
				MakeReadMethod<T, T11>(r10, propertyInfos: propertyInfos),
				MakeReadMethod<T, T12>(r11, propertyInfos: propertyInfos),
			};
		}

		/// <summary>
		/// A query to fetch multiple items.
		/// </summary>
		protected List<T> QueryMultiSelect<T>(DynamicParameters p, string procedureName, List<QueryMultiSelectData<T>> dataToFetch, Func<T, int> itemIdGetter)
		{
			// The first result set is read as the parent items; dataToFetch null returns them
			// without reading further sets.
			using var cnn = GetSqlConnection();
			var grid = cnn.QueryMultiple(procedureName, p, commandType: CommandType.StoredProcedure);
			var output = grid.Read<T>().ToList();

			if (dataToFetch != null)
			{
				// Duplicate ids from itemIdGetter make ToDictionary throw ArgumentException.
				var itemDictionary = output.ToDictionary(itemIdGetter);
				InitAllLists(dataToFetch, output);
				// Each descriptor consumes exactly the next result set from the grid, so a
				// descriptor missing or out of order maps every later set to the wrong property.
				foreach (var item in dataToFetch)
				{
					if (item.ReadMethod != null)
						item.ReadMethod.Invoke(item, itemDictionary, grid);
					else
						throw new Exception("Critical error - No ReadMethod found");
				}
			}
			return output;
		}

		/// <summary>
		/// Any IEnumerable property counts as a list except string, which is excluded because it
		/// also implements IEnumerable.
		/// </summary>
		protected static bool PropertyIsList(PropertyInfo propertyInfo)
		{
			return propertyInfo != null
				&& propertyInfo.PropertyType != typeof(string)
				&& typeof(System.Collections.IEnumerable).IsAssignableFrom(propertyInfo.PropertyType);
		}
	}
}
