/*
 * Reads and merges log point configuration with Dapper, building each LogPoint with its end point,
 * message type and metrics attached. Select hands QueryRaw to the base class for generic
 * selections, and the named lookups call stored procedures through Query or QuerySimple. The
 * multi-mapping callbacks share one scheme: rows for one log point come next to each other, the
 * first such row creates the object and attaches its joined items, and later rows only add metrics
 * or are folded into it. Merge sends a table-valued parameter and maps the procedure's result with
 * QuerySimple.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.DAL.TableTypes;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Types;
using VALRITO.Libraries.Model.Queries;
using VALRITO.Libraries.Model.Queries.Interfaces;

using Dapper;


namespace VALRITO.Libraries.DAL.Config
{
    public class LogPoints : DynamicDataAccess<LogPoint>
    {
        /// <summary>
        /// Passes ConfigItemTypes.LogPoint to the base along with the connection string and user,
        /// tying this class to that item type.
        /// </summary>
        public LogPoints(string connectionString, string currentUser)
            : base(connectionString, currentUser, ConfigItemTypes.LogPoint)
        { }

        /// <summary>
        /// QueryRaw is passed as the routine SelectInternal uses to run its SQL; QueryRaw runs that
        /// text as plain SQL, not as a stored procedure, and picks its mapping from
        /// itemSelect.Included.
        /// </summary>
        public List<LogPoint> Select(ItemSelect itemSelect, List<IQueryWhere> queryWhere, OrderedPagedResult limitResult)
        {
            return SelectInternal(itemSelect, queryWhere, limitResult, QueryRaw);
        }

        private List<LogPoint> QueryRaw(string sql, DynamicParameters p, ItemSelect select)
        {
            // logPoint holds the object built from the previous row; a row with the same
            // LogPointId is folded into it, so rows for one log point must be adjacent or that log
            // point appears more than once in the result.
            LogPoint logPoint = null;
            var returnLogPoints = new List<LogPoint>();

            using (var sqlConnection = GetSqlConnection())
            {
                // If every included item is a MessageType the rows are split at MessageTypeId; if
                // every one is an EndPoint, at EndPointId; a mix, or no Included list, falls
                // through to a plain LogPoint read. An empty Included list satisfies All and takes
                // the MessageType branch.
                if (select.Included != null)
                {
                    if (select.Included.All(i => i.Type == ConfigItemTypes.MessageType))
                    {
                        // Dapper splits each row at the MessageTypeId column: columns before it
                        // fill the LogPoint, columns from it on fill the MessageType.
                        sqlConnection.Query<LogPoint, MessageType, LogPoint>(sql,
                                                                             (lp, ep) =>
                                                                             {
                                                                                 // Only the first row of a log point sets its
                                                                                 // MessageType; later rows with the same LogPointId
                                                                                 // are dropped along with their message type.
                                                                                 if (logPoint == null || logPoint.LogPointId != lp.LogPointId)
                                                                                 {
                                                                                     lp.MessageType = ep;
                                                                                     returnLogPoints.Add(lp);
                                                                                     logPoint = lp;
                                                                                 }

                                                                                 return logPoint;
                                                                             },
                                                                             param: p,
                                                                             splitOn: "MessageTypeId");

                        // The callback has already filled returnLogPoints; Dapper's own return
                        // value, one entry per row, is not needed.
                        return returnLogPoints;
                    }
                }

                if (select.Included != null)
                {
                    if (select.Included.All(i => i.Type == ConfigItemTypes.EndPoint))
                    {
                        // Same pattern with the split at EndPointId, so the end-point columns must
                        // start with that column.
                        sqlConnection.Query<LogPoint, EndPoint, LogPoint>(sql,
                                                                          (lp, ep) =>
                                                                          {
                                                                              if (logPoint == null || logPoint.LogPointId != lp.LogPointId)
                                                                              {
                                                                                  lp.EndPoint = ep;
                                                                                  returnLogPoints.Add(lp);
                                                                                  logPoint = lp;
                                                                              }

                                                                              return logPoint;
                                                                          },
                                                                          param: p,
                                                                          splitOn: "EndPointId");

                        return returnLogPoints;
                    }
                }

                // Fallback read with nothing attached; each row becomes its own LogPoint, with no
                // folding of rows.
                return sqlConnection.Query<LogPoint>(sql, param: p).ToList();
            }
        }

        public List<LogPoint> SelectByEndPointIdOrMessageTypeId(int? endPointId, int? messageTypeId)
        {
            // Each id is added only when it has a value, so the procedure receives only the
            // filters given: (5, null) sends just @endPointId = 5, and (null, null) sends no
            // parameters at all.
            var p = new DynamicParameters();
            
            if (endPointId.HasValue)
                p.Add("@endPointId", endPointId);

            if (messageTypeId.HasValue)
                p.Add("@messageTypeId", messageTypeId);

            return Query(p, "cnfg_LogPoints_SelectByEndPointIdOrMessageTypeId");
        }

        public List<LogPoint> SelectByMetrics(List<Metric> metrics)
        {
            var p = new DynamicParameters();

            // Metric ids travel as a table-valued parameter named metricIds; every metric must
            // carry a MetricId, since .Value is read on each one.
            IdArrayTableType.AddIdTable(p, metrics.Select(m => m.MetricId.Value), "metricIds");

            return Query(p, "cnfg_LogPoints_SelectByMetricIds");
        }

        public List<LogPoint> Merge(List<LogPoint> logPoints)
        {
            var p = new DynamicParameters();

            // The list is turned into a table-valued structure and sent as DbType.Object; the
            // result rows are mapped by QuerySimple, so the returned log points carry end point,
            // message type and metrics but not the end point's type or log agent.
            var data = LogPointTableType.Create(logPoints);

            p.Add("@data", data, dbType: DbType.Object);

            return QuerySimple(p, "cnfg_LogPoints_Merge").ToList();
        }

        public List<LogPoint> SelectWithDaysToKeepByMessageTypeId(int messageTypeId)
        {
            // Only EndPoint is included, so QueryRaw takes its EndPoint branch and each log point
            // comes back with its end point attached.
            var itemSelect             = new ItemSelect(ConfigItemTypes.LogPoint) { Included = new List<ItemSelect>() { new ItemSelect(ConfigItemTypes.EndPoint) } };
           
            // Restricts the selection by the given message type id.
            var queryWhere             = new List<IQueryWhere>() { new ItemIdWhere(ConfigItemTypes.MessageType, messageTypeId) };

            const bool ascending       = true;
            const string sortExpression= "Name";

            // Results come ordered ascending by Name.
            var limit                  = new OrderedPagedResult(ascending, sortExpression);
            
            return Select(itemSelect, queryWhere, limit);
        }
        
        internal void WithoutTransaction_UpdateDaysToKeep(MessageType messageType, List<LogPoint> oldLogPointsWithDaysToKeep, Guid correlationId)
        {
        }

        /// <summary>
        /// Maps four objects per row, split at EndPointId, MessageTypeId and MetricId in that
        /// order, so the procedure's columns must follow the same order. Each new LogPointId starts
        /// a fresh Metrics list and every row then adds its metric, skipping a null one. Example:
        /// rows (1, M7), (1, M8), (2, null) give log point 1 with metrics M7 and M8 and log point 2
        /// with an empty list.
        /// </summary>
        private List<LogPoint> QuerySimple(DynamicParameters p, string procedureName)
        {
            LogPoint logPoint = null;
            var logPoints = new List<LogPoint>();

            using (var sqlConnection = GetSqlConnection())
                sqlConnection.Query<LogPoint, EndPoint, MessageType, Metric, LogPoint>(procedureName,
                                                                                       (lp, ep, mt, m) =>
                                                                                       {
                                                                                           if (logPoint == null || logPoint.LogPointId != lp.LogPointId)
                                                                                           {
                                                                                               lp.EndPoint = ep;
                                                                                               lp.MessageType = mt;
                                                                                               lp.Metrics = new List<Metric>();
                                                                                               
                                                                                               logPoints.Add(lp);
                                                                                               logPoint = lp;
                                                                                           }
                                                                                           
                                                                                           // Added to logPoint rather than lp, so metrics from
                                                                                           // later rows land on the object already in the list.
                                                                                           if (m != null)
                                                                                               logPoint.Metrics.Add(m);

                                                                                           return logPoint;
                                                                                       },
                                                                                       p,
                                                                                       splitOn: "EndPointId,MessageTypeId,MetricId",
                                                                                       commandType: System.Data.CommandType.StoredProcedure); 
            
            return logPoints;
        }
        
        /// <summary>
        /// Like QuerySimple but splits each row into six parts, also filling the end point's
        /// EndPointType and LogAgent.
        /// </summary>
        private List<LogPoint> Query(DynamicParameters p, string procedureName)
        {
            LogPoint logPoint = null;
            var logPoints = new List<LogPoint>();

            using (var sqlConnection = GetSqlConnection())
                sqlConnection.Query<LogPoint, EndPoint, EndPointType, LogAgent, MessageType, Metric, LogPoint>(procedureName,
                                                                                                               (lp, ep, ept, las, mt, m) =>
                                                                                                               {
                                                                                                                   if (logPoint == null || logPoint.LogPointId != lp.LogPointId)
                                                                                                                   {
                                                                                                                       // ep is used without a null check, so these
                                                                                                                       // procedures must return end-point columns on every
                                                                                                                       // row for the nested assignments below to succeed.
                                                                                                                       lp.EndPoint = ep;
                                                                                                                       lp.EndPoint.EndPointType = ept;
                                                                                                                       lp.EndPoint.LogAgent = las;

                                                                                                                       lp.MessageType = mt;

                                                                                                                       lp.Metrics = new List<Metric>();
                                                                                                                       
                                                                                                                       logPoints.Add(lp);
                                                                                                                       logPoint = lp;
                                                                                                                   }

                                                                                                                   if (m != null)
                                                                                                                       logPoint.Metrics.Add(m);

                                                                                                                   return logPoint;
                                                                                                               },
                                                                                                               p,
                                                                                                               splitOn: "EndPointId,EndPointTypeId,LogAgentId,MessageTypeId,MetricId",
                                                                                                               commandType: System.Data.CommandType.StoredProcedure);

            return logPoints;
        }
    }
}
