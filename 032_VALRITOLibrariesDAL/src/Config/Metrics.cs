/*
 * Reads and writes metric values and the metrics attached to log points. Every member runs a
 * stored procedure on a connection taken from the base class, and no state is kept between calls
 * beyond what the base class holds. Bulk writes pack all values into one table-valued parameter.
 * Reads return values in two forms: a raw DataTable that MetricValuesTableType maps back onto the
 * caller's Metric objects, or a flat list of MetricValue built row by row from a data reader.
 */
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Config;
using VALRITO.Models.Generic.Base.Time;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace VALRITO.Libraries.DAL.Config
{
    public class Metrics : DataAccess
    {
        public Metrics(String connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        public void MergeValues(List<Metric> metricsWithValues, Guid correlationId)
        {
            DynamicParameters parameters = new DynamicParameters();

            DataTable dataTable = MetricValuesTableType.Create(metricsWithValues);

            parameters.Add("@data", dataTable, DbType.Object);

            using (GetSqlConnection())
            {
                Execute(parameters, "cnfg_MetricValues_Merge");
            }
        }

        public List<Metric> SelectValues(
            List<Metric> metrics,
            MetricIntervalTypes metricIntervalType,
            DateTimeRange dateTimeRange)
        {
            List<SqlParameter> sqlParameters = new List<SqlParameter>();

            // The ids of the metrics are sent as a table parameter, so a single call returns
            // values for the whole list.
            IdArrayTableType.AddIdTable(sqlParameters, metrics.Select(m => m.MetricId.Value), "metricIds");

            sqlParameters.Add(new SqlParameter("@metricIntervalType", SqlDbType.Int)
            {
                Value = Convert.ToInt32(metricIntervalType)
            });

            sqlParameters.Add(new SqlParameter("@dateTimeStart", SqlDbType.DateTime2)
            {
                Value = dateTimeRange.Start
            });

            sqlParameters.Add(new SqlParameter("@dateTimeEnd", SqlDbType.DateTime2)
            {
                Value = dateTimeRange.End
            });

            // The result stays an untyped DataTable because GetMetrics, not this class, decides
            // how rows are matched back to the requested metrics.
            DataTable dataValues = QueryDataTable(sqlParameters, "cnfg_MetricValues_SelectByIds");

            // The interval type is passed along, since the rows alone are not used here to tell
            // which interval they belong to.
            return MetricValuesTableType.GetMetrics(metrics, dataValues, metricIntervalType);
        }

        /// <summary>
        /// Unlike SelectValues, no metric ids are sent. Only the interval and time range limit the
        /// rows, and each row becomes one MetricValue.
        /// </summary>
        public List<MetricValue> SelectValuesInLogPoints(MetricIntervalTypes metricIntervalType, DateTimeRange dateTimeRange)
        {
            List<SqlParameter> sqlParameters = new List<SqlParameter>()
            {
                new SqlParameter("@metricIntervalType", SqlDbType.Int)
                {
                    Value = Convert.ToInt32(metricIntervalType)
                },
                new SqlParameter("@dateTimeStart", SqlDbType.DateTime2)
                {
                    Value = dateTimeRange.Start
                },
                new SqlParameter("@dateTimeEnd", SqlDbType.DateTime2)
                {
                    Value = dateTimeRange.End
                }
            };

            return Query(sqlParameters, "cnfg_MetricValues_SelectInLogPoints", metricIntervalType);
        }

        /// <summary>
        /// Links a new metric definition to the given log point and returns the row the procedure
        /// produces. Single throws if that result has zero rows or more than one.
        /// </summary>
        public Metric InsertInLogPoint(LogPoint logPoint, Metric metric, Guid correlationId)
        {
            DynamicParameters parameters = new DynamicParameters();

            parameters.Add("@logPointId", logPoint.LogPointId.Value);
            parameters.Add("@name", metric.Name);
            parameters.Add("@metricIntervalTypes", metric.MetricIntervalTypes);
            parameters.Add("@metricDataType", metric.MetricDataType);
            // The acting user comes from the base class field set in the constructor, not from the
            // caller.
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            return Query(parameters, "cnfg_MetricsInLogPoints_Insert").Single();
        }

        /// <summary>
        /// Dapper maps result columns to Metric properties by name.
        /// </summary>
        private List<Metric> Query(DynamicParameters p, string procedureName)
        {
            using (SqlConnection connection = GetSqlConnection())
            {
                return connection.Query<Metric>(procedureName, p, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Fills a DataTable through a SqlDataAdapter instead of Dapper. The command timeout is
        /// raised to 300 seconds for queries that may span long ranges.
        /// </summary>
        private DataTable QueryDataTable(List<SqlParameter> p, string procedureName)
        {
            DataTable dataTable = new DataTable();

            using (SqlConnection connection = GetSqlConnection())
            using (SqlCommand command = new SqlCommand(procedureName, connection))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddRange(p.ToArray());
                command.CommandTimeout = 300;

                using (SqlDataAdapter dataAdapter = new SqlDataAdapter(command))
                {
                    dataAdapter.Fill(dataTable);
                }
            }

            return dataTable;
        }

        /// <summary>
        /// Reads column 0 as the timestamp and column 1 as the value bytes. The interval type is
        /// not read from the row; it is stamped on every result from the argument.
        /// </summary>
        private List<MetricValue> Query(List<SqlParameter> sqlParameters, string procedureName, MetricIntervalTypes metricIntervalType)
        {
            List<MetricValue> metricValues = new List<MetricValue>();

            using (SqlConnection connection = GetSqlConnection())
            using (SqlCommand command = GetSqlCommand(connection, procedureName, sqlParameters))
            {
                SqlDataReader dataReader = command.ExecuteReader();

                while (dataReader.Read())
                {
                    DateTime dateTime = dataReader.GetDateTime(0);
                    // Reading the value is left to MetricValuesTableType so that reading and
                    // writing share one encoding of the value column.
                    byte[] value = MetricValuesTableType.ReadValue(dataReader, 1);

                    metricValues.Add(new MetricValue()
                    {
                        Value = value,
                        MetricIntervalType = metricIntervalType,
                        DateTime = dateTime
                    });
                }
            }

            return metricValues;
        }
    }
}
