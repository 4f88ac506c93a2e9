/*
 * Stores, reads and removes saved monitor-agent configuration backups through stored procedures
 * and Dapper. Reads go through one of two paths: a query built by the base class's SelectInternal
 * and run by QueryRaw, or a named procedure run by Query. Both can split each row at
 * MonitorAgentId into a backup and its agent. Both fold consecutive rows with the same backup id
 * into one object. Each write runs inside a TransactionScope with Required, so it joins an ambient
 * transaction if there is one. Complete is reached only after the procedure returns, so an
 * exception leaves the scope uncompleted and the work rolls back.
 */
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Types;
using VALRITO.Libraries.Model.Queries;
using VALRITO.Libraries.Model.Queries.Interfaces;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace VALRITO.Libraries.DAL.Config
{
    public class MonitorAgentConfigurationBackups : DynamicDataAccess<MonitorAgentConfigurationBackup>
    {
        public MonitorAgentConfigurationBackups(String connectionString, string currentUser) : base(connectionString, currentUser, ConfigItemTypes.MonitorAgentConfigurationBackup)
        {
        }

        /// <summary>
        /// SelectInternal builds the SQL and its parameters; QueryRaw is handed over as the
        /// callback that runs it.
        /// </summary>
        public List<MonitorAgentConfigurationBackup> Select(ItemSelect select, List<IQueryWhere> queryWhere, OrderedPagedResult limitResult)
        {
            return SelectInternal(select, queryWhere, limitResult, QueryRaw);
        }

        /// <summary>
        /// Runs raw SQL text, since no command type is given. The agent is joined only when the
        /// caller asked to include MonitorAgent; otherwise backups come back without their
        /// MonitorAgent set by this method.
        /// </summary>
        private List<MonitorAgentConfigurationBackup> QueryRaw(string sql, DynamicParameters p, ItemSelect select)
        {
            MonitorAgentConfigurationBackup current = null;

            List<MonitorAgentConfigurationBackup> monitorAgentConfigurationBackups = new List<MonitorAgentConfigurationBackup>();

            using (SqlConnection connection = GetSqlConnection())
            {
                if (select.Included != null && select.Included.Any(i => i.Type == ConfigItemTypes.MonitorAgent))
                {
                    connection.Query<MonitorAgentConfigurationBackup, MonitorAgent, MonitorAgentConfigurationBackup>(sql, (macb, ma) =>
                    {
                        // Only the previous row is compared, so rows must arrive grouped by backup
                        // id. For example, ids 5, 5, 7 give two backups, but 5, 7, 5 give three.
                        if (current == null || current.MonitorAgentConfigurationBackupId != macb.MonitorAgentConfigurationBackupId)
                        {
                            // In this path, the agent from the first row of each backup is kept;
                            // later rows for the same backup are ignored.
                            macb.MonitorAgent = ma;

                            monitorAgentConfigurationBackups.Add(macb);

                            current = macb;
                        }

                        return current;
                    }, p, splitOn: "MonitorAgentId");
                }
                else
                {
                    // Returns here directly, so the list and the dedupe logic are never used
                    // without the join.
                    return connection.Query<MonitorAgentConfigurationBackup>(sql, p).ToList();
                }
            }

            return monitorAgentConfigurationBackups;
        }

        public MonitorAgentConfigurationBackup Insert(MonitorAgentConfigurationBackup monitorAgentConfigurationBackup, Guid correlationId)
        {
            using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required))
            {
                DynamicParameters parameters = new DynamicParameters();

                // MonitorAgent is dereferenced, so a backup passed to Insert must have its agent
                // set.
                parameters.Add("@monitorAgentId", monitorAgentConfigurationBackup.MonitorAgent.MonitorAgentId);
                parameters.Add("@configuration", monitorAgentConfigurationBackup.Configuration);
                parameters.Add("@hash", monitorAgentConfigurationBackup.Hash);
                parameters.Add("@size", monitorAgentConfigurationBackup.Size);
                parameters.Add("@version", monitorAgentConfigurationBackup.Version);
                parameters.Add("@comment", monitorAgentConfigurationBackup.Comment);
                parameters.Add("@pinned", monitorAgentConfigurationBackup.Pinned);
                parameters.Add("@domainUser", currentUser);
                parameters.Add("@correlationId", correlationId);

                // Returns the row from the insert procedure, or null if the procedure returns
                // none.
                MonitorAgentConfigurationBackup monitorAgentConfigurationBackupResult = Query(parameters, "cnfg_MonitorAgentConfigurationBackups_Insert").FirstOrDefault();

                transaction.Complete();

                return monitorAgentConfigurationBackupResult;
            }
        }

        /// <summary>
        /// Only version, comment and pinned are sent, so configuration, hash, size and agent cannot
        /// be changed through this method.
        /// </summary>
        public MonitorAgentConfigurationBackup Update(MonitorAgentConfigurationBackup monitorAgentConfigurationBackup, Guid correlationId)
        {
            using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required))
            {
                DynamicParameters parameters = new DynamicParameters();

                parameters.Add("@monitorAgentConfigurationBackupId", monitorAgentConfigurationBackup.MonitorAgentConfigurationBackupId);
                parameters.Add("@version", monitorAgentConfigurationBackup.Version);
                parameters.Add("@comment", monitorAgentConfigurationBackup.Comment);
                parameters.Add("@pinned", monitorAgentConfigurationBackup.Pinned);
                parameters.Add("@domainUser", currentUser);
                parameters.Add("@correlationId", correlationId);

                MonitorAgentConfigurationBackup monitorAgentConfigurationBackupResult = Query(parameters, "cnfg_MonitorAgentConfigurationBackups_Update").FirstOrDefault();

                transaction.Complete();

                return monitorAgentConfigurationBackupResult;
            }
        }

        /// <summary>
        /// Passes only the correlation id, with no user or filter, so the procedure decides which
        /// backups to remove. The timeout is raised to 300 seconds.
        /// </summary>
        public void Cleanup(Guid correlationId)
        {
            using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required))
            {
                DynamicParameters parameters = new DynamicParameters();

                parameters.Add("@correlationId", correlationId);

                using (SqlConnection connection = GetSqlConnection())
                {
                    connection.Execute("cnfg_MonitorAgentConfigurationBackups_Cleanup", parameters, commandTimeout: 300, commandType: CommandType.StoredProcedure);
                }

                transaction.Complete();
            }
        }

        public void Delete(MonitorAgentConfigurationBackup monitorAgentConfigurationBackup, Guid correlationId)
        {
            using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required))
            {
                DynamicParameters parameters = new DynamicParameters();

                // The backup id goes to the procedure under the name @sourceConfigurationBackupId.
                parameters.Add("@sourceConfigurationBackupId", monitorAgentConfigurationBackup.MonitorAgentConfigurationBackupId);
                parameters.Add("@domainUser", currentUser);
                parameters.Add("@correlationId", correlationId);

                using (SqlConnection connection = GetSqlConnection())
                {
                    connection.Execute("cnfg_MonitorAgentConfigurationBackups_Delete", parameters, commandTimeout: 300, commandType: CommandType.StoredProcedure);
                }

                transaction.Complete();
            }
        }

        public MonitorAgentConfigurationBackup SelectById(int monitorAgentConfigurationBackupId)
        {
            DynamicParameters parameters = new DynamicParameters();

            parameters.Add("@monitorAgentConfigurationBackupId", monitorAgentConfigurationBackupId);

            // Returns null when no backup has the given id.
            return Query(parameters, "cnfg_MonitorAgentConfigurationBackups_SelectById").FirstOrDefault();
        }

        public List<MonitorAgentConfigurationBackup> SelectAllLightLatest()
        {
            // Dapper accepts a null parameter object, so the procedure is called with no
            // arguments.
            return Query(null, "cnfg_MonitorAgentConfigurationBackups_SelectAllLightLatest");
        }

        /// <summary>
        /// Always multi-maps, so every procedure read through here must return a MonitorAgentId
        /// column for the split. Unlike QueryRaw, the agent is reassigned from each row of a run,
        /// so the last non-null agent wins.
        /// </summary>
        private List<MonitorAgentConfigurationBackup> Query(DynamicParameters p, string procedureName)
        {
            MonitorAgentConfigurationBackup current = null;

            List<MonitorAgentConfigurationBackup> monitorAgentConfigurationBackups = new List<MonitorAgentConfigurationBackup>();

            using (SqlConnection connection = GetSqlConnection())
            {
                connection.Query<MonitorAgentConfigurationBackup, MonitorAgent, MonitorAgentConfigurationBackup>(procedureName, (a, ma) =>
                {
                    if (current == null || current.MonitorAgentConfigurationBackupId != a.MonitorAgentConfigurationBackupId)
                    {
                        monitorAgentConfigurationBackups.Add(a);

                        current = a;
                    }

                    // Dapper can pass null for the agent part of a row; this check keeps an agent
                    // already set from being cleared.
                    if (ma != null)
                    {
                        current.MonitorAgent = ma;
                    }

                    return current;
                }, p, splitOn: "MonitorAgentId", commandType: CommandType.StoredProcedure);
            }

            return monitorAgentConfigurationBackups;
        }
    }
}
